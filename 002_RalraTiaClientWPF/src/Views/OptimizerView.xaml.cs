/*
 * Optimizer input and output window for one scenario; the markup supplies its OptimizerViewModel,
 * and setting its ScenarioId loads the data.
 */
using System.Windows.Data;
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
            // The tables are filled and reset on a worker thread.
            BindingOperations.EnableCollectionSynchronization(ViewModel.OptInData, ViewModel.OptInData);
            BindingOperations.EnableCollectionSynchronization(ViewModel.OptOutData, ViewModel.OptOutData);
            ViewModel.ScenarioId = scenarioId;
        }
    }
}
