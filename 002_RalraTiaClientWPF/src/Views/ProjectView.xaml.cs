/*
 * The Projects page of the navigation; its markup binds it to the shared MainViewModel.
 */
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ProjectView.xaml
    /// </summary>
    public partial class ProjectView : Page
    {
        public ProjectView()
        {
            InitializeComponent();
        }
    }
}
