/*
 * Parameter editing dialog; the markup supplies its ParametersViewModel, which callers load with
 * LoadParameters before showing it.
 */
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ParametersView.xaml
    /// </summary>
    public partial class ParametersView : RadWindow
    {
        public ParametersViewModel ViewModel => this.DataContext as ParametersViewModel;

        public ParametersView()
        {
            InitializeComponent();
        }
    }
}
