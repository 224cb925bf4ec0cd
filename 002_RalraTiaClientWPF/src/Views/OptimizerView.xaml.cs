/*
 * Optimizer input and output window for one scenario; the markup supplies its OptimizerViewModel,
 * and setting its ScenarioId loads the data.
 */
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for OptimizerView.xaml
    /// </summary>
    public partial class OptimizerView : RadWindow
    {
        public OptimizerViewModel ViewModel => this.DataContext as OptimizerViewModel;

        public OptimizerView(string scenarioId)
        {
            InitializeComponent();
            ViewModel.ScenarioId = scenarioId;
        }
    }
}
