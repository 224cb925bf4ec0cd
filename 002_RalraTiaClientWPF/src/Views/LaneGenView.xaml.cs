/*
 * Lane generation window for one scenario; the markup supplies its LaneGenViewModel, and setting
 * its Scenario loads the data.
 */
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for LaneGenView.xaml
    /// </summary>
    public partial class LaneGenView : RadWindow
    {
        public LaneGenViewModel ViewModel => this.DataContext as LaneGenViewModel;

        public LaneGenView(string scenarioId)
        {
            InitializeComponent();
            ViewModel.Scenario = scenarioId;
        }
    }
}
