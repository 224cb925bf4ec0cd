/*
 * Shows the shared UpdateService.Instance as a read-only property grid and a log box, and lets the
 * user start an update check or an update. Both buttons pass ManualCheck/ManualUpdate: true, and the same
 * service object is both the grid item and the DataContext.
 */
using RalraTia.Client.WPF.Helpers.AutoUpdate;
using RalraTia.Client.WPF.Messages;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Controls
{
    public partial class UpdateControl : UserControl
    {
        public UpdateControl()
        {
            InitializeComponent();
            ViewModel = UpdateService.Instance;

            VersionDetails.Item = ViewModel;
            this.DataContext = ViewModel;
        }

        public UpdateService ViewModel { get; private set; }

        private void CmdCheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CheckForUpdates(ManualCheck: true);
        }

        private void CmdUpdate_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateApplication(ManualUpdate: true);
        }

        private void ProcessLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest log text in view as the log grows.
            ProcessLog.ScrollToEnd();
        }
    }
}
