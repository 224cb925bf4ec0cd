/*
 * Page with a grid that generates columns from the bound items' properties; the
 * AutoGeneratingColumn handler cancels SentOn and UserID, so every other property gets a column.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Data;
using RalraTia.Client.WPF.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView : Page
    {
        public OptionsView()
        {
            // Status bar messages are also set from worker threads; the grid takes them on the UI thread.
            BindingOperations.EnableCollectionSynchronization(StatusBarManager.Current.History, StatusBarManager.Current.History);
            InitializeComponent();
        }

        private void RadGridView_AutoGeneratingColumn(object sender, GridViewAutoGeneratingColumnEventArgs e)
        {
            if (e.ItemPropertyInfo.Name == "SentOn" || e.ItemPropertyInfo.Name == "UserID")
                e.Cancel = true;
        }
    }
}
