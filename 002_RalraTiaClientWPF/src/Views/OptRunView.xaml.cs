/*
 * Live view of a running optimization for one scenario; the markup supplies its OptRunViewModel,
 * which listens for optimizer status until StopListening. The scenario keeps this window for the
 * whole run and shows it again on request, so until then closing it only hides it.
 */
using System.ComponentModel;
using System.Windows.Data;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for OptRunView.xaml
    /// </summary>
    public partial class OptRunView : RadWindow
    {
        private bool stopped;

        public OptRunViewModel ViewModel => this.DataContext as OptRunViewModel;

        public OptRunView(string scenarioId)
        {
            InitializeComponent();
            // Detail messages add their points on the thread that receives them.
            foreach (var series in new[] { ViewModel.ObjectiveChartData, ViewModel.ObjectiveMXChartData, ViewModel.BestBoundChartData, ViewModel.MemoryChartData })
                BindingOperations.EnableCollectionSynchronization(series, series);
            ViewModel.ScenarioID = scenarioId;
        }

        public void StopListening()
        {
            ViewModel.StopListening();
            stopped = true;
            if (!IsVisible)
                Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!stopped)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
