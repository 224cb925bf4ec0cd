/*
 * Page showing a DistributionPrepViewModel: both constructors load the XAML; the one taking a view
 * model keeps it in ViewModel and makes it the DataContext for bindings.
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
            InitializeComponent();
        }
    }
}
