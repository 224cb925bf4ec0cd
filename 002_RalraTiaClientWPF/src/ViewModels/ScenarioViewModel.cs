/*
 * Manages the scenarios of one project. It adds scenarios through a dialog that can download a
 * template from blob storage, copy a local workbook, or use an existing file, and it deletes
 * scenarios after a confirmation. Scenarios and Project.Scenarios start out as the same
 * collection. A CollectionChanged handler on the project's collection points each scenario added
 * later back to this view model as its parent. Deletion confirms on the UI thread, removes cloud
 * resources and report data on a background task, and marshals collection edits and status updates
 * back through the dispatcher. The logger, blob storage and scenario table are each created lazily
 * from the current config.
 */
using Azure.Core;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MoreLinq;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;
using RalraTia.Client.WPF.Models;

namespace RalraTia.Client.WPF.ViewModels
{
    public class ScenarioViewModel : ViewModelBase
    {
        #region Fields
        private ILogger _logger;
        private BlobStorage _myBlobStorage;
        private ScenarioTable _scenarioTable;
        private Project _Project;
        /// <summary>
        /// Both constructors make this the same instance as Project.Scenarios; assigning a new
        /// Project later does not update it.
        /// </summary>
        private SmartCollection<Scenario> _Scenarios;
        private Scenario _SelectedScenario;

        private bool _IsBusy = false;

        private AsyncRelayCommand _CMDDeleteScenario;
        private AsyncRelayCommand _CMDAddScenario;
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the current Project and initializes the library of scenarios
        /// </summary>
        /// <param name="project">The selected Project</param>
        public ScenarioViewModel(Project project)
        {
            this.Project = project;
            // Project was just assigned through its setter, so the two collections are now one
            // object and adding to Scenarios fires the project's CollectionChanged handler.
            this._Scenarios = this.Project.Scenarios;
        }

        /// <summary>
        /// Demo data to go along with the view for showing scenario information
        /// </summary>
        public ScenarioViewModel()
        {
            // Outside design mode this constructor leaves Project and Scenarios null.
            if (this.IsInDesignMode)
            {
                this.Project = new Project() { Name = "P1" };
                this.Project.Scenarios.Add(new Scenario() { Name = "S1", FileSize = 1234, ParentViewModel = this });
                this.Project.Scenarios.Add(new Scenario() { Name = "S2", FileSize = 1234, ParentViewModel = this });

                this._Scenarios = this.Project.Scenarios;
            }
        }
        #endregion

        private Microsoft.Extensions.Logging.ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // Created once per instance, using the runtime type name as the logger
                    // category.
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(this.GetType().ToString());
                }
                return _logger;
            }
        }
        internal BlobStorage myBlobStorage
        {
            get
            {
                if (_myBlobStorage == null)
                {

                    // Built from Config.Current on first use and reused afterwards by this
                    // instance.
                    _myBlobStorage = new BlobStorage(Config.Current);
                }
                return _myBlobStorage;
            }
        }

        internal ScenarioTable ScenarioTable
        {
            get
            {
                if (_scenarioTable == null)
                {
                    // The credential is cast with as, so a config credential that is not a
                    // TokenCredential reaches the table as null.
                    _scenarioTable = new ScenarioTable(Config.Current.UserTableEndpoint, Config.Current.TokenCredential as TokenCredential);
                }
                return _scenarioTable;
            }

        }

        #region Properties

        /// <summary>
        /// Current selected project
        /// </summary>
        public Project Project
        {
            get { return _Project; }
            set
            {
                if (value != _Project)
                {
                    // Unsubscribes from the old project first so its collection no longer
                    // re-parents scenarios into this view model.
                    if (_Project != null)
                        _Project.Scenarios.CollectionChanged -= Scenarios_CollectionChanged;
                    _Project = value;
                    // The new value is dereferenced here, so the setter expects a non-null project
                    // with a Scenarios collection.
                    foreach (var s in _Project.Scenarios)
                    {
                        s.ParentViewModel = this;
                    }
                    // From here on, scenarios added to the project are re-parented by
                    // Scenarios_CollectionChanged.
                    _Project.Scenarios.CollectionChanged += Scenarios_CollectionChanged;
                    this.OnPropertyChanged(b => b.Project);
                }
            }
        }

        /// <summary>
        /// Scenarios related to the selected Project
        /// </summary>
        public SmartCollection<Scenario> Scenarios
        {
            get { return _Scenarios; }
            set
            {
                if (value != _Scenarios)
                {
                    _Scenarios = value;
                    this.OnPropertyChanged(b => b.Scenarios);
                }
            }
        }

        /// <summary>
        /// The currently selected scenario
        /// </summary>
        public Scenario SelectedScenario
        {
            get { return _SelectedScenario; }
            set
            {
                if (value != _SelectedScenario)
                {
                    _SelectedScenario = value;
                    this.OnPropertyChanged(b => b.SelectedScenario);

                    // Re-evaluates AllowCMDDeleteScenario so delete is enabled only while a
                    // scenario is selected; the field is null until the command is first read.
                    if (this._CMDDeleteScenario != null) this._CMDDeleteScenario.NotifyCanExecuteChanged();
                }
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    this.OnPropertyChanged(b => b.IsBusy);
                }
            }
        }
        #endregion

        /// <summary>
        /// Scenarios that the project gains later, such as those loaded from the cloud, get this
        /// view model as their parent.
        /// </summary>
        private void Scenarios_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for removals and resets, so an empty list is used and nothing is
            // re-parented.
            foreach (Scenario s in e.NewItems ?? new List<Scenario>()) s.ParentViewModel = this;
        }

        #region Commands
        public AsyncRelayCommand CMDDeleteScenario
        {
            get
            {
                return _CMDDeleteScenario ?? (
                    _CMDDeleteScenario = new AsyncRelayCommand(
                        OnCMDDeleteScenario, AllowCMDDeleteScenario));
            }
        }
        public bool AllowCMDDeleteScenario()
        {
            return SelectedScenario != null;
        }
        private async Task OnCMDDeleteScenario()
        {
            // Covers a selection that is cleared between the can-execute check and execution.
            if (SelectedScenario == null)
            {
                return;
            }

            await PerformScenarioDeletionAsync(SelectedScenario);
        }

        /// <summary>
        /// Returns once the user has answered and the scenario is marked as deleting. The deletion
        /// runs on a task that is not awaited, so callers and the delete command finish before the
        /// cloud resources are gone.
        /// </summary>
        public async Task PerformScenarioDeletionAsync(Scenario scenarioToDelete)
        {
            // --- 1. User Confirmation ---
            bool proceed = await Application.Current.Dispatcher.InvokeAsync(() => ShowConfirmation($"Are you sure you want to delete the scenario \"{scenarioToDelete.Name}\"?\r\nDoing so will delete the scenario and may affect associated reports."));

            if (!proceed)
            {
                return; // User cancelled
            }

            // --- 2. Mark for Deletion (UI Feedback) ---
            // Perform on UI thread to update binding immediately
            Application.Current.Dispatcher.Invoke(() => scenarioToDelete.IsDeleting = true);

            // --- 3. Run Deletion in Background ---
            _ = Task.Run(async () =>
            {
                // Order matters: cloud resources are deleted first, then the scenario is removed
                // from reports and the reports are reprocessed with its ID as text, and only then
                // is it taken out of the lists. An exception at any step skips the later steps and
                // leaves the scenario listed.
                try
                {
                    // --- 3a. Delete Azure Resources ---
                    await scenarioToDelete.DeleteScenarioResources();

                    // --- 3b. Delete from Report(s) ---
                    await ViewModelLocator.ReportViewModel.DeleteScenarioFromReport(scenarioToDelete.ScenarioID);
                    ViewModelLocator.ReportViewModel.ProcessReports(scenarioToDelete.ScenarioID.ToString());

                    // --- 3c. Remove from Collections (Must be on UI thread) ---
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Removed from this view model's collection first, then from the
                        // MainViewModel project whose ProjectID matches.
                        this.Scenarios.Remove(scenarioToDelete);

                        // Find the corresponding project in MainViewModel's collection
                        var projectInMainVM = ViewModelLocator.MainViewModel
                                                .Projects
                                            .FirstOrDefault(x => x.ProjectID == scenarioToDelete.ProjectID);
                                                
                        if (projectInMainVM != null)
                        {
                            projectInMainVM.Scenarios.Remove(scenarioToDelete);
                            // Updates the project found in MainViewModel rather than this view
                            // model's Project, passing skipSave: false.
                            projectInMainVM.UpdateProject(skipSave: false);
                        }
                        
                        StatusBarManager.Current.StatusMessage = $"Successfully Deleted Scenario \"{scenarioToDelete.Name}\"";
                    });
                }
                catch (Exception ex)
                {
                    // --- 4. Error Handling ---
                    Logger.LogError(ex, $"Failed to delete scenario {scenarioToDelete.ScenarioID}");
                    // Show error message on UI thread
                    Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, $"Failed to delete scenario:\r\n{ex.Message}", "Deletion Error", MessageBoxButton.OK));
                }
                finally
                {
                    // --- 5. Reset State (Always on UI thread) ---
                    Application.Current.Dispatcher.Invoke(() => scenarioToDelete.IsDeleting = false);
                }
            });
        }

        /// <summary>
        /// Shows a Telerik confirm dialog centred over the main window; the result is true only
        /// when the Closed event reports a DialogResult of true, and a false or null result gives
        /// false.
        /// </summary>
        public bool ShowConfirmation(string message)
        {
            bool DialogResult = false;

            var dialog = new DialogParameters
            {
                Content = message,
                Owner = Application.Current.MainWindow,
                DialogStartupLocation = WindowStartupLocation.CenterOwner
            };

            // The lambda writes the captured local, which is returned once Confirm has returned.
            dialog.Closed += (object sender, WindowClosedEventArgs e) =>
            {
                DialogResult = e.DialogResult == true;
            };

            RadWindow.Confirm(dialog);

            return DialogResult;
        }

        public AsyncRelayCommand CMDAddScenario
        {
            get
            {
                return _CMDAddScenario ?? (
                    _CMDAddScenario = new AsyncRelayCommand(
                        OnCMDAddScenario));
            }
        }
        private async Task OnCMDAddScenario()
        {
            Logger.LogDebug("Adding Scenario - Awaiting Execution");
            await AddScenario();
            Logger.LogDebug("Adding Scenario - Complete");
        }
        #endregion

        /// <summary>
        /// A non-empty filename is passed to the dialog, and an empty one opens it without a file.
        /// IsBusy brackets the whole flow, and exceptions from the dialog, download or copy
        /// propagate after the finally block clears it.
        /// </summary>
        public async Task AddScenario(string filename = "")
        {
            IsBusy = true;

            try
            {
                // Starts true, so the select case and any unmatched source type go straight to
                // creating the scenario; only a declined overwrite or a false download result sets
                // it false.
                bool isValid = true;

                AddScenarioView newWindow;
                if (string.IsNullOrEmpty(filename))
                {
                    Logger.LogDebug($"Adding Scenario: Create Scenario View for {this.Project.Name}. No File Name");
                    newWindow = new AddScenarioView(this.Project);
                }
                else
                {
                    Logger.LogDebug($"Adding Scenario: Create Scenario View for {this.Project.Name} with file name: {filename}");
                    newWindow = new AddScenarioView(this.Project, filename);
                }
                Logger.LogDebug("Adding Scenario: Prompt User for Scenario Details");
                // A result of true means the user confirmed; false or null means nothing is
                // created.
                if (newWindow.ShowDialog() == true)
                {
                    var vm = newWindow.ViewModel;

                    // Lower-casing makes the match case-insensitive, so "Download" hits the first
                    // case.
                    switch (vm.SourceType.ToLower())
                    {
                        case "download":
                            Logger.LogDebug($"Adding Scenario: Downloading Template - Awaiting Execution");
                            await Task.Run(() =>
                            {
                                // An existing target prompts Yes or No; No leaves the file alone
                                // and cancels creation.
                                if (System.IO.File.Exists(vm.TargetFile))
                                {
                                    if (MessageBox.Show($"Replace existing file {vm.TargetFile}?", "Confirm File Replace", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        Logger.LogDebug($"Adding Scenario: Downloading Template - Replacing \"{vm.SelectedCloudTemplate}\"");
                                        // The overwrite argument is true only after the user
                                        // agreed to replace; the returned bool becomes isValid.
                                        isValid = vm.blobStorage.DownloadFile($"xls/{vm.SelectedCloudTemplate}", vm.TargetFile, true);
                                    }
                                    else
                                    {
                                        isValid = false;
                                    }
                                }
                                else
                                {

                                    Logger.LogDebug($"Adding Scenario: Downloading Template - Adding \"{vm.SelectedCloudTemplate}\"");
                                    isValid = vm.blobStorage.DownloadFile($"xls/{vm.SelectedCloudTemplate}", vm.TargetFile, false);
                                }
                            });
                            Logger.LogDebug($"Adding Scenario: Downloading Template - Complete");
                            StatusBarManager.Current.StatusMessage = $"Downloaded Template {vm.SelectedCloudTemplate}";
                            break;
                        case "copy":
                            Logger.LogDebug($"Adding Scenario: Copy Existing Template - Awaiting Execution");
                            await Task.Run(() =>
                            {
                                if (System.IO.File.Exists(vm.TargetFile))
                                {
                                    if (MessageBox.Show($"Replace existing file {vm.TargetFile}?", "Confirm File Replace", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        Logger.LogDebug($"Adding Scenario: Copy Template - Replacing \"{vm.SourceFile}\"");
                                        System.IO.File.Copy(vm.SourceFile, vm.TargetFile, true);
                                    }
                                    else
                                    {
                                        isValid = false;
                                    }
                                }
                                else
                                {

                                    Logger.LogDebug($"Adding Scenario: Copy Template  - Adding \"{vm.SourceFile}\"");
                                    // This two-argument overload does not overwrite, which is why
                                    // the existence check above sends existing targets to the
                                    // overwriting call.
                                    System.IO.File.Copy(vm.SourceFile, vm.TargetFile);
                                }
                            });
                            StatusBarManager.Current.StatusMessage = $"Copied {vm.SourceFile} to {System.IO.Path.GetFileName(vm.TargetFile)}";
                            break;
                        // Uses the chosen existing workbook as TargetFile without any file work.
                        case "select":
                            break;
                    }

                    if (isValid)
                    {
                        // ParentViewModel is set before the scenario joins the collection.
                        var mScenario = new Scenario() { ParentViewModel = this };
                        mScenario.Author = ViewModelLocator.SettingsViewModel.UserName;
                        mScenario.Name = vm.Name;
                        mScenario.Description = vm.Description;
                        mScenario.ExcelFile = vm.TargetFile;

                        mScenario.ParentProject = this.Project;
                        Logger.LogDebug($"Adding Scenario: Creating Database Entry");
                        // Adding to Scenarios, which is Project.Scenarios after construction with
                        // a project, also runs Scenarios_CollectionChanged.
                        this.Scenarios.Add(mScenario);
                        Logger.LogDebug($"Adding Scenario: Database Entry Complete for Scenario \"{mScenario.ScenarioID.ToString()}\"");
                        Logger.LogDebug($"Adding Scenario: Updating Project");
                        // Passes skipSave: true, whereas the deletion path passes false.
                        this.Project.UpdateProject(skipSave: true);
                        Logger.LogDebug($"Adding Scenario: Updating Project - Complete");
                    }

                }
                else
                {
                    Logger.LogDebug("Adding Scenario: User Canceled");
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
