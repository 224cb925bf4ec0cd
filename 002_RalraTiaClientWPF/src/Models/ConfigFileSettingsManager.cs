using RalraTia.Client.WPF.ViewModels;

namespace RalraTia.Client.WPF.Models
{
    public class ConfigFileSettingsManager : ISettingsManager
    {
        bool IgnoreSaveRequests = false;

        /// <summary>
        /// Loads the values from the config file into the view model.  Save requests made while the values are being loaded
        /// are ignored.
        /// </summary>
        /// <param name="viewModel"></param>
        public void LoadSettings(SettingsViewModel viewModel)
        {
            IgnoreSaveRequests = true;
            viewModel.UserID = WPF.Properties.Settings.Default.UserID;
            viewModel.LocalWorkingDirectory = WPF.Properties.Settings.Default.WorkingDir;
            viewModel.AutoDownloadReports = WPF.Properties.Settings.Default.AutoDownloadReports;
            viewModel.ReportTargetDirectory = WPF.Properties.Settings.Default.ReportTargetDir;
            viewModel.ScanForTemplateChanges = WPF.Properties.Settings.Default.ScanForTemplateChanges;
            viewModel.Debug = WPF.Properties.Settings.Default.Debug;
            IgnoreSaveRequests = false;
        }

        /// <summary>
        /// Saves the values from the view model to the config file.  Requests made while LoadSettings is running are ignored,
        /// so that partially loaded values do not overwrite the settings file.
        /// </summary>
        /// <param name="viewModel"></param>
        public void SaveSettings(SettingsViewModel viewModel)
        {
            if (IgnoreSaveRequests)
            {
                return;
            }
            WPF.Properties.Settings.Default.UserID = viewModel.UserID;
            WPF.Properties.Settings.Default.WorkingDir = viewModel.LocalWorkingDirectory;
            WPF.Properties.Settings.Default.ReportTargetDir = viewModel.ReportTargetDirectory;
            WPF.Properties.Settings.Default.AutoDownloadReports = viewModel.AutoDownloadReports;
            WPF.Properties.Settings.Default.ScanForTemplateChanges = viewModel.ScanForTemplateChanges;
            WPF.Properties.Settings.Default.Save();
        }
    }
}
