/*
 * A validation window owned by the main window; it takes its ValidationViewModel from the markup's
 * DataContext and passes it the scenario identifier.
 */
using RalraTia.Client.WPF.ViewModels;

using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ValidationView.xaml
    /// </summary>
    public partial class ValidationView : RadWindow
    {
        private ValidationViewModel viewModel;

        public ValidationViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = this.DataContext as ValidationViewModel;
                }
                return viewModel;
            }
        }

        public ValidationView(string Scenario)
        {
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            // This is only valid after InitializeComponent, because until then DataContext, and
            // therefore ViewModel, has not been set from the markup.
            ViewModel.ScenarioID = Scenario;
        }


    }
}
