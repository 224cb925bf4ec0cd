/*
 * Holds one scenario's state for the WPF client: its identity, parent project, Excel template
 * path, upload and processing statuses, and alert counts, with property-change notifications that
 * the UI binds to. It converts to and from the stored ScenarioRecord and exposes commands that
 * open related windows or run the upload. An upload validates the local template, clears old cloud
 * alerts, runs an ExcelProcessor and then sends a worker start request over the Service Bus. Each
 * status setter pushes the change up to the parent project on the UI thread.
 * DeleteScenarioResources removes the scenario's blob container, file-status rows, local report
 * folder and table row, in that order.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Entities.Application;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;

namespace RalraTia.Client.WPF.Models
{
    /// <summary>
    /// Bindable model for one scenario; most setters skip work when the value is unchanged, so
    /// repeated assignments raise no events.
    /// </summary>
    public class Scenario : ViewModelBase
    {
        /// <summary>
        /// Created lazily by Logger, with the runtime type name as the logging category.
        /// </summary>
        private ILogger _logger;

        public ILogger Logger => _logger ??= MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString());

        private Guid _ScenarioID;
        public Guid ScenarioID
        {
            get { return _ScenarioID; }
            set
            {
                if (value != _ScenarioID)
                {
                    _ScenarioID = value;
                    this.OnPropertyChanged(b => b.ScenarioID);
                }
            }
        }

        /// <summary>
        /// Setting a non-null project also copies its ProjectID here; setting null leaves the
        /// current ProjectID as it is.
        /// </summary>
        private Project _ParentProject;
        public Project ParentProject
        {
            get => _ParentProject;
            set
            {
                if (value != _ParentProject)
                {
                    _ParentProject = value; ;
                    if (_ParentProject != null)
                        ProjectID = _ParentProject.ProjectID;
                }
            }
        }

        private Guid _ProjectID;
        public Guid ProjectID
        {
            get { return _ProjectID; }
            set
            {
                if (value != _ProjectID)
                {
                    _ProjectID = value;
                    this.OnPropertyChanged(b => b.ProjectID);
                }
            }
        }

        private int _AlertCount;
        /// <summary>
        /// Derived from AlertCount, so the AlertCount setter raises the change event for this
        /// property as well.
        /// </summary>
        public bool HasAlerts => AlertCount > 0;
        public AlertLevel? AlertSeverity
        {
            get => _AlertSeverity;
            set
            {
                if (value != _AlertSeverity)
                {
                    _AlertSeverity = value;
                    this.OnPropertyChanged(b => b.AlertSeverity);
                    // Alerts can only be viewed while the severity is above None, so the
                    // view-alerts command must recheck CanExecute. The null-conditional means
                    // nothing is notified until the command has been created.
                    _CMDViewAlerts?.NotifyCanExecuteChanged();
                }
            }
        }

        public int AlertCount
        {
            get => _AlertCount;
            set
            {
                if (value != _AlertCount)
                {
                    _AlertCount = value;
                    this.OnPropertyChanged(b => b.AlertCount);
                    this.OnPropertyChanged(b => b.HasAlerts);
                    _CMDViewAlerts?.NotifyCanExecuteChanged();
                }

            }
        }

        private string _RowKey = string.Empty;
        private AlertLevel? _AlertSeverity = AlertLevel.None;

        private string _Name = string.Empty;
        /// <summary>
        /// The stored name is sanitized to be file-name safe, which makes the value read back
        /// differ from the value assigned.
        /// </summary>
        public string Name
        {
            get => _Name;
            set
            {
                if (value != _Name)
                {
                    // Trims the value, then replaces each character that is invalid in a file name
                    // with an underscore. For example " Plan A/B " becomes "Plan A_B". The value
                    // must not be null, because it is trimmed.
                    _Name = string.Join("_", value.Trim().Split(Path.GetInvalidFileNameChars()));
                    this.OnPropertyChanged(b => b.Name);
                }
            }
        }

        private string _ExcelFile = string.Empty;
        public string ExcelFile
        {
            get { return _ExcelFile; }
            set
            {
                if (value != _ExcelFile)
                {
                    _ExcelFile = value;
                    this.OnPropertyChanged(b => b.ExcelFile);
                    this.OnPropertyChanged(b => b.ShortFileName);
                }
            }
        }
        /// <summary>
        /// Just the file part of the template path, for example "C:\data\plan.xlsx" gives
        /// "plan.xlsx". The ExcelFile setter raises the change event for it.
        /// </summary>
        public string ShortFileName => Path.GetFileName(ExcelFile);

        private string _Description = string.Empty;
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.OnPropertyChanged(b => b.Description);
                }
            }
        }

        private DateTime? _LastUpload;
        public DateTime? LastUpload
        {
            get { return _LastUpload; }
            set
            {
                if (value != _LastUpload)
                {
                    _LastUpload = value;
                    this.OnPropertyChanged(b => b.LastUpload);
                }
            }
        }

        private DateTime? _LastModifyDate;
        public DateTime? LastModifyDate
        {
            get { return _LastModifyDate; }
            set
            {
                if (value != _LastModifyDate)
                {
                    _LastModifyDate = value;
                    this.OnPropertyChanged(b => b.LastModifyDate);
                }
            }
        }

        private int _FileSize;
        public int FileSize
        {
            get { return _FileSize; }
            set
            {
                if (value != _FileSize)
                {
                    _FileSize = value;
                    this.OnPropertyChanged(b => b.FileSize);
                }
            }
        }


        private string _Author = string.Empty;
        public string Author
        {
            get { return _Author; }
            set
            {
                if (value != _Author)
                {
                    _Author = value;
                    this.OnPropertyChanged(b => b.Author);
                }
            }
        }

        private StatusType _FileUploadStatus;
        /// <summary>
        /// Status of the template upload; it is also the point where a new run resets the
        /// downstream stages.
        /// </summary>
        public StatusType FileUploadStatus
        {
            get => _FileUploadStatus;
            set
            {
                if (value != _FileUploadStatus)
                {
                    // Runs synchronously on the UI thread, so status updates from background tasks
                    // reach bound controls and the command CanExecute checks safely.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _FileUploadStatus = value;
                        this.OnPropertyChanged(b => b.FileUploadStatus);
                        UpdateParentProj();

                        // Any status other than InProgress re-enables uploading. This is what
                        // turns the button back on after UploadFile leaves it disabled on success.
                        if (_FileUploadStatus != StatusType.InProgress)
                            EnableUploadFileButton = true;

                        // A new upload starts from a clean slate: alerts are cleared and every
                        // later stage goes back to None. Each of those setters also updates the
                        // parent project. Setting OptimizerStatus to None closes out any live run
                        // window.
                        if (_FileUploadStatus == StatusType.InProgress)
                        {
                            AlertCount = 0;
                            AlertSeverity = AlertLevel.None;

                            OptimizerStatus = ReportStatus = ValidationStatus = LaneGenStatus = StatusType.None;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts as true and is only changed by whoever sets it; nothing in this class reads it.
        /// </summary>
        private bool _FileUploadHasAlerts = true;
        public bool FileUploadHasAlerts
        {
            get => _FileUploadHasAlerts;
            set
            {
                if (value != _FileUploadHasAlerts)
                {
                    _FileUploadHasAlerts = value;
                    this.OnPropertyChanged(b => b.FileUploadHasAlerts);
                }
            }
        }


        private StatusType _ValidationStatus;
        public StatusType ValidationStatus
        {
            get => _ValidationStatus;
            set
            {
                if (value != _ValidationStatus)
                {
                    _ValidationStatus = value;
                    this.OnPropertyChanged(b => b.ValidationStatus);
                    UpdateParentProj();
                }
            }
        }

        private StatusType _LaneGenStatus;
        public StatusType LaneGenStatus
        {
            get => _LaneGenStatus;
            set
            {
                if (value != _LaneGenStatus)
                {
                    _LaneGenStatus = value;
                    this.OnPropertyChanged(b => b.LaneGenStatus);
                    UpdateParentProj();
                }
            }
        }

        private StatusType _OptimizerStatus;
        /// <summary>
        /// Besides storing the status, this setter rechecks the optimizer-log command and manages
        /// the lifetime of the run window.
        /// </summary>
        public StatusType OptimizerStatus
        {
            get => _OptimizerStatus;
            set
            {
                if (value != _OptimizerStatus)
                {
                    _OptimizerStatus = value;
                    this.OnPropertyChanged(b => b.OptimizerStatus);
                    // The log command is only enabled for Completed or Error, so a status change
                    // has to make it recheck.
                    CMDViewOptimizerLog?.NotifyCanExecuteChanged();
                    UpdateParentProj();
                    if (_OptimizerStatus == StatusType.InProgress)
                    {
                        // Reading the property builds the run window (owned by the main window)
                        // without showing it. A run that is already in progress can then be shown
                        // from OnCMDOptimizer.
                        var _ = optRunView;
                    }
                    else
                    {
                        // Once the run is no longer in progress, the window stops listening and is
                        // dropped, so the next run builds a fresh one.
                        if (_optRunView is not null)
                        {
                            _optRunView.StopListening();
                            _optRunView = null;
                        }
                    }
                }
            }
        }

        private OptRunView _optRunView;
        /// <summary>
        /// Lazily creates the run window for this scenario's ID. It is cached in _optRunView until
        /// OptimizerStatus leaves InProgress.
        /// </summary>
        private OptRunView optRunView
        {
            get
            {
                if (_optRunView is null)
                {
                    _optRunView = new OptRunView(this.ScenarioID.ToString())
                    {
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                }
                return _optRunView;
            }
            set
            {
            }
        }

        private StatusType _ReportStatus;
        public StatusType ReportStatus
        {
            get => _ReportStatus;
            set
            {
                if (value != _ReportStatus)
                {
                    _ReportStatus = value;
                    this.OnPropertyChanged(b => b.ReportStatus);
                    UpdateParentProj();
                }
            }
        }


        private bool _EnableUploadFileButton = true;
        /// <summary>
        /// Backs the CanExecute of both upload commands. It raises no property-change event of its
        /// own, only CanExecuteChanged on the commands that exist so far.
        /// </summary>
        public bool EnableUploadFileButton
        {
            get => _EnableUploadFileButton;
            set
            {
                if (value != _EnableUploadFileButton)
                {
                    _EnableUploadFileButton = value;
                    _CMDUploadFile?.NotifyCanExecuteChanged();
                    _CMDUploadFileSkipOptimizer?.NotifyCanExecuteChanged();
                }
            }
        }

        private bool _isDeleting;
        /// <summary>
        /// While a delete is running, uploads are disabled. The EnableUploadFileButton change is
        /// raised here because its own setter does not raise it.
        /// </summary>
        public bool IsDeleting
        {
            get => _isDeleting;
            set
            {
                if (value != _isDeleting)
                {
                    _isDeleting = value;
                    this.OnPropertyChanged(b => b.IsDeleting);
                    EnableUploadFileButton = !IsDeleting;
                    this.OnPropertyChanged(b => b.EnableUploadFileButton);
                }
            }
        }


        /// <summary>
        /// A new scenario gets a fresh random ID; every other field keeps its default.
        /// </summary>
        public Scenario()
        {
            _ScenarioID = Guid.NewGuid();
        }

        /// <summary>
        /// Writes the backing fields directly, so loading raises no change events and triggers no
        /// parent-project updates. The stored name is taken as is, without the sanitizing done by
        /// the Name setter.
        /// </summary>
        public Scenario(ScenarioRecord si)
        {
            _ScenarioID = si.ScenarioID;
            _ProjectID = si.ProjectID;
            _Name = si.Name;
            _RowKey = si.RowKey;
            _ExcelFile = si.ExcelFile;
            _Author = si.Author;
            _LastUpload = si.LastUpload;
            _LastModifyDate = si.LastModifyDate;
            _FileSize = si.FileSize;
            _Description = si.Description;
            _FileUploadStatus = si.FileUploadStatus;
            _ValidationStatus = si.ValidationStatus;
            _LaneGenStatus = si.LaneGenStatus;
            _OptimizerStatus = si.OptimizerStatus;
            _ReportStatus = si.ReportStatus;
            _AlertSeverity = si.AlertSeverity;
            _AlertCount = si.AlertCount;
        }

        /// <summary>
        /// Fills the given record, or a new one when null, from the current properties. RowKey is
        /// not written, so a passed-in record keeps its own RowKey.
        /// </summary>
        public ScenarioRecord ToScenarioItem(ScenarioRecord si = null)
        {
            if (si == null)
                si = new ScenarioRecord();

            si.ScenarioID = ScenarioID;
            si.ProjectID = ProjectID;
            si.Name = Name;
            si.ExcelFile = ExcelFile;
            si.LastUpload = LastUpload;
            si.LastModifyDate = LastModifyDate;
            si.FileSize = FileSize;
            si.Author = Author;
            si.Description = Description;
            si.FileUploadStatus = FileUploadStatus;
            si.ValidationStatus = ValidationStatus;
            si.LaneGenStatus = LaneGenStatus;
            si.OptimizerStatus = OptimizerStatus;
            si.ReportStatus = ReportStatus;
            si.AlertCount = AlertCount;
            si.AlertSeverity = AlertSeverity;

            return si;
        }

        BlobStorage _myBlobStorage;
        /// <summary>
        /// Created on first use, with the blob container named after the scenario ID. The container
        /// name is not refreshed if ScenarioID changes later, which is why DeleteScenarioResources
        /// sets it again.
        /// </summary>
        internal BlobStorage myBlobStorage
        {
            get
            {
                if (_myBlobStorage == null)
                    _myBlobStorage = new BlobStorage(Config.Current)
                    {
                        ContainerName = ScenarioID.ToString()
                    };
                return _myBlobStorage;
            }
        }

        /// <summary>
        /// Removes everything tied to this scenario, in order: cloud alerts, blob container,
        /// file-status rows, local report folder, and finally the scenario's table row. The method
        /// contains no awaits, so it runs synchronously on the caller's thread. Any exception stops
        /// the remaining steps and is only logged and shown in the status bar.
        /// </summary>
        public async Task DeleteScenarioResources()
        {
            try
            {
                this.Logger.LogDebug($"Deleting Scenario \"{ScenarioID.ToString()}\" Resources.");
                // The status bar is updated through the dispatcher because this method may be
                // called off the UI thread.
                Application.Current.Dispatcher.Invoke(() => { StatusBarManager.Current.StatusMessage = $"Deleting resources for {Name}"; });

                DeleteScenarioCloudAlerts();

                FileStatusTable _fileStatusTable;
                // When a token credential is configured, the table is reached through its
                // endpoint; otherwise the connection string is used. The same choice is made for
                // each table this class opens.
                if (Config.Current.TokenCredential is Azure.Core.TokenCredential _tokencred)
                {
                    _fileStatusTable = new FileStatusTable(Config.Current.UserTableEndpoint, _tokencred);
                }
                else
                {
                    _fileStatusTable = new FileStatusTable(Config.Current.UserConnectionString);
                }
                myBlobStorage.ContainerName = ScenarioID.ToString();
                myBlobStorage.DeleteContainer();

                List<FileStatusRecord> _files = new List<FileStatusRecord>();
                // Every file-status row for this scenario is gathered across all result pages
                // before any row is deleted.
                var query = _fileStatusTable.Query(t => t.ScenarioID == ScenarioID.ToString()).AsPages();
                foreach (var page in query)
                {
                    _files.AddRange(page.Values);
                }

                if (_files.Any())
                {
                    this.Logger.LogDebug($"  Deleting Files...");
                }
                foreach (var file in _files)
                {
                    this.Logger.LogDebug($"      Name: \"{file.RowKey}\"");
                    _fileStatusTable.Delete(file.RowKey);
                };

                // The reports folder is resolved relative to the current working directory, as
                // ..\Reports\<scenario ID>, and is deleted recursively when present.
                string _folderPath = Path.Combine(@".\..\Reports", ScenarioID.ToString());
                if (Directory.Exists(_folderPath))
                {
                    this.Logger.LogDebug($"  Deleting Report Directory \"{_folderPath}\".");
                    Directory.Delete(_folderPath, true);
                }

                ScenarioTable _myScenarioTable;
                if (Config.Current.TokenCredential is Azure.Core.TokenCredential _scenarioTokencred)
                {
                    _myScenarioTable = new ScenarioTable(Config.Current.UserTableEndpoint, _scenarioTokencred);
                }
                else
                {
                    _myScenarioTable = new ScenarioTable(Config.Current.UserConnectionString);
                }
                // The scenario row is removed last, so a failure in an earlier step leaves the row
                // in place.
                _myScenarioTable.Delete(ScenarioID.ToString());
                this.Logger.LogDebug($"Successfully Deleted Resources for Scenario \"{ScenarioID.ToString()}\".");
                StatusBarManager.Current.StatusMessage = $"Resources for {Name} deleted.";
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, $"FAILED Deleting Scenario \"{ScenarioID.ToString()}\" Resources.");
                Application.Current.Dispatcher.Invoke(() => { StatusBarManager.Current.StatusMessage = $"Error deleting resources for {Name}"; });
            }
        }

        public ViewModels.ScenarioViewModel ParentViewModel { get; set; }

        /// <summary>
        /// Only acts when the template is missing locally. In that case it offers to download the
        /// cloud copy, or tells the user that neither copy exists. It returns nothing, so callers
        /// check File.Exists again afterwards.
        /// </summary>
        public void ValidateExcelFile()
        {
            // Validate the file is present
            if (!File.Exists(ExcelFile))
            {
                this.Logger.LogDebug("Excel file not found \"" + ExcelFile + "\".");
                // The cloud copy is named after the scenario ID plus the local extension. For
                // example, a template "plan.xlsx" is stored as "<scenario ID>.xlsx".
                string blobName = ScenarioID.ToString() + Path.GetExtension(ExcelFile);
                if (this.myBlobStorage.FileExists(blobName))
                {
                    this.Logger.LogDebug("Excel file found on cloud. Prompting User.");
                    // Download?
                    if (MessageBox.Show(System.Windows.Application.Current.MainWindow, "The Excel template '" + ExcelFile + "' for scenario " + this.Name + " was not found.  \r\n\r\n Would you like to download the most recent version from the cloud?", "Confirm Template Download", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Download
                        this.Logger.LogDebug("Excel file downloading from cloud Cloud \"" + blobName + "\".");
                        // Downloads over the local template path, recreating the file where the
                        // scenario expects it.
                        this.myBlobStorage.DownloadFile(blobName, ExcelFile);
                    }
                }
                else
                {
                    this.Logger.LogDebug("Excel file not found locally or on cloud.");
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "The Excel template '" + ExcelFile + "' could not be found and is not available in the cloud.  ");
                }
            }
        }

        #region commands

        private AsyncRelayCommand _CMDUploadFile;
        /// <summary>
        /// Both upload commands share the same CanExecute, which depends on EnableUploadFileButton.
        /// The only difference between them is whether the worker runs the optimizer.
        /// </summary>
        public AsyncRelayCommand CMDUploadFile => _CMDUploadFile ??= new AsyncRelayCommand(OnCMDUploadFile, AllowCMDUploadFile);

        private AsyncRelayCommand _CMDUploadFileSkipOptimizer;
        public AsyncRelayCommand CMDUploadFileSkipOptimizer => _CMDUploadFileSkipOptimizer ??= new AsyncRelayCommand(OnCMDUploadFileSkipOptimizer, AllowCMDUploadFile);

        private bool AllowCMDUploadFile()
        {
            return EnableUploadFileButton;
        }

        public async Task OnCMDUploadFile()
        {
            await UploadFile(true);
        }

        public async Task OnCMDUploadFileSkipOptimizer()
        {
            await UploadFile(false);
        }

        /// <summary>
        /// Full upload flow: disable the button, restore the template if possible, clear old
        /// alerts, process the workbook, then request a worker. On success the button stays
        /// disabled here and is re-enabled by the FileUploadStatus setter once the status leaves
        /// InProgress.
        /// </summary>
        private async Task UploadFile(bool runOptimizer)
        {
            try
            {
                EnableUploadFileButton = false;
                this.Logger.LogDebug("Upload Excel: Validating File.");
                ValidateExcelFile();

                this.Logger.LogDebug("Upload Excel: Deleting Scenario Alerts.");
                // Clears alerts from the previous run before processing. This only happens when
                // AlertCount is above zero.
                DeleteScenarioCloudAlerts();

                // Checked again because ValidateExcelFile may have failed to restore the file, or
                // the user may have declined the download.
                if (!File.Exists(ExcelFile))
                {
                    var warnMsg = "The Template '" + ExcelFile + "' could not be found.  Please verify that file exists.";
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, warnMsg, "File Not found for ScenarioID " + Name);
                    FileUploadStatus = StatusType.Error;
                    EnableUploadFileButton = true;
                    return;
                }
                var _excelProcessor = new ExcelProcessor(this);
                // Whether the processor also uploads the template itself is taken from the user's
                // settings.
                _excelProcessor.UploadExcelTemplate = ViewModelLocator.SettingsViewModel.AutoUploadDataTemplate;
                await _excelProcessor.ProcessExcel();

                RalraTia.Client.WPF.ViewModels.StatusBarManager.Current.StatusMessage = "Requesting Worker for " + Name;
                // Asks a scenario worker to start on this scenario for the current user.
                // RunOptimizer carries the choice made by the command that was used.
                WorkerRequestScenario _wRequest = new WorkerRequestScenario()
                {
                    Action = WorkerActionType.Start,
                    Debug = ViewModelLocator.SettingsViewModel.Debug,
                    ScenarioID = ScenarioID.ToString(),
                    UserID = Config.Current.UserID,
                    Routed = false,
                    RunOptimizer = runOptimizer,
                    WorkerType = WorkerType.Scenario
                };
                // In debug mode the request is marked as routed and pinned to the worker host
                // named in the settings.
                if (ViewModelLocator.SettingsViewModel.Debug)
                {
                    _wRequest.Host = ViewModelLocator.SettingsViewModel.WorkerHost;
                    _wRequest.Routed = true;
                }

                await ServiceBusMessenger.Current.SendMessage(_wRequest);
                RalraTia.Client.WPF.ViewModels.StatusBarManager.Current.StatusMessage = "Worker Request Sent.";
            }
            catch (System.IO.IOException ioex)
            {
                // Tells a file locked by another process apart from other I/O errors by the start
                // of the Windows sharing-violation message. Only the locked case produces a
                // message box; other I/O errors are only logged.
                if (ioex.Message.StartsWith("The process cannot access the file"))
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "The file '" + Path.GetFileName(ExcelFile) + "' is open in Excel.  Please close the file and try again.", "File Open", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    this.Logger.LogError(ioex, "The file '" + Path.GetFileName(ExcelFile) + "' is open in Excel.  Please close the file and try again.");
                }
                RalraTia.Client.WPF.ViewModels.StatusBarManager.Current.StatusMessage = "Error reading " + ExcelFile + ", file appears to be open.";
                FileUploadStatus = StatusType.Error;
                EnableUploadFileButton = true;
            }
            catch (System.IO.InvalidDataException iex)
            {
                // Invalid workbook data is treated as a scenario error. The scenario is marked as
                // failed, an error alert is raised, and a status update with one alert is
                // published, so views listening through Moderator reflect it.
                Logger.LogError(iex, "Scenario OnCMDUploadFile");
                string msg = "Upload failed for " + Path.GetFileName(ExcelFile);
                RalraTia.Client.WPF.ViewModels.StatusBarManager.Current.StatusMessage = msg;
                FileUploadStatus = StatusType.Error;
                EnableUploadFileButton = true;

                AlertManager.Current.ScenarioID = ScenarioID.ToString();
                AlertManager.Current.SendAlert(AlertLevel.Error, msg, iex.Message);
                Moderator.Current.OnStatusUpdateMessage(this, new StatusUpdateMessage() { Message = msg, Stage = StatusStage.None, HasAlerts = true, AlertCount = 1, AlertSeverity = AlertLevel.Error, ScenarioID = ScenarioID.ToString(), StatusMessageType = StatusMessageType.Alert, Status = StatusType.Error });

                this.UpdateParentProj();
            }
            catch (Exception ex)
            {
                // Any other failure is only logged and uploading is re-enabled; the upload status
                // is left unchanged.
                Logger.LogError(ex, "Scenario OnCMDUploadFile");
                EnableUploadFileButton = true;
            }
        }

        private RelayCommand _CMDEditParameters;
        public RelayCommand CMDEditParameters => _CMDEditParameters ??= new RelayCommand(OnCMDEditParameters);

        private void OnCMDEditParameters()
        {
            ParametersView _pview = new ParametersView()
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            // Loads scenario-level parameters, passing both the scenario and project IDs, and
            // shows them as a modal dialog owned by the main window.
            _pview.ViewModel.LoadParameters(OptParameterLevel.Scenario, ScenarioID.ToString(), ProjectID.ToString());
            _pview.ShowDialog();
        }

        private RelayCommand _CMDOpenExcel;
        public RelayCommand CMDOpenExcel => _CMDOpenExcel ??= new RelayCommand(OnCMDOpenExcel);

        private AsyncRelayCommand _CMDAddScenario;
        public AsyncRelayCommand CMDAddScenario => _CMDAddScenario ??= new AsyncRelayCommand(OnCMDAddScenario);

        /// <summary>
        /// Delegates to the owning view model. It does nothing when no ParentViewModel has been
        /// assigned.
        /// </summary>
        private async Task OnCMDAddScenario()
        {
            if (ParentViewModel == null)
                return;
            this.Logger.LogDebug("Adding Scenario");
            await ParentViewModel.AddScenario();
            this.Logger.LogDebug("Adding Scenario - Complete");
        }

        private RelayCommand _CMDRename;
        public RelayCommand CMDRename => _CMDRename ??= new RelayCommand(OnCMDRename);

        private void OnCMDRename()
        {
            ViewModels.ViewModelLocator.MainViewModel.Rename(this);
        }

        private RelayCommand _CMDValidation;
        public RelayCommand CMDValidation => _CMDValidation ??= new RelayCommand(OnCMDValidation);

        private RelayCommand _CMDLaneGen;
        public RelayCommand CMDLaneGen => _CMDLaneGen ??= new RelayCommand(OnCMDLaneGen);

        private RelayCommand _CMDReport;
        public RelayCommand CMDReport => _CMDReport ??= new RelayCommand(OnCMDReport);

        private RelayCommand _CMDOptimizer;
        public RelayCommand CMDOptimizer => _CMDOptimizer ??= new RelayCommand(OnCMDOptimizer);

        /// <summary>
        /// Restores the template first if possible, then opens it with the shell's default handler
        /// for its file type.
        /// </summary>
        void OnCMDOpenExcel()
        {
            this.Logger.LogDebug("Open Excel: Validating File.");
            ValidateExcelFile();

            this.Logger.LogDebug("Open Excel: Validation Complete.");

            try
            {
                if (!File.Exists(ExcelFile))
                {
                    var warnMsg = "The Template '" + ExcelFile + "' could not be found.  Please verify that file exists.";
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, warnMsg, "File Not found for ScenarioID " + Name);
                }
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ExcelFile) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "OnCMDOpenExcel");
            }
        }

        void OnCMDValidation()
        {
            ValidationView _validationView = new ValidationView(this.ScenarioID.ToString())
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            _validationView.Show();
        }

        void OnCMDLaneGen()
        {
            var LaneGenView = new LaneGenView(this.ScenarioID.ToString());
            LaneGenView.Show();
        }


        void OnCMDReport()
        {
            ReportSummaryView _reportView = new ReportSummaryView()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            _reportView.Show();
            // The scenario ID is set on the report view model after the window is shown.
            _reportView.ViewModel.ScenarioID = this.ScenarioID.ToString();
        }

        /// <summary>
        /// While the optimizer is running, this shows the cached run window for the live run;
        /// otherwise it opens a new optimizer window for this scenario.
        /// </summary>
        void OnCMDOptimizer()
        {
            if (this.OptimizerStatus == StatusType.InProgress)
            {
                optRunView.Show();
            }
            else
            {
                OptimizerView _optView = new OptimizerView(this.ScenarioID.ToString())
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                };
                _optView.Show();
            }
        }

        private RelayCommand _CMDViewAlerts;
        public RelayCommand CMDViewAlerts => _CMDViewAlerts ??= new RelayCommand(OnCMDViewAlerts, AllowCMDViewAlerts);

        private void OnCMDViewAlerts()
        {
            AlertsView _alertsView = new AlertsView()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            _alertsView.Show();
            // Loads alerts with the scenario as their source after the window is shown.
            _alertsView.LoadData(this.ScenarioID.ToString(), AlertSource.Scenario);
        }

        /// <summary>
        /// A null severity compares as false, so a scenario with no severity cannot open the alerts
        /// view.
        /// </summary>
        public bool AllowCMDViewAlerts()
        {
            return AlertSeverity > AlertLevel.None;
        }


        private RelayCommand _CMDCopyScenarioID;
        public RelayCommand CMDCopyScenarioID => _CMDCopyScenarioID ??= new RelayCommand(OnCMDCopyScenarioID);

        private void OnCMDCopyScenarioID()
        {
            // Copies the ID in its default hyphenated Guid format.
            Clipboard.SetText(ScenarioID.ToString());
        }

        #endregion

        #region private methods

        private RelayCommand _CMDViewOptimizerLog;
        public RelayCommand CMDViewOptimizerLog => _CMDViewOptimizerLog ??= new RelayCommand(OnCMDViewOptimizerLog, AllowCMDViewOptimizerLog);

        private void OnCMDViewOptimizerLog()
        {
            // Opens the log of the most recent optimizer run, if one can be found in the status
            // table.
            var optRunID = GetOptStatusRunIDFromScenario();
            if (optRunID.HasValue)
            {
                LogView _logView = new LogView(optRunID.Value, "optimizer")
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                };
                _logView.Show();
            }
            else
            {
                Logger.LogDebug($"Scenario: Unable to get RunID from scenario \"{this.ScenarioID}\".");
            }
        }
        /// <summary>
        /// Enabled only for a finished or failed optimizer run that has a run ID on record. Each
        /// evaluation of this check queries the status table.
        /// </summary>
        public bool AllowCMDViewOptimizerLog()
        {
            if (this.OptimizerStatus == StatusType.Completed || this.OptimizerStatus == StatusType.Error)
            {
                if (GetOptStatusRunIDFromScenario().HasValue)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Looks up the optimizer status rows for this scenario in the admin table, takes the
        /// OptRunID of the row with the latest LastUpdate, and returns null when no row exists.
        /// </summary>
        private Guid? GetOptStatusRunIDFromScenario()
        {
            OptStatusTable optStatusTable;
            if (Config.Current.TokenCredential is Azure.Core.TokenCredential _tokencred)
            {
                optStatusTable = new OptStatusTable(Config.Current.AdminTableEndPoint, _tokencred);
            }
            else
            {
                optStatusTable = new OptStatusTable(Config.Current.AdminConnectionString);
            }

            string strScenarioID = ScenarioID.ToString();
            Guid optRunID = optStatusTable.Query(x => x.ScenarioID == strScenarioID).OrderByDescending(x => x.LastUpdate).Select(x => x.OptRunID).FirstOrDefault();
            // FirstOrDefault gives Guid.Empty when there are no rows, so the empty Guid is mapped
            // to null.
            if (optRunID == default(Guid))
                return null;

            return optRunID;
        }

        /// <summary>
        /// Asks the parent project, if there is one, to refresh and save its state. This runs
        /// synchronously on the UI thread, and each status setter calls it.
        /// </summary>
        private void UpdateParentProj()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.ParentProject?.UpdateProject(skipSave: false);
            });
        }

        /// <summary>
        /// Deletes this scenario's alerts through the shared AlertManager. Nothing happens when
        /// AlertCount is zero or no AlertManager is available.
        /// </summary>
        void DeleteScenarioCloudAlerts()
        {
            if (this.HasAlerts)
            {
                if (AlertManager.Current != null)
                {
                    AlertManager.Current.DeleteAlerts(_ScenarioID, true);
                }
            }
        }
        #endregion
    }
}
