/*
 * Wraps one project as a bindable view model that is built from a ProjectRecord and turned back
 * into one by ToProjectItem, with CreatedOn shown in local time and stored in UTC. The Scenarios
 * collection drives the project's state: each change stamps newly added scenarios with this
 * project and calls UpdateProject. UpdateProject recomputes the count and the five aggregate
 * statuses on the UI thread, then saves through ProjectManager. Commands either pass work to
 * MainViewModel, send a navigation message, or run each scenario's own command.
 * DeleteProjectResources flags every scenario as deleting, cleans them up in parallel, and clears
 * each flag when that scenario finishes.
 */
#nullable enable

using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Messages;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Views;
using RalraTia.Logging;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.Models
{
    public class Project : ViewModelBase
    {
        private Microsoft.Extensions.Logging.ILogger? _logger;
        /// <summary>
        /// The logger is created on first use, and its category is the runtime type name, so a
        /// subclass logs under its own name.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger Logger => _logger ??= MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString());

        #region Public Properties

        // Common
        private ProjectManager? _ProjectManager;
        private Guid _ProjectID;
        private string _Name = string.Empty;
        private string _BaseDir = string.Empty;
        private string _Author = string.Empty;
        private DateTime? _CreatedOn;
        private string _Description = string.Empty;
        private StatusType _FileUploadStatus;
        private StatusType _ValidationStatus;
        private StatusType _LaneGenStatus;
        private StatusType _OptimizerStatus;
        private StatusType _ReportStatus;
        /// <summary>
        /// Stored rather than read from Scenarios.Count; only UpdateProject or a direct set changes
        /// it, and it drives the count shown in the upload confirmation.
        /// </summary>
        private int _ScenarioCount;
        private bool _isDeleting;
        /// <summary>
        /// Initialized inline so that both constructors can attach the change handler to a
        /// collection that already exists.
        /// </summary>
        private SmartCollection<Scenario> _Scenarios = new();

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// A new project gets a fresh ID and a UTC creation time; BaseDir stays empty until it is
        /// set.
        /// </summary>
        public Project()
        {
            _ProjectID = Guid.NewGuid();
            _CreatedOn = DateTime.UtcNow;
            _Scenarios.CollectionChanged += _Scenarios_CollectionChanged;
        }

        /// <summary>
        /// Fields are written directly, so Name's sanitizing setter is skipped, no change
        /// notifications are raised, and ScenarioCount is not read from the record.
        /// </summary>
        public Project(ProjectRecord projectItem)
        {
            _ProjectID = projectItem.ProjectID;
            _Name = projectItem.Name;
            _Author = projectItem.Author;
            if (projectItem.CreatedOn.HasValue)
            {
                // Converted to local time for display; ToProjectItem converts it back with
                // ToUniversalTime.
                _CreatedOn = projectItem.CreatedOn.Value.ToLocalTime();
            }
            _Description = projectItem.Description;
            _FileUploadStatus = projectItem.FileUploadStatus;
            _ValidationStatus = projectItem.ValidationStatus;
            _LaneGenStatus = projectItem.LaneGenStatus;
            _OptimizerStatus = projectItem.OptimizerStatus;
            _ReportStatus = projectItem.ReportStatus;

            // The working folder is the configured working directory joined with the name, e.g.
            // "C:\Work" and "Alpha" give "C:\Work\Alpha".
            _BaseDir = Path.Combine(ViewModelLocator.SettingsViewModel.LocalWorkingDirectory, _Name);
            _Scenarios.CollectionChanged += _Scenarios_CollectionChanged;
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// All project modifications are saved and synchronized through this object.
        /// </summary>
        public ProjectManager? ProjectManager
        {
            get => _ProjectManager;
            set
            {
                // Unlike the other properties, this raises no property-changed notification.
                if (value != _ProjectManager)
                {
                    _ProjectManager = value;
                }
            }
        }

        public Guid ProjectID
        {
            get => _ProjectID;

            set
            {
                if (value != _ProjectID)
                {
                    _ProjectID = value;
                    this.OnPropertyChanged(b => b.ProjectID);
                }
            }
        }

        public string Name
        {
            get => _Name;

            set
            {
                if (value != _Name)
                {
                    // Trims the name, then replaces each character that is invalid in a file name
                    // with an underscore, e.g. " my:proj " becomes "my_proj". The equality check
                    // runs on the raw value, so a value that sanitizes to the current name still
                    // reassigns it and notifies. BaseDir is not recomputed here.
                    _Name = string.Join("_", value.Trim().Split(Path.GetInvalidFileNameChars()));
                    this.OnPropertyChanged(b => b.Name);
                }
            }
        }

        public string BaseDir
        {
            get => _BaseDir;

            set
            {
                if (value != _BaseDir)
                {
                    _BaseDir = value;
                    this.OnPropertyChanged(b => b.BaseDir);
                }
            }
        }

        public string Author
        {
            get => _Author;

            set
            {
                if (value != _Author)
                {
                    _Author = value;
                    this.OnPropertyChanged(b => b.Author);
                }
            }
        }

        public DateTime? CreatedOn
        {
            get => _CreatedOn;

            set
            {
                if (value != _CreatedOn)
                {
                    _CreatedOn = value;
                    this.OnPropertyChanged(b => b.CreatedOn);
                }
            }
        }

        public string Description
        {
            get => _Description;

            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.OnPropertyChanged(b => b.Description);
                }
            }
        }

        public StatusType FileUploadStatus
        {
            get => _FileUploadStatus;

            set
            {
                if (value != _FileUploadStatus)
                {
                    _FileUploadStatus = value;
                    this.OnPropertyChanged(b => b.FileUploadStatus);
                }
            }
        }

        public StatusType ValidationStatus
        {
            get => _ValidationStatus;

            set
            {
                if (value != _ValidationStatus)
                {
                    _ValidationStatus = value;
                    this.OnPropertyChanged(b => b.ValidationStatus);
                }
            }
        }

        public StatusType LaneGenStatus
        {
            get => _LaneGenStatus;

            set
            {
                if (value != _LaneGenStatus)
                {
                    _LaneGenStatus = value;
                    this.OnPropertyChanged(b => b.LaneGenStatus);
                }
            }
        }

        public StatusType OptimizerStatus
        {
            get => _OptimizerStatus;

            set
            {
                if (value != _OptimizerStatus)
                {
                    _OptimizerStatus = value;
                    this.OnPropertyChanged(b => b.OptimizerStatus);
                }
            }
        }

        public StatusType ReportStatus
        {
            get => _ReportStatus;

            set
            {
                if (value != _ReportStatus)
                {
                    _ReportStatus = value;
                    this.OnPropertyChanged(b => b.ReportStatus);
                }
            }
        }

        public int ScenarioCount
        {
            get => _ScenarioCount;

            set
            {
                if (value != _ScenarioCount)
                {
                    _ScenarioCount = value;
                    this.OnPropertyChanged(b => b.ScenarioCount);
                }
            }
        }

        /// <summary>
        /// Set while the project's resources are being deleted, so bindings can reflect that state.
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
                }
            }
        }

        #endregion Public Properties

        #region Observable Properties

        public SmartCollection<Scenario> Scenarios
        {
            get => _Scenarios;

            set
            {
                if (value != _Scenarios)
                {
                    // Moves the handler from the old collection to the new one, so only the
                    // current collection triggers updates. Scenarios already in the new collection
                    // are not stamped, and no update runs here.
                    _Scenarios.CollectionChanged -= _Scenarios_CollectionChanged;
                    _Scenarios = value;
                    _Scenarios.CollectionChanged += _Scenarios_CollectionChanged;
                    this.OnPropertyChanged(b => b.Scenarios);
                }
            }
        }

        public async Task DeleteProjectResources()
        {
            // Dispatcher.Invoke is synchronous, so every scenario is flagged on the UI thread
            // before any cleanup starts.
            Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (var s in Scenarios)
                        s.IsDeleting = true;
                });

            Logger.LogDebug($"Project {ProjectID}: Deleting resources for {Scenarios.Count} scenarios.");
            // Each scenario's cleanup runs on the thread pool at the same time, and the returned
            // task completes only when all of them finish. Scenarios are not removed from the
            // collection.
            await Task.WhenAll(Scenarios.Select(s => Task.Run(async () =>
            {
                try
                {
                    await s.DeleteScenarioResources();
                }
                catch (Exception ex)
                {
                    // A failure is logged and swallowed, so one scenario's error does not stop the
                    // others or fault the returned task.
                    Logger.LogError(ex, $"Failed to delete resources for scenario {s.ScenarioID} in project {ProjectID}");
                }
                finally
                {
                    // The flag is cleared on the UI thread whether cleanup succeeded or failed.
                    Application.Current.Dispatcher.Invoke(() => s.IsDeleting = false);
                }
            })).ToArray());
        }

        #endregion Observable Properties

        #region Functions

        /// <summary>
        /// Gets the project item.
        /// </summary>
        public ProjectRecord ToProjectItem(ProjectRecord? pi = null)
        {
            // Fills the caller's record in place when one is passed, otherwise a new one.
            pi ??= new ProjectRecord();
            pi.ProjectID = ProjectID;
            pi.Name = Name;
            pi.Author = Author;
            // When CreatedOn is null, the record's existing CreatedOn is left as it was.
            if (CreatedOn.HasValue)
            {
                pi.CreatedOn = CreatedOn.Value.ToUniversalTime();
            }
            pi.Description = Description;
            pi.FileUploadStatus = FileUploadStatus;
            pi.ValidationStatus = ValidationStatus;
            pi.LaneGenStatus = LaneGenStatus;
            pi.OptimizerStatus = OptimizerStatus;
            pi.ReportStatus = ReportStatus;
            pi.ScenarioCount = ScenarioCount;
            return pi;
        }

        #endregion Functions

        #region Commands

        private RelayCommand? _CMDNavigateTo;

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public RelayCommand CMDNavigateTo => _CMDNavigateTo ??= new RelayCommand(OnCMDNavigateTo);

        private void OnCMDNavigateTo()
        {
            // Navigation goes out as a message that names the project by Name, not by ProjectID.
            new NavigateRequest
            {
                DestType = NavigateDestTypes.Project,
                Name = Name
            }.Send();
        }

        private RelayCommand? _CMDUpload;

        public RelayCommand CMDUpload => _CMDUpload ??= new RelayCommand(OnCMDUpload);

        private void OnCMDUpload()
        {
            // The dialog is owned by the main window and blocks until the user answers; any answer
            // but Yes does nothing.
            if (MessageBox.Show(
                Application.Current.MainWindow,
                $"You are about to run all {ScenarioCount} scenarios in this project.   Do you want to continue?",
                "Confirm All Scenario Run",
                MessageBoxButton.YesNo)
                == MessageBoxResult.Yes)
            {
                foreach (Scenario scn in Scenarios)
                {
                    // Each scenario's own upload command runs in collection order, and no result
                    // is waited for or checked.
                    scn.CMDUploadFile.Execute(null);
                }
            }
        }

        private RelayCommand? _CMDRename;

        public RelayCommand CMDRename => _CMDRename ??= new RelayCommand(OnCMDRename);

        private void OnCMDRename()
        {
            // Renaming is handled by the main view model, which receives this project.
            ViewModelLocator.MainViewModel.Rename(this);
        }

        private AsyncRelayCommand? _CMDDeleteProject;

        public AsyncRelayCommand CMDDeleteProject => _CMDDeleteProject ??= new AsyncRelayCommand(OnCMDDeleteProject);

        private async Task OnCMDDeleteProject()
        {
            // This project is not passed along, so what gets deleted depends on the main view
            // model's own state.
            await ViewModelLocator.MainViewModel.OnCMDDeleteProject();
        }

        private RelayCommand? _CMDEditParameters;

        public RelayCommand CMDEditParameters => _CMDEditParameters ??= new RelayCommand(OnCMDEditParameters);

        /// <summary>
        /// Edit the parameters for a single project
        /// </summary>
        private void OnCMDEditParameters()
        {
            // Edit the parameters

            // Need a new 'destination' view...
            var destView = new ParametersView()
            {
                Owner = Application.Current.MainWindow
            };

            // Loads parameters at project level, with an empty second argument and the project ID
            // as text.
            destView.ViewModel.LoadParameters(
                OptParameterLevel.Project,
                string.Empty,
                ProjectID.ToString());

            // Do not save after changing parameters - it might not be complete
            destView.ShowDialog();
        }

        #endregion Commands

        #region Methods

        public void UpdateProject(bool skipSave = false)
        {
            // Runs synchronously on the UI thread, so the property-changed events it raises reach
            // bindings on that thread even when called from a worker.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // With no scenarios, the count drops to 0 but the five statuses keep their last
                // values.
                ScenarioCount = Scenarios.Count;
                if (ScenarioCount > 0)
                {
                    // Enums compare by underlying value, so the project shows the lowest-valued
                    // status among its scenarios. For example, if one scenario holds the status
                    // with value 0 and the rest hold 2, the project shows 0.
                    FileUploadStatus = Scenarios.Select(t => t.FileUploadStatus).Min();  // Not the best, but a start
                    ValidationStatus = Scenarios.Select(t => t.ValidationStatus).Min();  // Not the best, but a start
                    LaneGenStatus = Scenarios.Select(t => t.LaneGenStatus).Min();  // Not the best, but a start
                    OptimizerStatus = Scenarios.Select(t => t.OptimizerStatus).Min();  // Not the best, but a start
                    ReportStatus = Scenarios.Select(t => t.ReportStatus).Min();  // Not the best, but a start
                }
            });
            // Avoid circular sync issues
            if (!skipSave)
                SaveToCloud();
        }

        private void SaveToCloud()
        {
            // With no ProjectManager assigned, changes stay local and nothing is saved.
            if (ProjectManager != null)
            {
                ProjectManager.SaveToCloud();
            }
        }

        #endregion Methods

        #region Events

        private void _Scenarios_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added scenarios are stamped with this project's ID and parent; removals and
            // other actions only trigger the recompute below.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Scenario scn in e.NewItems)
                {
                    scn.ProjectID = ProjectID;
                    scn.ParentProject = this;
                }
            }

            // Update the overall status
            this.UpdateProject(false);
        }

        #endregion Events
    }
}
