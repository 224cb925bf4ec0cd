/*
 * Page showing a DistributionPrepViewModel: the constructor taking one loads the XAML, keeps the
 * view model in ViewModel and makes it the DataContext for bindings.
 */
using System.Windows;
using System.Windows.Controls;
using RalraTia.Client.WPF.ViewModels;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for DistributionPrepView.xaml
    /// </summary>
    public partial class DistributionPrepView : Page
    {
        public DistributionPrepViewModel ViewModel { get; set; }

        public DistributionPrepView(DistributionPrepViewModel viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
            DataContext = ViewModel;
        }
        public DistributionPrepView()
        {

        }
    }
}
