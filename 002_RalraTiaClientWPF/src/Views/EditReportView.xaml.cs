/*
 * Dialog that adds a report, or edits the given one, through an EditReportViewModel; the caller
 * reads the dialog result and the view model. The view model fills its lists on a worker thread,
 * so they are synchronised for the view. The report types are shared, so their setup control
 * leaves this dialog when it closes and the next dialog can show it.
 */
using System.Windows;
using System.Windows.Data;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for EditReportView.xaml
    /// </summary>
    public partial class EditReportView : RadWindow
    {
        public EditReportViewModel ViewModel { get; set; }

        public EditReportView() : this(new EditReportViewModel() { AddingRecord = true })
        {
        }

        public EditReportView(Report report) : this(new EditReportViewModel(report))
        {
        }

        private EditReportView(EditReportViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingOperations.EnableCollectionSynchronization(ViewModel.ProjectTree, ViewModel.ProjectTree);
            BindingOperations.EnableCollectionSynchronization(ViewModel.AvailableReports, ViewModel.AvailableReports);
            BindingOperations.EnableCollectionSynchronization(ViewModel.AvailableReportViews, ViewModel.AvailableReportViews);
            this.DataContext = ViewModel;
            Closed += (s, e) => setupHost.Content = null;
        }

        private async void Finalize_Click(object sender, RoutedEventArgs e)
        {
            await ViewModel.FinalizeReport();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
