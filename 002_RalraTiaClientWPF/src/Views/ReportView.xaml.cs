/*
 * The Reports page of the navigation; its markup binds it to the shared ReportViewModel.
 */
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : Page
    {
        public ReportView()
        {
            InitializeComponent();
        }
    }
}
