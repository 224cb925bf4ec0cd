/*
 * The Reports page of the navigation; its markup binds it to the shared ReportViewModel. Reports
 * may change from worker threads (deletes that follow a project or scenario), so the list is
 * synchronised for the view; renaming goes through MainViewModel.Rename.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalraTia.Client.WPF.ViewModels;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : Page
    {
        public ReportView()
        {
            BindingOperations.EnableCollectionSynchronization(ViewModelLocator.ReportViewModel.Reports, ViewModelLocator.ReportViewModel.Reports);
            InitializeComponent();
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.MainViewModel.Rename(((FrameworkElement)sender).DataContext);
        }
    }
}
