/*
 * Wraps a Squirrel UpdateManager in a lazily built singleton that checks for and installs
 * application updates and exposes its progress as bindable properties. Construction registers
 * Squirrel's install, update and uninstall hooks. Initialize must then be called to read the check
 * interval and, when auto-update is on, build a timer. Each tick calls CheckForUpdates, which on
 * the automatic path chains into UpdateApplication when a newer release is found. Status and
 * progress changes all pass through UpdateLog, which feeds both the logger and the UpdateHistory
 * text, capped at 100000 characters.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json.Linq;
using RalraTia.Client.WPF.ViewModels;
using Squirrel;

namespace RalraTia.Client.WPF.Helpers.AutoUpdate
{
    public sealed class UpdateService : ViewModelBase
    {
        private ILogger _logger;
        /// <summary>
        /// Created on first read from the logger factory and named after the runtime type; the
        /// setter lets another logger replace it.
        /// </summary>
        public ILogger Logger { 
            get 
            {
                if (this._logger == null)
                    this._logger = RalraTia.Logging.MyLoggerFactory.CreateLogger(this.GetType().ToString());

                return this._logger;
            } 
            set { this._logger = value; } }

        # region Constructor and Singleton Pattern
        /// <summary>
        /// Field initializers run before this body, so UpdateURL already sees the configured value.
        /// The hooks create the shortcut on first install and after an update and remove it on
        /// uninstall, and the manager is disposed once they are registered.
        /// </summary>
        private UpdateService() 
        {
            using (var mgr = new UpdateManager(this.UpdateURL, null, AppDomain.CurrentDomain.BaseDirectory))
            {
                SquirrelAwareApp.HandleEvents(
                onInitialInstall: v => mgr.CreateShortcutForThisExe(),
                onAppUpdate: v => mgr.CreateShortcutForThisExe(),
                onAppObsoleted: null,
                onAppUninstall: v => mgr.RemoveShortcutForThisExe());
            }
        }
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once even under concurrent first
        /// access, so the constructor runs on the first read of Instance.
        /// </summary>
        private static readonly Lazy<UpdateService> _lazyInstance = new Lazy<UpdateService>(() => new UpdateService());
        public static UpdateService Instance { get { return _lazyInstance.Value; } }
        /// <summary>
        /// Needs the settings view model to be loaded, since AutoUpdateTimerEnabled reads it; a
        /// missing or non-numeric interval leaves the minutes at 0, and then no timer is built.
        /// </summary>
        public void Initialize() 
        {
            int.TryParse(ConfigurationManager.AppSettings["UpdateCheckFreqencyInMinutes"], out _UpdateIntervalInMinFromConfig);
            Status = "Update Service Setup:";
            UpdateLog($"Update URL = {UpdateURL}");
            UpdateLog($"Install Path = {getInstallPath()}");
            if(this.AutoUpdateTimerEnabled)
            {
                UpdateLog($"Auto Update Interval = {this._UpdateIntervalInMinFromConfig}");
                this._SetupIntervalAndTimer();
            }
        }
        #endregion

        #region members
        private string _ApplicationName = string.Empty;
        private string _Status = string.Empty;
        /// <summary>
        /// Read from appSettings when the instance is built; a missing key gives null, which the
        /// properties below treat as unset.
        /// </summary>
        private string _UpdateURLFromConfig = ConfigurationManager.AppSettings["UpdateURL"];
        private string _DebugUpdate = ConfigurationManager.AppSettings["DebugUpdate"];
        private string _SimulateUpdateAvailableFromConfig = ConfigurationManager.AppSettings["SimulateUpdateAvailable"];

        private const string DEFAULT_UPDATE_URL = "https://updates.example/";

        private Version _CurrentVersion;
        private string _UpdateHistory;
        private Version _LatestVersionFromUpdateManager;

        private int _CurrentStepProgress;
        private bool _CheckingForUpdate;
        private bool _UpdateAvailable;
        private bool _ApplyingUpdate;
        private bool _UpdateApplied;
        /// <summary>
        /// Result of the last completed check; UpdateApplication will not install while it is null.
        /// </summary>
        private UpdateInfo updateInfo;

        private TimerPlus _AutoUpdateTimer;
        /// <summary>
        /// Minutes between automatic checks; any value that is not positive means no timer is
        /// built.
        /// </summary>
        private int _UpdateIntervalInMinFromConfig = 0;
        private TimeSpan? _UpdateInterval = null;
        #endregion

        /// <summary>
        /// Raised by UpdateApplication after a non-debug download and install, carrying the latest
        /// version.
        /// </summary>
        public delegate void UpdateFound(object sender, UpdateFoundArgs args);

        public event UpdateFound OnUpdateFound;

        #region client methods
        /// <summary>
        /// Opens a TCP connection to the address and port and disposes it at once; any exception is
        /// written to the console and yields false.
        /// </summary>
        public static bool TestNetworkConnection(string Address, int port) 
        {
            try
            {
                using (var tcpClient = new TcpClient())
                {
                    tcpClient.Connect(Address, port);
                    return true;
                }
            }
            catch(Exception ex)
            {
                Console.Write(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Returns the last folder name of the given path, or of the folder holding the executing
        /// assembly; for example C:\Apps\Foo\bin gives bin.
        /// </summary>
        public static string getAppNameFromDirectory(string path = null) 
        {
            if(path == null)
                path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var DI = new DirectoryInfo(path);
            return DI.Name;
        }
        public static string getInstallPath(string path = null)
        {
            if (path == null)
                path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            return path;
        }

        /// <summary>
        /// The name comes from the assembly holding this code, while the two version helpers below
        /// read the entry assembly, so the two can differ when this code sits in a library.
        /// </summary>
        public static string getAppNameFromAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        }
        public static Version getAppVersionFromAssembly()
        {
            return System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
        }
        public static string getAppVersionStringFromAssembly()
        {
            return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        #endregion

        #region properties
        /// <summary>
        /// Read from the entry assembly once and cached; UpdateAvailable compares against this
        /// value.
        /// </summary>
        public Version CurrentVersion 
        { 
           get 
           {
                if(this._CurrentVersion == null)
                    this._CurrentVersion = getAppVersionFromAssembly();

                return this._CurrentVersion;
            } 
        }
        /// <summary>
        /// Because the field starts empty, the first read fills it from the assembly name.
        /// </summary>
        public string ApplicationName
        {
            get 
            {
                if(string.IsNullOrWhiteSpace(this._ApplicationName))
                    this._ApplicationName = getAppNameFromAssembly();

                return this._ApplicationName;
            }
        }
        [System.ComponentModel.DataAnnotations.Display(AutoGenerateField = false)]
        public string UpdateHistory
        {
            get 
            {
                return _UpdateHistory;
            }
            set 
            {
                if( value!=this._UpdateHistory)
                {
                    this._UpdateHistory = value;
                    this.OnPropertyChanged(b => b.UpdateHistory);
                }
            }
        }
        /// <summary>
        /// Set by CheckForUpdates from Squirrel's installed release without any change
        /// notification; it is null when Squirrel reports none.
        /// </summary>
        public Version CurrentVersionFromUpdateManager { get; private set; }
        public Version LatestVersionFromUpdateManager 
        {
            get 
            {
                return _LatestVersionFromUpdateManager;
            }
            private set 
            {
                if (_LatestVersionFromUpdateManager != value)
                {
                    _LatestVersionFromUpdateManager = value;
                    this.OnPropertyChanged(b => b.LatestVersionFromUpdateManager);
                }
            }
        }
        /// <summary>
        /// Each changed value also logs a line tagged with the current Status: with Status
        /// "Checking for updates..." and value 40, it logs "[Checking for updates...]:Progress =
        /// 40".
        /// </summary>
        public int CurrentStepProgress 
        {
            get { return _CurrentStepProgress; }
            set 
            {
                if(_CurrentStepProgress!= value)
                {
                    _CurrentStepProgress = value;
                    UpdateLog($"[{this.Status}]:Progress = {_CurrentStepProgress}");
                    this.OnPropertyChanged(b => b.CurrentStepProgress);
                }
            }
        }

        /// <summary>
        /// Only a changed value is logged and notified, so setting the same text twice in a row
        /// adds one history line.
        /// </summary>
        public string Status 
        {
            get 
            {
                return _Status;
            }
            set 
            {
                if(_Status != value)
                {
                    _Status = value;
                    UpdateLog(_Status ?? "");
                    this.OnPropertyChanged(b => b.Status);
                }
            }
        }
        #region update urls and debug properties
        /// <summary>
        /// Uses the configured URL unless it is null, empty or whitespace, and otherwise falls back
        /// to DEFAULT_UPDATE_URL.
        /// </summary>
        public string UpdateURL
        {
            get 
            {
                if (!string.IsNullOrWhiteSpace(_UpdateURLFromConfig))
                    return _UpdateURLFromConfig;

                return UpdateService.DEFAULT_UPDATE_URL;
            }
        }

        /// <summary>
        /// True only when the DebugUpdate setting equals TRUE, ignoring case; any other text, or
        /// none, gives false.
        /// </summary>
        public bool DebugUpdate
        {
            get
            { 
                if (string.IsNullOrWhiteSpace(_DebugUpdate))
                    return false;

                return _DebugUpdate.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        /// <summary>
        /// Has effect only in debug mode, where it replaces the real version comparison.
        /// </summary>
        private bool _SimulateUpdateAvailable
        {
            get 
            {
                return
                this.DebugUpdate &&
                !string.IsNullOrWhiteSpace(this._SimulateUpdateAvailableFromConfig) &&
                this._SimulateUpdateAvailableFromConfig.Equals("TRUE", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        #endregion
        #region update state properties
        public bool CheckingForUpdate
        {
            get { return _CheckingForUpdate; }
            private set 
            {
                if(_CheckingForUpdate!=value)
                {
                    _CheckingForUpdate = value;
                    this.OnPropertyChanged(b => b.CheckingForUpdate);
                }
            }
        }
        /// <summary>
        /// Recomputed on every read, and the read itself stores the result, notifies and logs
        /// whenever it changes. Outside debug mode it compares versions: current 1.2 against latest
        /// 1.3 gives true, while a null latest version counts as smaller than any version and gives
        /// false.
        /// </summary>
        public bool UpdateAvailable
        {
            get 
            {
                var _NewVal= false;
                if (DebugUpdate)
                    _NewVal = _SimulateUpdateAvailable;
                else
                    _NewVal = (CurrentVersion < LatestVersionFromUpdateManager);

                if (_NewVal != this._UpdateAvailable)
                {
                    this._UpdateAvailable = _NewVal;
                    this.OnPropertyChanged(b => b.UpdateAvailable);
                    if(this._UpdateAvailable)
                    UpdateLog($"New version found on remote update source. New Version = {LatestVersionFromUpdateManager}");
                }

                return this._UpdateAvailable;
            }
        }
        public bool ApplyingUpdate
        {
            get { return _ApplyingUpdate; }
            private set
            {
                if (_ApplyingUpdate != value)
                {
                    _ApplyingUpdate = value;
                    this.OnPropertyChanged(b => b.ApplyingUpdate);
                }
            }
        }
        public bool UpdateApplied
        {
            get { return _UpdateApplied; }
            private set
            {
                if (_UpdateApplied != value)
                {
                    _UpdateApplied = value;
                    this.OnPropertyChanged(b => b.UpdateApplied);
                }
            }
        }
        #endregion

        #region Auto Update Timer Properties
        

        public TimeSpan? UpdateInterval
        {
            get { return _UpdateInterval; }
        }
        /// <summary>
        /// Backed by the settings view model rather than a field here. Enabling with no timer
        /// present builds one, which also starts an immediate check. Disabling stops and drops the
        /// timer, so the next enable builds a fresh one, and every change is saved to settings.
        /// </summary>
        public bool AutoUpdateTimerEnabled
        {
            get { return ViewModelLocator.SettingsViewModel.AutoUpdate; }
             set 
            {
                if (ViewModelLocator.SettingsViewModel.AutoUpdate !=value)
                {
                    ViewModelLocator.SettingsViewModel.AutoUpdate = value;
                    if (value == true && _AutoUpdateTimer == null)
                    {
                        // Read again here because disabling dropped the timer; a non-positive
                        // value builds no timer, which leaves the minute count in the message
                        // below blank.
                        int.TryParse(ConfigurationManager.AppSettings["UpdateCheckFreqencyInMinutes"], out _UpdateIntervalInMinFromConfig);
                        this._SetupIntervalAndTimer();
                    }
                    this.OnPropertyChanged(b => b.AutoUpdateTimerEnabled);

                    if (ViewModelLocator.SettingsViewModel.AutoUpdate)
                    {
                        // With a 30-minute interval, TotalMinutes prints as 30.00.
                        UpdateLog($"Starting the Update services automatic update time.\r\n{this.ApplicationName} will check of updates every {this._UpdateInterval?.TotalMinutes.ToString("0.00")} minutes.");
                        if (this._AutoUpdateTimer != null)
                            this._AutoUpdateTimer.Enabled = ViewModelLocator.SettingsViewModel.AutoUpdate;
                    }
                    else
                    {
                        if (this._AutoUpdateTimer != null)
                            this._AutoUpdateTimer.Enabled = false;
                        this._AutoUpdateTimer = null;
                        UpdateLog("Stopping Update services automatic update time.");
                    }
                    ViewModelLocator.SettingsViewModel.SaveUserCloudSettings();
                }
            }
        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Returns at once while a check is running, or when auto-update is off and the call is not
        /// manual. Each call uses its own UpdateManager. Failures are logged, not thrown, and the
        /// finally block clears CheckingForUpdate so a failed check does not block later ones.
        /// </summary>
        public async Task CheckForUpdates(bool ManualCheck = false) 
        {
            if (CheckingForUpdate)
                return;

            if (this.AutoUpdateTimerEnabled == false && ManualCheck == false) 
                return;

            using (var mgr = new UpdateManager(UpdateURL))
            {
                try
                {
                    CheckingForUpdate = true;

                    UpdateLog("-----------------------------------------------------");
                    Status = "Checking for updates...";
                    

                    // Squirrel reports progress as a percentage, which is routed into
                    // CurrentStepProgress so each step is logged; passing false leaves delta
                    // packages in play.
                    updateInfo = await mgr.CheckForUpdate(false, x => CurrentStepProgress = x);
                    Status = "Check completed";

                    // A null FutureReleaseEntry leaves the latest version null, which
                    // UpdateAvailable treats as no update.
                    LatestVersionFromUpdateManager = updateInfo.FutureReleaseEntry?.Version.Version;
                    CurrentVersionFromUpdateManager = updateInfo.CurrentlyInstalledVersion?.Version.Version;

                    // This read refreshes the cached flag and raises its notification.
                    if (UpdateAvailable)
                    {
                        Status = $"Updated version found: {LatestVersionFromUpdateManager}";
                    }
                    else
                    {
                        Status = "You currently have the latest version";
                    }
                }
                catch (Exception ex)
                {
                    WriteUpdateManagerException(ex);
                }
                finally
                {
                    CheckingForUpdate = false;
                    UpdateLog("-----------------------------------------------------");
                }
            }

            // Runs after the manager is disposed, and only the automatic path installs on its own.
            // The returned task is not awaited, so this method can finish before the install does.
            if (this.UpdateAvailable && !ManualCheck && AutoUpdateTimerEnabled)
            {
                this.UpdateApplication();
            }
        }

        /// <summary>
        /// Uses the same guards as the check. A manual call with no known update first runs a
        /// manual check, then returns unless both an update and its check result are present.
        /// </summary>
        public async Task UpdateApplication(bool ManualUpdate = false) 
        {
            if (ApplyingUpdate)
                return;

            if (this.AutoUpdateTimerEnabled == false && ManualUpdate == false)
                return;
            
            if (!UpdateAvailable & ManualUpdate)
                await CheckForUpdates(ManualUpdate);

            if (!UpdateAvailable || updateInfo == null)
                return;

            using (var mgr = new UpdateManager(UpdateURL))
            {
                try
                {
                    ApplyingUpdate = true;
                    UpdateLog("-----------------------------------------------------");
                    Status = "Updating...";
                    Status=$"Downloading version {LatestVersionFromUpdateManager} files.";
                    // The braceless else governs the await after the blank lines, so the download
                    // runs only outside debug mode; in debug mode only the status line changes.
                    if(DebugUpdate) Status = $"DEBUG::Running update manager in debug mode, skipping download.";
                    else
                    
                    await mgr.DownloadReleases(updateInfo.ReleasesToApply, x => CurrentStepProgress = x);

                    Status = $"Updating app to version {LatestVersionFromUpdateManager}";
                    // Same shape as the download step: UpdateApp runs only outside debug mode.
                    if (DebugUpdate) Status = $"DEBUG::Running update manager in debug mode, skipping install of update.";
                    else
                    await mgr.UpdateApp(x => CurrentStepProgress = x);

                    // UpdateApplied is set in debug mode too, but listeners hear of the new
                    // version only after a real install.
                    UpdateApplied = true;
                    if (!DebugUpdate)
                        OnUpdateFound?.Invoke(this,new UpdateFoundArgs(LatestVersionFromUpdateManager));
                }
                catch (Exception ex)
                {
                    WriteUpdateManagerException(ex);
                }
                finally
                {
                   
                    ApplyingUpdate = false;
                    UpdateLog("-----------------------------------------------------");
                }
            }
        }

        /// <summary>
        /// Builds the outer message, then each inner exception's message, indented four more spaces
        /// per level after the first. For example, outer A with inner B and inner C gives the lines
        /// A, B, and four spaces then C. The full exception goes to the logger and the text goes to
        /// UpdateHistory.
        /// </summary>
        private void WriteUpdateManagerException(Exception ex) 
        {
            StringBuilder sb = new StringBuilder();
            string Space = "    ";
            string Spaces = string.Empty;
            var errorMessage = ex;
            sb.AppendLine(ex.Message);
            while (errorMessage.InnerException != null)
            {
                errorMessage = errorMessage.InnerException;
                sb.AppendLine(Spaces + errorMessage.Message);
                Spaces += Space;
            }
            this.Logger.LogError(ex, "Error Encountered");
            UpdateLog($"Encountered Error in AutoUpdate\r\nError information:\r\n {sb.ToString()}");
        }

        /// <summary>
        /// Does nothing unless the configured minutes are positive; for example, 15 minutes becomes
        /// 900000 ms. AutoReset and Enabled follow the auto-update setting, and a check starts at
        /// once without being awaited rather than waiting for the first tick.
        /// </summary>
        private void _SetupIntervalAndTimer()
        {
            if (this._UpdateIntervalInMinFromConfig > 0)
            {
                this._UpdateInterval = new TimeSpan(0, this._UpdateIntervalInMinFromConfig, 0);
                this._AutoUpdateTimer = new TimerPlus();

                this._AutoUpdateTimer.Elapsed += _AutoUpdateTimer_Elapsed;

                this._AutoUpdateTimer.AutoReset = this.AutoUpdateTimerEnabled;
                this._AutoUpdateTimer.Interval = this._UpdateInterval?.TotalMilliseconds??0;
                this._AutoUpdateTimer.Enabled = this.AutoUpdateTimerEnabled;

                this.CheckForUpdates();
            }
        }

        /// <summary>
        /// Each tick starts an automatic check, which its own guards skip if one is already running
        /// or if auto-update was turned off.
        /// </summary>
        private void _AutoUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateLog("Auto-update service timer elapsed");
            this.CheckForUpdates();
        }

        /// <summary>
        /// Each element of MultiLineToArray is trimmed, sent to the logger and appended to
        /// UpdateHistory with a newline, and each append raises its own change notification. C#
        /// concatenation treats the initially null history as empty.
        /// </summary>
        private void UpdateLog(string line)
        {
            var Lines = line.MultiLineToArray();
            for(var _LineCount=0;_LineCount<Lines.Count();_LineCount++)
            {
                var _CurrentLine = Lines[_LineCount].Trim() ?? "";
                Logger.LogInformation(_CurrentLine);
                UpdateHistory = UpdateHistory + _CurrentLine + Environment.NewLine;
            }
            TrimVisibleUpdateHistory();
        }
        private void TrimVisibleUpdateHistory() 
        {
            // Keeps only the newest 100000 characters: at length 100250 the first 250 are dropped,
            // which can cut a line in the middle.
            if (UpdateHistory.Length > 100000) 
            {
                UpdateHistory = UpdateHistory.Substring(UpdateHistory.Length - 100000);
            }
        }

        #endregion
    }
}
