/*
 * Dialog that edits the given project through an EditProjectViewModel; the caller reads the dialog
 * result.
 */
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for EditProjectView.xaml
    /// </summary>
    public partial class EditProjectView : RadWindow
    {
        public EditProjectViewModel ViewModel { get; set; }

        public EditProjectView(ref Project project, bool isNew)
        {
            InitializeComponent();
            ViewModel = new EditProjectViewModel { ItemToEdit = project };
            this.DataContext = ViewModel;
            Title = isNew ? "Add Project" : "Edit Project";
        }

        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
