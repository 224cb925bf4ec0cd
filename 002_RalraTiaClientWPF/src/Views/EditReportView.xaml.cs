/*
 * Dialog that adds a report, or edits the given one, through an EditReportViewModel; the caller
 * reads the dialog result and the view model.
 */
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

        public EditReportView() : this(new EditReportViewModel())
        {
        }

        public EditReportView(Report report) : this(new EditReportViewModel(report))
        {
        }

        private EditReportView(EditReportViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            this.DataContext = ViewModel;
        }
    }
}
