/*
 * Report files of one scenario; the markup supplies its ReportSummaryViewModel, and the caller sets
 * its ScenarioID.
 */
using System.Windows.Data;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ReportSummaryView.xaml
    /// </summary>
    public partial class ReportSummaryView : RadWindow
    {
        public ReportSummaryViewModel ViewModel => this.DataContext as ReportSummaryViewModel;

        public ReportSummaryView()
        {
            InitializeComponent();
            // The lists are filled and reset on a worker thread.
            foreach (var list in new[] { ViewModel.Data, ViewModel.PotentialIssues, ViewModel.ZipFiles })
                BindingOperations.EnableCollectionSynchronization(list, list);
        }
    }
}
