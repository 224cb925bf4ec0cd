/*
 * Backs a WPF screen where the user picks seven input files and a report folder for one
 * distribution prep run, and tracks that run's upload, processing, report and alert state. The
 * status and alert setters ask the three commands to re-check whether they can run, so the buttons
 * follow the run's progress. OnCMDUpload starts a run: it gives it a new RunID, clears all status
 * and error flags, checks that every path exists and, if they all do, sends an in-progress status
 * message through Moderator. ToDistributionPrepRecord and FromDistributionPrepRecord copy this
 * state to and from a DistributionPrepRecord, with the file paths carried as a JSON list of
 * DistributionPrepFile entries.
 */
using CommunityToolkit.Mvvm.Input;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.Views;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using Microsoft.Extensions.Logging;

namespace RalraTia.Client.WPF.ViewModels
{
    public class DistributionPrepViewModel : ViewModelBase
    {
        private DistributionPrepManager _DistributionPrepManager;
        private ILogger _logger;
        internal Guid _RunID;
        internal Guid _UserID;
        internal string _Author;
        private StatusType _UploadStatus;
        private StatusType _ProcessingStatus;
        private StatusType _ReportStatus;
        private int _AlertCount;
        /// <summary>
        /// Starts at Information so that AllowCMDViewAlerts is false until a more severe alert
        /// level is set.
        /// </summary>
        private AlertLevel? _AlertSeverity = AlertLevel.Information;
        /// <summary>
        /// Paths of the seven input files; each one is checked with File.Exists during upload and
        /// written into FilesJson by ToDistributionPrepRecord.
        /// </summary>
        internal string _CansTemplate;
        internal string _EndsTemplate;
        internal string _DistributionTemplate;
        internal string _TransportationCosts;
        internal string _LaneRules;
        internal string _WarehouseCosts;
        internal string _ConsolidatedOutput;
        /// <summary>
        /// Defaults to a RalraTia5\Reports folder under the user's Personal folder. A field
        /// initializer bypasses the property setter, so this folder is not created when the object
        /// is built; it is created later by the setter or by OnCMDViewReports.
        /// </summary>
        internal string _ReportTargetDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraTia5", "Reports");
        /// <summary>
        /// Error flags that OnCMDUpload clears and then sets for each path that fails its existence
        /// check; the view binds to them to mark the bad inputs.
        /// </summary>
        internal bool _CansTemplateHasError = false;
        internal bool _EndsTemplateHasError = false;
        internal bool _DistributionTemplateHasError = false;
        internal bool _TransportationCostsHasError = false;
        internal bool _LaneRulesHasError = false;
        internal bool _WarehouseCostsHasError = false;
        internal bool _ConsolidatedOutputHasError = false;
        internal bool _ReportTargetDirectoryHasError = false;
        /// <summary>
        /// Starts true so that the upload command can run before any status has been set.
        /// </summary>
        private bool _EnableUploadFileButton = true;


        public DistributionPrepViewModel(DistributionPrepManager distributionPrepManager)
        {
            _DistributionPrepManager = distributionPrepManager;
        }
        /// <summary>
        /// Creates the logger on first use and then caches it; it is named after the full name of
        /// the runtime type, so a subclass logs under its own name.
        /// </summary>
        public ILogger Logger { get { return _logger ?? (_logger = MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString())); } }
        public Guid RunID
        {
            get { return _RunID; }
            set
            {
                if (value != _RunID)
                {
                    _RunID = value;
                    this.OnPropertyChanged(b => b.RunID);
                }
            }
        }
        public Guid UserID
        {
            get { return _UserID; }
            set
            {
                if (value != _UserID)
                {
                    _UserID = value;
                    this.OnPropertyChanged(b => b.UserID);
                }
            }
        }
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
        public StatusType UploadStatus
        {
            get { return _UploadStatus; }
            set
            {
                if (value != _UploadStatus)
                {
                    _UploadStatus = value;
                    this.OnPropertyChanged(b => b.UploadStatus);
                    // Any status other than InProgress turns the upload button back on, so a
                    // finished, canceled or reset run re-enables uploading. Setting InProgress
                    // leaves the button as it is.
                    if (_UploadStatus != StatusType.InProgress)
                        EnableUploadFileButton = true;
                }
            }
        }
        public StatusType ProcessingStatus
        {
            get { return _ProcessingStatus; }
            set
            {
                if (value != _ProcessingStatus)
                {
                    _ProcessingStatus = value;
                    this.OnPropertyChanged(b => b.ProcessingStatus);
                }
            }
        }
        public StatusType ReportStatus
        {
            get { return _ReportStatus; }
            set
            {
                if (value != _ReportStatus)
                {
                    _ReportStatus = value;
                    this.OnPropertyChanged(b => b.ReportStatus);
                    // The view-reports command exists only after its getter is first read, hence
                    // the null-conditional call. Re-querying it here lets the reports button turn
                    // on as soon as ReportStatus becomes Completed.
                    _CMDViewReports?.NotifyCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Derived from AlertCount and has no field of its own; the AlertCount setter raises its
        /// change notification.
        /// </summary>
        public bool HasAlerts { get { return AlertCount > 0; } }

        public AlertLevel? AlertSeverity
        {
            get { return _AlertSeverity; }
            set
            {
                if (value != _AlertSeverity)
                {
                    _AlertSeverity = value;
                    this.OnPropertyChanged(b => b.AlertSeverity);
                    // AllowCMDViewAlerts depends on this value, so the command must re-check its
                    // state whenever the severity changes.
                    _CMDViewAlerts?.NotifyCanExecuteChanged();
                }
            }
        }
        public int AlertCount
        {
            get { return _AlertCount; }
            set
            {
                if (value != _AlertCount)
                {
                    _AlertCount = value;
                    this.OnPropertyChanged(b => b.AlertCount);
                    // HasAlerts is computed, so it has to be announced here by hand or bindings to
                    // it would go stale.
                    this.OnPropertyChanged(b => b.HasAlerts);
                    _CMDViewAlerts?.NotifyCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Raises no OnPropertyChanged of its own. It only drives the upload command's CanExecute
        /// through AllowCMDUpload.
        /// </summary>
        public bool EnableUploadFileButton
        {
            get { return _EnableUploadFileButton; }
            set
            {
                if (value != _EnableUploadFileButton)
                {
                    _EnableUploadFileButton = value;
                    _CMDUpload?.NotifyCanExecuteChanged();
                }
            }
        }
        public string CansTemplate
        {
            get { return _CansTemplate; }
            set
            {
                if (value != _CansTemplate)
                {
                    _CansTemplate = value;
                    this.OnPropertyChanged(b => b.CansTemplate);
                }
            }
        }
        public string EndsTemplate
        {
            get { return _EndsTemplate; }
            set
            {
                if (value != _EndsTemplate)
                {
                    _EndsTemplate = value;
                    this.OnPropertyChanged(b => b.EndsTemplate);
                }
            }
        }
        public string DistributionTemplate
        {
            get { return _DistributionTemplate; }
            set
            {
                if (value != _DistributionTemplate)
                {
                    _DistributionTemplate = value;
                    this.OnPropertyChanged(b => b.DistributionTemplate);
                }
            }
        }
        public string TransportationCosts
        {
            get { return _TransportationCosts; }
            set
            {
                if (value != _TransportationCosts)
                {
                    _TransportationCosts = value;
                    this.OnPropertyChanged(b => b.TransportationCosts);
                }
            }
        }
        public string LaneRules
        {
            get { return _LaneRules; }
            set
            {
                if (value != _LaneRules)
                {
                    _LaneRules = value;
                    this.OnPropertyChanged(b => b.LaneRules);
                }
            }
        }
        public string WarehouseCosts
        {
            get { return _WarehouseCosts; }
            set
            {
                if (value != _WarehouseCosts)
                {
                    _WarehouseCosts = value;
                    this.OnPropertyChanged(b => b.WarehouseCosts);
                }
            }
        }
        public string ConsolidatedOutput
        {
            get { return _ConsolidatedOutput; }
            set
            {
                if (value != _ConsolidatedOutput)
                {
                    _ConsolidatedOutput = value;
                    this.OnPropertyChanged(b => b.ConsolidatedOutput);
                }
            }
        }
        public string ReportTargetDirectory
        {
            get { return _ReportTargetDirectory; }
            set
            {
                if (value != _ReportTargetDirectory)
                {
                    // A null value is ignored, so the previous directory is kept. An empty string
                    // is stored but no folder is created for it. If Directory.CreateDirectory
                    // fails, for example on an invalid path, the exception escapes from this
                    // setter.
                    if (value != null)
                    {
                        _ReportTargetDirectory = value;
                        this.OnPropertyChanged(b => b.ReportTargetDirectory);
                        if (!string.IsNullOrEmpty(ReportTargetDirectory) && !Directory.Exists(_ReportTargetDirectory))
                            Directory.CreateDirectory(_ReportTargetDirectory);
                    }
                }
            }
        }
        public bool CansTemplateHasError
        {
            get { return _CansTemplateHasError; }
            set
            {
                if (value != _CansTemplateHasError)
                {
                    _CansTemplateHasError = value;
                    this.OnPropertyChanged(b => b.CansTemplateHasError);
                }
            }
        }
        public bool EndsTemplateHasError
        {
            get { return _EndsTemplateHasError; }
            set
            {
                if (value != _EndsTemplateHasError)
                {
                    _EndsTemplateHasError = value;
                    this.OnPropertyChanged(b => b.EndsTemplateHasError);
                }
            }
        }
        public bool DistributionTemplateHasError
        {
            get { return _DistributionTemplateHasError; }
            set
            {
                if (value != _DistributionTemplateHasError)
                {
                    _DistributionTemplateHasError = value;
                    this.OnPropertyChanged(b => b.DistributionTemplateHasError);
                }
            }
        }
        public bool TransportationCostsHasError
        {
            get { return _TransportationCostsHasError; }
            set
            {
                if (value != _TransportationCostsHasError)
                {
                    _TransportationCostsHasError = value;
                    this.OnPropertyChanged(b => b.TransportationCostsHasError);
                }
            }
        }
        public bool LaneRulesHasError
        {
            get { return _LaneRulesHasError; }
            set
            {
                if (value != _LaneRulesHasError)
                {
                    _LaneRulesHasError = value;
                    this.OnPropertyChanged(b => b.LaneRulesHasError);
                }
            }
        }
        public bool WarehouseCostsHasError
        {
            get { return _WarehouseCostsHasError; }
            set
            {
                if (value != _WarehouseCostsHasError)
                {
                    _WarehouseCostsHasError = value;
                    this.OnPropertyChanged(b => b.WarehouseCostsHasError);
                }
            }
        }
        public bool ConsolidatedOutputHasError
        {
            get { return _ConsolidatedOutputHasError; }
            set
            {
                if (value != _ConsolidatedOutputHasError)
                {
                    _ConsolidatedOutputHasError = value;
                    this.OnPropertyChanged(b => b.ConsolidatedOutputHasError);
                }
            }
        }
        public bool ReportTargetDirectoryHasError
        {
            get { return _ReportTargetDirectoryHasError; }
            set
            {
                if (value != _ReportTargetDirectoryHasError)
                {
                    _ReportTargetDirectoryHasError = value;
                    this.OnPropertyChanged(b => b.ReportTargetDirectoryHasError);
                }
            }
        }

        /// <summary>
        /// Builds a record from the current state. UserID is stored as its string form and
        /// ReportTargetDirectory as ReportPath. All seven paths go into FilesJson, and only the
        /// Distribution entry sets IsDistributionPrepFile. Paths that were never set are serialized
        /// as null.
        /// </summary>
        public DistributionPrepRecord ToDistributionPrepRecord()
        {
            return new DistributionPrepRecord
            {
                RunID = RunID,
                UserID = UserID.ToString(),
                Author = Author,
                UploadStatus = UploadStatus,
                ProcessingStatus = ProcessingStatus,
                ReportStatus = ReportStatus,
                AlertCount = AlertCount,
                AlertSeverity = AlertSeverity,
                ReportPath = ReportTargetDirectory,
                FilesJson = JsonSerializer.Serialize(new System.Collections.Generic.List<DistributionPrepFile>()
                {
                    new DistributionPrepFile
                    {
                        File = CansTemplate,
                        FileType = DistributionPrepFileTypeEnum.Cans
                    },
                    new DistributionPrepFile
                    {
                        File = EndsTemplate,
                        FileType = DistributionPrepFileTypeEnum.Ends
                    },
                    new DistributionPrepFile
                    {
                        File = DistributionTemplate,
                        FileType = DistributionPrepFileTypeEnum.Distribution,
                        IsDistributionPrepFile = true
                    },
                    new DistributionPrepFile
                    {
                        File = LaneRules,
                        FileType = DistributionPrepFileTypeEnum.LaneRules
                    },
                    new DistributionPrepFile
                    {
                        File = WarehouseCosts,
                        FileType = DistributionPrepFileTypeEnum.WarehouseCosts
                    },
                    new DistributionPrepFile
                    {
                        File = ConsolidatedOutput,
                        FileType = DistributionPrepFileTypeEnum.ConsolidatedOutput
                    },
                    new DistributionPrepFile
                    {
                        File = TransportationCosts,
                        FileType = DistributionPrepFileTypeEnum.TransportationRates
                    }
                })
            };
        }
        /// <summary>
        /// Restores state from a record in a fixed order through the property setters, so each
        /// assignment fires the same notifications and side effects as a user change. Any exception
        /// is logged and swallowed. Properties assigned before the failure keep their new values,
        /// and those after it keep their old ones.
        /// </summary>
        public void FromDistributionPrepRecord(DistributionPrepRecord distributionPrepRecord)
        {
            try
            {
                RunID = distributionPrepRecord.RunID;
                // Guid.Parse throws on a null or malformed UserID. RunID has already been replaced
                // by then, while Author, the statuses and the files stay unchanged.
                UserID = Guid.Parse(distributionPrepRecord.UserID);
                Author = distributionPrepRecord.Author;
                // Going through the UploadStatus setter means a restored status other than
                // InProgress also re-enables the upload button.
                UploadStatus = distributionPrepRecord.UploadStatus;
                ProcessingStatus = distributionPrepRecord.ProcessingStatus;
                ReportStatus = distributionPrepRecord.ReportStatus;
                AlertCount = distributionPrepRecord.AlertCount;
                AlertSeverity = distributionPrepRecord.AlertSeverity;
                // A null ReportPath is ignored by the setter, and a new non-empty path is created
                // on disk if it does not exist yet.
                ReportTargetDirectory = distributionPrepRecord.ReportPath;
                // A null FilesJson makes Deserialize throw. A JSON value of null returns a null
                // list, so the foreach below throws instead. Either way the error ends in the
                // catch block.
                System.Collections.Generic.List<DistributionPrepFile> distributionPrepFiles = JsonSerializer.Deserialize<System.Collections.Generic.List<DistributionPrepFile>>(distributionPrepRecord.FilesJson);
                foreach (DistributionPrepFile distributionPrepFile in distributionPrepFiles)
                {
                    // Entries whose file no longer exists on disk are skipped, so the matching
                    // property keeps its current value instead of being set to a missing path. If
                    // two entries share a FileType, the later one wins.
                    if (File.Exists(distributionPrepFile.File))
                    {
                        switch (distributionPrepFile.FileType)
                        {
                            case DistributionPrepFileTypeEnum.Cans:
                                CansTemplate = distributionPrepFile.File;
                                break;
                            case DistributionPrepFileTypeEnum.Ends:
                                EndsTemplate = distributionPrepFile.File;
                                break;
                            case DistributionPrepFileTypeEnum.TransportationRates:
                                TransportationCosts = distributionPrepFile.File;
                                break;
                            case DistributionPrepFileTypeEnum.Distribution:
                                DistributionTemplate = distributionPrepFile.File;
                                break;
                            case DistributionPrepFileTypeEnum.LaneRules:
                                LaneRules = distributionPrepFile.File;
                                break;
                            case DistributionPrepFileTypeEnum.WarehouseCosts:
                                WarehouseCosts = distributionPrepFile.File;
                                break;
                            case DistributionPrepFileTypeEnum.ConsolidatedOutput:
                                ConsolidatedOutput = distributionPrepFile.File;
                                break;
                            // File types with no matching property are ignored.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError(ex, System.String.Format("({0}) An error occured while converting Distribution Prep record to View.", GetType().Name));
            }
        }
        private RelayCommand _CMDUpload;
        public RelayCommand CMDUpload
        {
            // Created on first access. AllowCMDUpload is the CanExecute predicate that the
            // EnableUploadFileButton setter asks the command to re-query.
            get { return _CMDUpload ?? (_CMDUpload = new RelayCommand(OnCMDUpload, AllowCMDUpload)); }
        }
        private bool AllowCMDUpload()
        {
            return EnableUploadFileButton;
        }
        /// <summary>
        /// Validates the inputs and starts an upload. It blocks further uploads until UploadStatus
        /// is later set to a value other than InProgress, or until validation fails or an exception
        /// occurs.
        /// </summary>
        public void OnCMDUpload()
        {
            try
            {
                // Every attempt gets a fresh RunID, even one that fails validation, so alerts and
                // reports from earlier attempts are not tied to this one.
                RunID = Guid.NewGuid();
                // This reset has to come before the button is disabled. If UploadStatus changes
                // here, its setter turns the button back on, and the next line then turns it off.
                // In the reverse order the button would stay enabled during the upload.
                UploadStatus = StatusType.None;
                EnableUploadFileButton = false;
                ProcessingStatus = StatusType.None;
                ReportStatus = StatusType.None;
                AlertCount = 0;
                AlertSeverity = AlertLevel.Information;
                // The chained assignment runs right to left through each setter, so every error
                // flag raises its own change notification.
                CansTemplateHasError = EndsTemplateHasError = DistributionTemplateHasError =
                        LaneRulesHasError = TransportationCostsHasError = WarehouseCostsHasError =
                        ConsolidatedOutputHasError = ReportTargetDirectoryHasError = false;
                bool hasErrors = false;
                // File.Exists returns false for null or empty paths, so an input the user never
                // chose is flagged the same way as one that does not exist.
                if (!File.Exists(CansTemplate))
                {
                    CansTemplateHasError = true;
                    hasErrors = true;
                }
                if (!File.Exists(EndsTemplate))
                {
                    EndsTemplateHasError = true;
                    hasErrors = true;
                }
                if (!File.Exists(DistributionTemplate))
                {
                    DistributionTemplateHasError = true;
                    hasErrors = true;
                }
                if (!File.Exists(LaneRules))
                {
                    LaneRulesHasError = true;
                    hasErrors = true;
                }
                if (!File.Exists(TransportationCosts))
                {
                    TransportationCostsHasError = true;
                    hasErrors = true;
                }
                if (!File.Exists(WarehouseCosts))
                {
                    WarehouseCostsHasError = true;
                    hasErrors = true;
                }
                if (!File.Exists(ConsolidatedOutput))
                {
                    ConsolidatedOutputHasError = true;
                    hasErrors = true;
                }
                // Unlike the ReportTargetDirectory setter, this check does not create the folder.
                // A report directory that is missing at this point fails validation.
                if (!Directory.Exists(ReportTargetDirectory))
                {
                    ReportTargetDirectoryHasError = true;
                    hasErrors = true;
                }
                if (hasErrors)
                {
                    // Every failing check is flagged before this point, so the user sees all bad
                    // inputs at once. Canceled differs from the None set above, so the
                    // UploadStatus setter already re-enables the button, and the next line keeps
                    // it enabled.
                    UploadStatus = StatusType.Canceled;
                    EnableUploadFileButton = true;
                    return;
                }
                string statusMsg = "Uploading Distribution Prep Files";
                // On success this method only sends this in-progress message and leaves
                // UploadStatus at None with the button disabled. The button comes back when
                // UploadStatus is next set to something other than InProgress.
                Moderator.Current.OnStatusUpdateMessage(this,
                    new Model.StatusUpdateMessage
                    {
                        Message = statusMsg,
                        Stage = StatusStage.File,
                        HasAlerts = false,
                        AlertCount = 0,
                        AlertSeverity = AlertLevel.Information,
                        Status = StatusType.InProgress,
                        StatusSource = StatusTargets.Local,
                        StatusMessageType = StatusMessageType.DistributionPrep
                    });
            }
            catch (System.Exception ex)
            {
                // Any exception cancels the run, re-enables uploading, shows a status bar message
                // and sends an error alert under this run's RunID.
                Logger.LogError(ex, "Distribution Prep OnCMDUploadFile");
                UploadStatus = StatusType.Canceled;
                EnableUploadFileButton = true;
                var msg = "Distribution Prep Upload failed";
                StatusBarManager.Current.StatusMessage = msg;
                // The RunID is set on AlertManager before SendAlert so that the alert is filed
                // under this run. The alerts view later loads alerts by the same RunID.
                AlertManager.Current.RunID = RunID.ToString();
                AlertManager.Current.SendAlert(AlertLevel.Error, msg, ex.Message);
                // The failure message reports one Error-level alert and a Canceled status,
                // matching the single alert sent just above.
                Moderator.Current.OnStatusUpdateMessage(this,
                new Model.StatusUpdateMessage
                {
                    Message = msg,
                    Stage = StatusStage.None,
                    StatusMessageType = StatusMessageType.DistributionPrep,
                    HasAlerts = true,
                    AlertCount = 1,
                    AlertSeverity = AlertLevel.Error,
                    Status = StatusType.Canceled
                });
            }
        }
        private RelayCommand _CMDViewAlerts;
        public RelayCommand CMDViewAlerts
        {
            get { return _CMDViewAlerts ?? (_CMDViewAlerts = new RelayCommand(OnCMDViewAlerts, AllowCMDViewAlerts)); }
        }
        public bool AllowCMDViewAlerts()
        {
            // Uses the order of the AlertLevel values, so only levels declared after Information
            // enable the command. A null severity compares as false in C#, so it disables the
            // command.
            return AlertSeverity > AlertLevel.Information;
        }
        /// <summary>
        /// Opens a non-modal alerts window owned by the main window, then loads the alerts recorded
        /// for this run from the DistributionPrep source.
        /// </summary>
        private void OnCMDViewAlerts()
        {
            AlertsView alertsView = new AlertsView()
            {
                Owner = Application.Current.MainWindow
            };
            // Show returns at once, so the window appears first and is filled in by LoadData
            // afterwards.
            alertsView.Show();
            alertsView.LoadData(RunID.ToString(), AlertSource.DistributionPrep);
        }

        private RelayCommand _CMDViewReports;
        public RelayCommand CMDViewReports
        {
            get { return _CMDViewReports ?? (_CMDViewReports = new RelayCommand(OnCMDViewReports, AllowCMDViewReports)); }
        }
        /// <summary>
        /// Reports can be opened only after the report stage has completed; the ReportStatus setter
        /// re-queries this predicate.
        /// </summary>
        public bool AllowCMDViewReports()
        {
            return ReportStatus == StatusType.Completed;
        }
        private void OnCMDViewReports()
        {
            // CreateDirectory does nothing if the folder already exists. Calling it here ensures
            // EnumerateFiles does not throw on a missing folder.
            Directory.CreateDirectory(ReportTargetDirectory);
            // Searches all subfolders, so any file anywhere under the report folder counts as
            // existing reports. Files are downloaded only when the folder is empty and the upload,
            // processing and report stages have all completed.
            if(!Directory.EnumerateFiles(ReportTargetDirectory, "*", SearchOption.AllDirectories).Any())
            {
                if (UploadStatus == StatusType.Completed && ProcessingStatus == StatusType.Completed && ReportStatus == StatusType.Completed)
                    _DistributionPrepManager.DownloadDistributionPrepFiles();
            }
            // UseShellExecute must be true for a folder path to be opened by the shell; without
            // it, .NET Core tries to run the path as a program. The folder is opened even when it
            // is empty and no download happened.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ReportTargetDirectory) { UseShellExecute = true });
        }
    }
}
