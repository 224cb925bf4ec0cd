/*
 * The rename dialog that MainViewModel.ShowRename opens; its markup binds it to the shared
 * MainViewModel, whose confirm command applies the new name and closes it.
 */
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for RenameView.xaml
    /// </summary>
    public partial class RenameView : RadWindow
    {
        public RenameView()
        {
            InitializeComponent();
        }
    }
}
