/*
 * Live view of a running optimization for one scenario; the markup supplies its OptRunViewModel,
 * which listens for optimizer status until StopListening.
 */
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for OptRunView.xaml
    /// </summary>
    public partial class OptRunView : RadWindow
    {
        public OptRunViewModel ViewModel => this.DataContext as OptRunViewModel;

        public OptRunView(string scenarioId)
        {
            InitializeComponent();
            ViewModel.ScenarioID = scenarioId;
        }

        public void StopListening()
        {
            ViewModel.StopListening();
        }
    }
}
