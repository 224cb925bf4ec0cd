using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Model;
using RalraTia.Model.Entities.Application;
using RalraTia.Excel;
using RalraTia.Logging;
using System.IO;
using System.Windows;
using Telerik.Windows.Controls;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.Views;
using RalraTia.Model.Enums;

namespace RalraTia.Client.WPF.ViewModels
{
    /// <summary>
    ///     Class SettingsViewModel.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        ///     The user identifier
        /// </summary>
        private string userID = string.Empty;
        /// <summary>
        ///     The cache directory to hold all downloaded files
        /// </summary>
        private string _cacheDirectory = string.Empty;

        /// <summary>
        ///     The automatic upload data template
        /// </summary>
        private bool _AutoUploadDataTemplate = true;

        /// <summary>
        ///  Determines visibility of AutoUploadDataTemplate on settings window
        /// </summary>
        private bool _AutoUploadDataTemplateVisible = true;

        /// <summary>
        ///     The client identifier
        /// </summary>
        private string _ClientID = string.Empty;

        /// <summary>
        ///     The automatic update
        /// </summary>
        private bool _AutoUpdate;

        private bool _AutoUpdateVisible = true;

        /// <summary>
        ///     The automatic download reports
        /// </summary>
        private bool _AutoDownloadReports = true;

        /// <summary>
        ///     The debug mode
        /// </summary>
        private bool _Debug;

        /// <summary>
        ///     The is license valid
        /// </summary>
        private bool _LicenseValid;

        /// <summary>
        ///     The _local working directory
        /// </summary>
        private string _LocalWorkingDirectory;

        /// <summary>
        ///     The _report target directory
        /// </summary>
        private string _ReportTargetDirectory;

        /// <summary>
        ///     The _scan for template changes
        /// </summary>
        private bool _ScanForTemplateChanges = true;
        /// <summary>
        ///     The _worker host
        /// </summary>
        private string _WorkerHost = string.Empty;

        /// <summary>
        ///     The _user guide URL
        /// </summary>
        private string _UserGuideUrl = string.Empty;
        /// <summary>
        ///     The _log file location
        /// </summary>
        private string _LogFileLocation = string.Empty;

        #region Commands

        /// <summary>
        ///     The CMD automatic upload data template on run
        /// </summary>
        private AsyncRelayCommand _CMDAutoUploadDataTemplateOnRun;

        /// <summary>
        ///     The CM d_ edit parameters
        /// </summary>
        private RelayCommand _CMDEditParameters;

        #endregion Commands

        /// <summary>
        ///     Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; private set; }

        /// <summary>
        ///     Gets or sets the user identifier.
        /// </summary>
        /// <value>The user identifier.</value>
        public string UserID
        {
            get => userID;
            set
            {
                if (value != userID)
                {
                    userID = value;
                    if (!string.IsNullOrEmpty(userID)) Config.UserID = userID;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the license valid.
        /// </summary>
        /// <value>The license valid.</value>
        public bool LicenseValid
        {
            get => _LicenseValid;
            set
            {
                if (value != _LicenseValid)
                {
                    _LicenseValid = value;
                    this.OnPropertyChanged(b => b.LicenseValid);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [automatic upload data template].
        /// </summary>
        /// <value><c>true</c> if [automatic upload data template]; otherwise, <c>false</c>.</value>
        public bool AutoUploadDataTemplate
        {
            get => _AutoUploadDataTemplate;
            set
            {
                if (value != _AutoUploadDataTemplate)
                {
                    _AutoUploadDataTemplate = value;
                    this.OnPropertyChanged(b => b.AutoUploadDataTemplate);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the AutoUploadDataTemplate field should be visible in the settings dialog
        /// </summary>
        public bool AutoUploadDataTemplateVisible
        {
            get => _AutoUploadDataTemplateVisible;
            set
            {
                if (value != _AutoUploadDataTemplateVisible)
                {
                    _AutoUploadDataTemplateVisible = value;
                    this.OnPropertyChanged(b => b.AutoUploadDataTemplateVisible);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [automatic update].
        /// </summary>
        /// <value><c>true</c> if [automatic update]; otherwise, <c>false</c>.</value>
        public bool AutoUpdate
        {
            get => _AutoUpdate;
            set
            {
                if (value != _AutoUpdate)
                {
                    _AutoUpdate = value;
                    this.OnPropertyChanged(b => b.AutoUpdate);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the AutoUpdate field should be visible in the settings dialog
        /// </summary>
        public bool AutoUpdateVisible
        {
            get => _AutoUpdateVisible;
            set
            {
                if (value != _AutoUpdateVisible)
                {
                    _AutoUpdateVisible = value;
                    this.OnPropertyChanged(b => b.AutoUpdateVisible);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [automatic download reports].
        /// </summary>
        /// <value><c>true</c> if [automatic download reports]; otherwise, <c>false</c>.</value>
        public bool AutoDownloadReports
        {
            get => _AutoDownloadReports;
            set
            {
                if (value != _AutoDownloadReports)
                {
                    _AutoDownloadReports = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.AutoDownloadReports);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the cache directory.
        /// </summary>
        /// <value>The cache directory.</value>
        public string CacheDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_cacheDirectory))
                    _cacheDirectory = ".\\..\\Cache";
                return _cacheDirectory;
            }
            set
            {
                if (_cacheDirectory != value)
                {
                    _cacheDirectory = value;
                    SaveSettings();
                }
            }
        }
        /// <summary>
        ///     Gets or sets the client identifier.
        /// </summary>
        /// <value>The client identifier.</value>
        public string ClientID
        {
            get
            {
                if (string.IsNullOrEmpty(_ClientID))
                {
                    _ClientID = Guid.NewGuid().ToString().Substring(24);
                    SaveSettings();
                }

                return _ClientID;
            }
            set
            {
                if (value != _ClientID)
                {
                    _ClientID = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.ClientID);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [debug mode].
        /// </summary>
        /// <value><c>true</c> if [debug mode]; otherwise, <c>false</c>.</value>
        public bool Debug
        {
            get => _Debug;
            set
            {
                if (value != _Debug)
                {
                    _Debug = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.Debug);
                    ViewModelLocator.MainViewModel.DebugMode = Debug;
                }
            }
        }

        /// <summary>
        ///     Gets or sets the local working directory.
        /// </summary>
        /// <value>The local working directory.</value>
        public string LocalWorkingDirectory
        {
            get => _LocalWorkingDirectory;
            set
            {
                if (value != _LocalWorkingDirectory)
                {
                    _LocalWorkingDirectory = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.LocalWorkingDirectory);
                    if (!string.IsNullOrEmpty(_LocalWorkingDirectory))
                        if (!Directory.Exists(_LocalWorkingDirectory))
                            Directory.CreateDirectory(_LocalWorkingDirectory);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the current log level.
        /// </summary>
        private string _LogLevel { get; set; }
        /// <summary>
        ///     Gets or sets the current log level.
        /// </summary>
        public string LogLevel
        {
            get => _LogLevel;
            set
            {
                if (value != _LogLevel)
                {
                    _LogLevel = value;
                    this.OnPropertyChanged(b => b.LogLevel);
                    SaveSettings();
                }
            }
        }
        /// <summary>
        ///     Gets or sets the report target directory.
        /// </summary>
        /// <value>The report target directory.</value>
        public string ReportTargetDirectory
        {
            get => _ReportTargetDirectory;
            set
            {
                if (value != _ReportTargetDirectory)
                {
                    _ReportTargetDirectory = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.ReportTargetDirectory);
                    if (!string.IsNullOrEmpty(_ReportTargetDirectory))
                        if (!Directory.Exists(_ReportTargetDirectory))
                            Directory.CreateDirectory(_ReportTargetDirectory);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [scan for template changes].
        /// </summary>
        /// <value><c>true</c> if [scan for template changes]; otherwise, <c>false</c>.</value>
        public bool ScanForTemplateChanges
        {
            get => _ScanForTemplateChanges;
            set
            {
                if (value != _ScanForTemplateChanges)
                {
                    _ScanForTemplateChanges = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.ScanForTemplateChanges);
                }
            }
        }
        /// <summary>
        ///     Gets or sets the name of the worker host.
        /// </summary>
        /// <value>The name of the worker host.</value>
        public string WorkerHost
        {
            get => _WorkerHost;
            set
            {
                if (value != _WorkerHost)
                {
                    _WorkerHost = value;
                    SaveSettings();
                    this.OnPropertyChanged(b => b.WorkerHost);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the name of the user guide URL.
        /// </summary>
        /// <value>The name of the user guide URL.</value>
        public string UserGuideUrl
        {
            get => _UserGuideUrl;
            set
            {
                if ((value != _UserGuideUrl))
                {
                    _UserGuideUrl = value;
                    this.OnPropertyChanged(b => b.UserGuideUrl);
                }
            }
        }


        /// <summary>
        ///     Gets or sets the log file location.
        /// </summary>
        public string LogFileLocation
        {
            get
            {
                if(string.IsNullOrEmpty(_LogFileLocation))
                {
                    return GetDefaultLogFileLocation();
                }
                return _LogFileLocation;
            }
            set
            {
                if ((value != _LogFileLocation))
                {
                    _LogFileLocation = value;
                    this.OnPropertyChanged(b => b.LogFileLocation);
                }
            }
        }
        /// <summary>
        ///     Gets or sets the name of the log file.
        /// </summary>
        private string _LogFileName { get; set; }
        /// <summary>
        ///     Gets or sets the name of the current Log file.
        /// </summary>
        public string LogFileName
        {
            get => _LogFileName;
            set
            {
                if ((value != _LogFileName))
                {
                    _LogFileName = value;
                    this.OnPropertyChanged(b => b.LogFileName);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the configuration.
        /// </summary>
        private IConfig Config { get; set; }

        /// <summary>
        ///     Gets or sets the logger.
        /// </summary>
        /// <value>The logger.</value>
        public ILogger Logger
        {
            get
            {
                if (_logger == null)
                    _logger = MyLoggerFactory.CreateLogger(GetType().ToString());
                return _logger;
            }
            set => _logger = value;
        }

        /// <summary>
        ///     The ILogger to write to
        /// </summary>
        private ILogger _logger;

        /// <summary>
        ///     The CFG manager
        /// </summary>
        private readonly ConfigManager cfgManager = new ConfigManager();

        #region properties

        /// <summary>
        ///     Gets the user settings.
        /// </summary>
        public UserSetting UserSettings { get; private set; }

        /// <summary>
        ///     Gets or sets the registry setting manager.
        /// </summary>
        private ISettingsManager RegistrySettingManager { get; set; } = new RegistrySettingsManager();

        /// <summary>
        ///     Gets the application database settings.
        /// </summary>
        private ISettingsManager ApplicationDbSettings { get; } = new ApplicationDbSettingsManager();

        #endregion properties

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsViewModel" /> class.
        /// </summary>
        public SettingsViewModel(IConfig config = null)
        {
            if (config == null)
                Config = RalraTia.Core.Config.Current;
            else
                Config = config;
        }

        /// <summary>
        /// Loads the data stored in the Settings table into the View Model
        /// </summary>
        public void LoadData()
        {
            LoadSettings();
        }

        /// <summary>
        ///     Loads the user settings from the cloud.
        /// </summary>
        public async Task<bool> LoadUserCloudSettings()
        {
            if (userID != string.Empty && Config.TokenCredential != null)
                try
                {
                    await Task.Run(() =>
                    {
                        UserSettings = cfgManager.LoadUser(Config);
                        UserName = UserSettings.CustomerName;
                        AutoUploadDataTemplate = UserSettings.AutoUploadDataTemplate;
                        AutoUploadDataTemplateVisible = UserSettings.AutoUploadDataTemplateVisible;
                        AutoUpdate = UserSettings.AutoUpdate;
                        AutoUpdateVisible = UserSettings.AutoUpdateVisible;
                        UserID = Config.UserID;
                        LicenseValid = true;
                    });
                    SaveSettings();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to load user database settings.");
                    LicenseValid = false;
                }

            return LicenseValid;
        }

        /// <summary>
        ///     Saves the user cloud settings.
        /// </summary>
        public async Task SaveUserCloudSettings()
        {
            if (userID != string.Empty && Config.TokenCredential != null)
                try
                {
                    await Task.Run(() =>
                    {
                        UserSettings.AutoUpdate = AutoUpdate;
                        UserSettings.AutoUploadDataTemplate = AutoUploadDataTemplate;
                        cfgManager.SaveUser(UserSettings);
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to save cloud settings.");
                }
        }

        /// <summary>
        ///     Loads application settings from the database.
        /// </summary>
        public async Task LoadApplicationCloudSettings()
        {
            try
            {
                await Task.Run(() => ApplicationDbSettings.LoadSettings(this));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failed to load application database settings.");
            }
        }

        /// <summary>
        ///     Loads the values from the registry
        /// </summary>
        private void LoadSettings()
        {
            RegistrySettingManager.LoadSettings(this);
        }

        /// <summary>
        ///     Saves the values to the registry
        /// </summary>
        private void SaveSettings()
        {
            RegistrySettingManager.SaveSettings(this);
        }

        #region Cmd Handlers

        #region CMDAutoUploadDataTemplateOnRun

        /// <summary>
        ///     Gets the CMD AutoUploadDataTemplate on run.
        /// </summary>
        /// <value>The CMD automatic upload data template on run.</value>
        public AsyncRelayCommand CMDAutoUploadDataTemplateOnRun =>
            _CMDAutoUploadDataTemplateOnRun ?? (_CMDAutoUploadDataTemplateOnRun =
                new AsyncRelayCommand(OnCMDUploadDataTemplateOnRunAsync));

        /// <summary>
        ///     Called when [CMD upload data template on run asynchronous].
        /// </summary>
        private async Task OnCMDUploadDataTemplateOnRunAsync()
        {
            await SaveUserCloudSettings();
        }

        #endregion CMDAutoUploadDataTemplateOnRun

        #region CMDEditParameters

        /// <summary>
        ///     Gets the CMD edit parameters.
        /// </summary>
        /// <value>The CMD edit parameters.</value>
        public RelayCommand CMDEditParameters =>
            _CMDEditParameters ?? (_CMDEditParameters = new RelayCommand(OnCMDEditParameters));

        /// <summary>
        ///     Called when [CMD edit parameters].
        /// </summary>
        private void OnCMDEditParameters()
        {
            var pview = new ParametersView { Owner = Application.Current.MainWindow };
            pview.ViewModel.LoadParameters(OptParameterLevel.Default, string.Empty, string.Empty);
            pview.ShowDialog();
        }

        #endregion CMDEditParameters
        #endregion Cmd Handlers

        /// <summary>
        ///     Gets the default log file location.
        /// </summary>
        /// <returns></returns>
        private string GetDefaultLogFileLocation()
        {
            var result = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                result = Path.GetFullPath(Path.Combine(result, "..\\"));
            }
            result = Path.Combine(result, "logs");
            return result;
        }
    }
}
