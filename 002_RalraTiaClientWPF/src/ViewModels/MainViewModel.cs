/*
 * Drives the application's main window: it signs the user in, checks the licence and cloud
 * settings, builds the navigation tree and keeps it in step with the project list. The host must
 * call Authenticate, then InitializeUser, then InitializeNavigation, because each step relies on
 * state the one before it stores in Config.Current and ViewModelLocator.SettingsViewModel.
 * Projects flow from ProjectManager into the Projects collection, and its CollectionChanged
 * handler mirrors them as sub-items under ProjectRoot. Rename and delete commands update the
 * model, the report view model and the navigation titles together, because navigation items are
 * found by matching Title against the current name.
 */
using Azure.Core;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Meziantou.WpfFontAwesome;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Helpers.AutoUpdate;
using RalraTia.Client.WPF.Messages;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.ViewModels
{
    /// <summary>
    /// Window-level view model that owns authentication state, navigation items, the selected page
    /// and the project, report and scenario commands.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {

        #region Constructor and Member Variables

        private readonly string _TitleBar = "RalraTia 5 - planning.example";
        private readonly UpdateService
            _updtsvc = UpdateService.Instance;

        /// <summary>
        /// Set only by Authenticate; it stays false until the Key Vault handshake succeeds.
        /// </summary>
        public bool
        IsAuthenticated
        { get; private set; }
        private Color _BorderColor = Color.FromRgb(32, 83, 117);

        public RelayCommand<NavigationViewItemModel>
           SelectNavItemCommand
        { get; private set; }
        /// <summary>
        /// Reads the version and hooks update notifications first, so the title bar can react to an
        /// update found at any time. Design mode gets sample projects and no messenger
        /// registration.
        /// </summary>
        public MainViewModel()
        {
            GetVersion();
            _updtsvc.OnUpdateFound += Updtsvc_OnUpdateFound;
            if (IsInDesignMode)
            {
                Projects.Add(new Project() { Author = "Alex Sample", Name = "Project 1", Description = "Test Project" });
                Projects.Add(new Project() { Author = "Jordan Example", Name = "Project 2", Description = "Hello" });
            }
            else
            {
                // The weak-reference messenger does not keep this view model alive. A
                // NavigateRequest for a project selects the project sub-item whose Title equals
                // the requested name.
                WeakReferenceMessenger.Default.Register<ViewModels.MainViewModel, NavigateRequest>(this,
                 (r, m) =>
                    {
                        if (m.DestType == NavigateDestTypes.Project)
                        {
                            // Requests that arrive before InitializeNavigation has created
                            // ProjectRoot are dropped.
                            if (ProjectRoot is null) return;

                            if (ProjectRoot.SubItems.Where(t => t.Title == m.Name).FirstOrDefault() is NavigationViewItemModel item)
                                SelectedNavItem = item;

                        }
                    });
            }
            // Hyperlink items, leaf pages and invalid items are all routed through
            // OnSelectNavItemCommand.
            SelectNavItemCommand = new RelayCommand<NavigationViewItemModel>
             (OnSelectNavItemCommand);
        }

        #endregion

        #region Internal Service Vars
        /// <summary>
        /// The logger is created on first read, named after the runtime type, and reused after
        /// that.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger Logger
        {
            get
            {
                if (_logger is null) _logger = MyLoggerFactory.CreateLogger(this.GetType().ToString());
                return _logger;
            }
            set => _logger = value;
        }

        private Microsoft.Extensions.Logging.ILogger
            _logger;
        private ProjectManager
            _projectManager;
        private DistributionPrepManager
            _distributionPrepManager;
        private void GetVersion()
        {
            string[] s = Assembly.GetExecutingAssembly().FullName.Split(',')[1].Split('=')[1].Split('.');
            ApplicationVersion = s[0] + '.' + s[1] + '.' + s[2];
        }

        /// <summary>
        /// Setting UpdateVersion also raises TitleBar, so the restart notice appears as soon as an
        /// update is reported.
        /// </summary>
        private void Updtsvc_OnUpdateFound(object sender, UpdateFoundArgs args)
        {
            UpdateVersion = args.LatestVersion;
        }



        /// <summary>
        /// Keeps ProjectRoot.SubItems in step with Projects. Each added project gets a navigation
        /// item hosting its ScenarioView. A removed project drops the first sub-item whose Title
        /// equals its Name. Reset, Replace and Move are not handled, so bulk resets leave the
        /// navigation unchanged.
        /// </summary>
        private void Projects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Project item in e.NewItems)
                    {
                        ProjectRoot.SubItems.Add(new NavigationViewItemModel()
                        {
                            Project = item,
                            Content = new ScenarioView(item)
                        });
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Project item in e.OldItems)
                    {
                        if (ProjectRoot.SubItems.Where(t => t.Title == item.Name).FirstOrDefault() is NavigationViewItemModel s)
                            ProjectRoot.SubItems.Remove(s);
                    }
                    break;
            }
        }

        /// <summary>
        /// Root "Projects" navigation node. It is null until InitializeNavigation runs, and the
        /// collection handler and project selection both write into its SubItems.
        /// </summary>
        private NavigationViewItemModel
           ProjectRoot
        { get; set; }

        #endregion

        #region Authentication
        /// <summary>
        /// Stores the credential in Config.Current and proves sign-in by reading a Key Vault secret
        /// with it; the secret's value is not used. The Authenticated event is raised on success
        /// and on failure alike.
        /// </summary>
        public async Task Authenticate()
        {
            IsBusy = true;
            BusyMessage = "Authenticating...";
            Logger.LogDebug("Authenticating");

            // The cache file name is prefixed with the environment, so each environment keeps its
            // own token cache.
            AccessTokenCredential token = new()
            {
                ClientId = Config.Current.ClientID,
                TenantId = Config.Current.TenantID,
                TokenCacheFileName = Config.Current.Environment + "-RalraTiaClient",
                RedirectUri = Config.Current.RedirectUri,
            };
            // Later Key Vault, Service Bus, status and alert clients all reuse this credential
            // through Config.Current.
            Config.Current.TokenCredential = token;


            try
            {
                SecretClient secretClient = new(new Uri(Config.Current.KeyVaultUri), Config.Current.TokenCredential as TokenCredential);

                Logger.LogDebug("User Authentication: Attempting to Handshake Auth Service - Awaiting Execution");
                // Getting this secret forces the interactive or cached token request; an
                // AuthenticationFailedException means sign-in itself failed.
                var s = await secretClient.GetSecretAsync("WelcomeMsg");
                Logger.LogDebug("User Authentication : Attempting to Handshake Auth Service - Complete");
                Logger.LogInformation("Successfully finished welcome handshake, user is authenticated.");

                // Copies the signed-in user ID into settings, where InitializeUser and the status
                // services read it.
                ViewModelLocator.SettingsViewModel.UserID = token.UserID;
                IsAuthenticated = true;

            }
            catch (AuthenticationFailedException ex)
            {
                IsAuthenticated = false;
                MessageBox.Show(Application.Current.MainWindow, ex.Message, "Authentication Failed");
            }
            catch (Exception ex)
            {
                IsAuthenticated = false;
                MessageBox.Show(Application.Current.MainWindow, ex.Message, "Key Vault request failed");
            }
            finally
            {
                BusyMessage = "Loading...";
                Config.Current.AdminConnectionString = string.Empty;
                Config.Current.UserConnectionString = string.Empty;
                OnAuthenticated(IsAuthenticated);
            }

            // Runs after the event, so the failure message is set once subscribers have handled
            // the result.
            if (IsAuthenticated == false)
                StatusBarManager.Current.StatusMessage = "Authentication failed please open and close the application to try again.";
        }

        #endregion

        #region Initialize Service
        /// <summary>
        /// Reads the Service Bus connection string from Key Vault with the stored credential, then
        /// creates the shared ServiceBusMessenger and starts receiving status messages meant for
        /// this user.
        /// </summary>
        private async Task StartListening()
        {
            //Get the service bus token and start listening...
            SecretClient secretClient = new(new Uri(Config.Current.KeyVaultUri), Config.Current.TokenCredential as TokenCredential);
            Logger.LogDebug("Azure Service Bus Listen: Authenticating - Awaiting Execution");
            var serviceBusToken = await secretClient.GetSecretAsync("ServiceBusConnectionString");
            Logger.LogDebug("Azure Service Bus Listen: Authenticating - Complete");
            Config config = new()
            {
                SBConnectionString = serviceBusToken.Value.Value
            };

            // SessionID comes from the settings ClientID and also names the subscription, so each
            // client installation has its own subscription.
            ServiceBusMessenger.Current = new ServiceBusMessenger(config)
            {
                Sender = "Client",
                SessionID = ViewModelLocator.SettingsViewModel.ClientID,

            };

            // Thirty days: an idle subscription left behind by a client that stops running is
            // removed after that time.
            ServiceBusMessenger.Current.Manager.AutoDeleteOnIdle = new TimeSpan(30, 0, 0, 0);

            string subscriptionName = "client-" + ServiceBusMessenger.Current.SessionID;

            // The SQL filter passes only messages whose CorrelationId equals the current user ID
            // and whose statussource is not Core. Single quotes in the ID are doubled, so an ID
            // such as o'x is written as 'o''x' in the filter string.
            await ServiceBusMessenger.Current.AddSqlFilterSubscription(subscriptionName, $"sys.CorrelationId = '{Config.Current.UserID?.ToString().Replace("'", "''")}' AND statussource != '{StatusTargets.Core}'").ConfigureAwait(false);
            Logger.LogDebug("Azure Service Bus Listen: Start Listening");
            await ServiceBusMessenger.Current.StartListening();
            Logger.LogDebug("Azure Service Bus Listen: Start Listening - Complete");
            Logger.LogInformation("Listening for status messages");
        }

        /// <summary>
        /// Ensures the user is setup and licensed, returns true if those are both true in the cloud.
        /// </summary>
        /// <returns>True if user is setup and licensed. False if not.</returns>
        public async Task<bool> InitializeUser()
        {
            // User settings must load before the licence check, because they set LicenseValid.
            await ViewModelLocator.SettingsViewModel.LoadUserCloudSettings();
            // On an invalid licence the application settings are never loaded; the busy overlay is
            // cleared and false is returned.
            if (ViewModelLocator.SettingsViewModel.LicenseValid == false)
            {
                MessageBox.Show(Application.Current.MainWindow, "Your user ID " + ViewModelLocator.SettingsViewModel.UserID + " does not appear to have a valid license assigned.  Please contact Contoso Planning ");
                IsBusy = false;
                StatusBarManager.Current.StatusMessage = "Valid License not found. Please contact Contoso Planning.";
                return ViewModelLocator.SettingsViewModel.LicenseValid;
            }

            await ViewModelLocator.SettingsViewModel.LoadApplicationCloudSettings();

            // Re-reads LicenseValid after application settings have loaded, rather than returning
            // a fixed true.
            return ViewModelLocator.SettingsViewModel.LicenseValid;
        }

        public void InitializeUpdateService() => _updtsvc.Initialize();

        /// <summary>
        /// Expects Authenticate and InitializeUser to have run, since it reads the stored
        /// credential and the user settings. It wires the status, performance and alert services,
        /// builds the menu, loads cloud data and finally starts listening.
        /// </summary>
        public async Task InitializeNavigation()
        {
            // Distribution Prep is available only when the user settings name a worker version; an
            // empty or null value hides its menu entry and skips its manager.
            bool CanUseDistributionPrep = !string.IsNullOrEmpty(ViewModelLocator.SettingsViewModel.UserSettings.WorkerDistributionPrepVersion);

            StatusManager.Current.ProcessName = "RalraTia.Client.WPF";
            StatusManager.Current.UserID = ViewModelLocator.SettingsViewModel.UserID;
            StatusManager.Current.TokenCredential = Config.Current.TokenCredential as TokenCredential;
            // Status and performance data go to the admin table endpoint, while alerts below use
            // the user table endpoint.
            StatusManager.Current.URIEndPoint = Config.Current.AdminTableEndPoint;
            StatusManager.Current.UpdateStatus("Open");

            PerformanceTracker.TokenCredential = Config.Current.TokenCredential as TokenCredential;
            PerformanceTracker.URIEndPoint = Config.Current.AdminTableEndPoint;

            AlertManager.Current.TokenCredential = Config.Current.TokenCredential as TokenCredential;
            AlertManager.Current.URIEndPoint = Config.Current.UserTableEndpoint;


            _projectManager = new ProjectManager();
            // Takes over the manager's collection directly through the field, so the handler
            // subscribed next sees every project that LoadFromCloud adds.
            _Projects = _projectManager.Projects;
            _Projects.CollectionChanged += Projects_CollectionChanged;

            if (CanUseDistributionPrep)
                _distributionPrepManager = new DistributionPrepManager();

            StatusBarManager.Current.StatusMessage = "Fetching Projects from cloud.";
            // ProjectRoot must exist before LoadFromCloud runs, because Projects_CollectionChanged
            // adds each loaded project to ProjectRoot.SubItems.
            ProjectRoot = new NavigationViewItemModel()
            {
                Icon = FontAwesomeRegularIcon.Inbox,
                Title = "Projects",
                Content = new ProjectView()
            };

            NavigationViewItemModel reportRoot = new NavigationViewItemModel()
            {
                Icon = FontAwesomeRegularIcon.Check,
                Title = "Reports",
                Content = new ReportView()
            };

            // Built every time, but added to the menu only when CanUseDistributionPrep is true.
            NavigationViewItemModel distributionPrepRoot = new NavigationViewItemModel()
            {
                Icon = FontAwesomeRegularIcon.Route,
                Title = "Distribution Prep",
                Content = new DistributionPrepView()
            };

            NavigationViewItemModel usrGuide = new NavigationViewItemModel()
            {
                Icon = FontAwesomeRegularIcon.Book,
                Title = "User Guide",
                HyperlinkUrl = ViewModelLocator.SettingsViewModel.UserGuideUrl
            };

            NavigationViewItemModel option = new NavigationViewItemModel()
            {
                Icon = FontAwesomeRegularIcon.Gear,
                Title = "Options",
                Content = new OptionsView()
            };

            NavigationItems.Add(ProjectRoot);
            NavigationItems.Add(reportRoot);
            if (CanUseDistributionPrep)
                NavigationItems.Add(distributionPrepRoot);

            NavigationFooterItems.Add(option);
            NavigationFooterItems.Add(usrGuide);

            // Selects Projects, the first item, before data loads, so its page is shown while
            // projects arrive.
            SelectedNavItem = NavigationItems.FirstOrDefault();

            await _projectManager.LoadFromCloud();
            if (CanUseDistributionPrep)
                await _distributionPrepManager.LoadFromCloud();

            StatusBarManager.Current.StatusMessage = "Cloud Data loaded";

            // Listening starts only after cloud data has loaded, and the busy overlay clears only
            // if every step above completed.
            await StartListening();


            IsBusy = false;
        }

        #endregion

        #region Public Properties

        public Color BorderColor
        {
            get { return _BorderColor; }
            set
            {
                if (value != _BorderColor)
                {
                    _BorderColor = value;
                    this.OnPropertyChanged(b => b.BorderColor);
                }
            }
        }

        private int _BorderWidth;
        public int BorderWidth
        {
            get { return _BorderWidth; }
            set
            {
                if (value != _BorderWidth)
                {
                    _BorderWidth = value;
                    this.OnPropertyChanged(b => b.BorderWidth);
                }
            }
        }

        private bool _DebugMode;
        public bool DebugMode
        {
            get { return _DebugMode; }
            set
            {
                if (value != _DebugMode)
                {
                    _DebugMode = value;
                    this.OnPropertyChanged(b => b.DebugMode);
                }
            }
        }

        private SmartCollection<NavigationViewItemModel>
           _navigationItems = new SmartCollection<NavigationViewItemModel>();
        public SmartCollection<NavigationViewItemModel> NavigationItems
        {
            get { return _navigationItems; }
            set
            {
                if (_navigationItems != value)
                {
                    _navigationItems = value;
                }
            }
        }
        private SmartCollection<NavigationViewItemModel>
          _navigationFooterItems = new SmartCollection<NavigationViewItemModel>();
        public SmartCollection<NavigationViewItemModel> NavigationFooterItems
        {
            get { return _navigationFooterItems; }
            set
            {
                if (_navigationFooterItems != value)
                {
                    _navigationFooterItems = value;
                }
            }
        }



        private NavigationViewItemModel
            _SelectedNavItem;
        /// <summary>
        /// Changing the item also swaps SelectedContent to that item's page. Setting null keeps the
        /// page that was last shown.
        /// </summary>
        public NavigationViewItemModel SelectedNavItem
        {
            get => _SelectedNavItem;
            set
            {
                if (value != _SelectedNavItem)
                {
                    _SelectedNavItem = value;
                    this.OnPropertyChanged(b => b.SelectedNavItem);
                    if (_SelectedNavItem is not null) SelectedContent = _SelectedNavItem.Content;
                }
            }
        }

        private Page _SelectedContent;
        public Page SelectedContent
        {
            get => _SelectedContent;
            set
            {
                if (value != _SelectedContent)
                {
                    _SelectedContent = value;
                    this.OnPropertyChanged(b => b.SelectedContent);
                }
            }
        }

        public StatusBarManager StatusBarMessage
        {
            get { return StatusBarManager.Current; }
        }

        /// <summary>
        /// Computed from UpdateVersion; once an update is known, the base title gets a restart
        /// notice appended.
        /// </summary>
        public string TitleBar
        {
            get
            {
                if (UpdateVersion is not null) return $"{_TitleBar} [version {UpdateVersion} has been installed, restart to apply.]";
                return _TitleBar;
            }
        }

        private Version
            _UpdateVersion;
        public Version UpdateVersion
        {
            get => _UpdateVersion;
            set
            {
                if (value != _UpdateVersion)
                {
                    _UpdateVersion = value;
                    this.OnPropertyChanged(b => b.UpdateVersion);
                    this.OnPropertyChanged(b => b.TitleBar);
                }
            }
        }

        private bool
            _IsBusy;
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

        private string
            _BusyMessage = "Loading...";
        public string BusyMessage
        {
            get { return _BusyMessage; }
            set
            {
                if (value != _BusyMessage)
                {
                    _BusyMessage = value;
                    this.OnPropertyChanged(b => b.BusyMessage);
                }
            }
        }

        private SmartCollection<Project>
              _Projects = new SmartCollection<Project>();
        /// <summary>
        /// InitializeNavigation replaces the backing field directly, without raising a change, so
        /// bindings read whichever collection is current when they evaluate.
        /// </summary>
        public SmartCollection<Project> Projects
        {
            get { return _Projects; }
            set
            {
                if (value != _Projects)
                {
                    _Projects = value;
                    this.OnPropertyChanged(b => b.Projects);
                }
            }
        }

        /// <summary>
        /// Scans every project's scenarios, comparing ScenarioID as a string, and returns the first
        /// name found, or an empty string when no scenario matches.
        /// </summary>
        public string GetScenarioName(string scenarioID)
        {
            string scenarioName = string.Empty;
            foreach (var p in Projects)
            {
                if (p.Scenarios.Where(t => t.ScenarioID.ToString() == scenarioID).FirstOrDefault() is Scenario item)
                {
                    scenarioName = item.Name;
                    break;
                }
            }

            return scenarioName;
        }

        /// <summary>
        /// Returns the name of the first project whose ProjectID string matches, or null when none
        /// does.
        /// </summary>
        public string GetProjectName(string projectId)
        {
            return Projects.Where(t => t.ProjectID.ToString() == projectId).Select(t => t.Name).FirstOrDefault();
        }
        private string _ApplicationVersion = string.Empty;
        public string ApplicationVersion
        {
            get => _ApplicationVersion;
            set
            {
                if (value != _ApplicationVersion)
                {
                    _ApplicationVersion = value;
                    this.OnPropertyChanged(b => b.ApplicationVersion);
                }
            }
        }

        private Project _SelectedProject;
        /// <summary>
        /// A change refreshes the delete command's CanExecute when that command has been created,
        /// then raises ScrollTo for the sub-item whose Title equals the project's Name.
        /// </summary>
        public Project SelectedProject
        {
            get => _SelectedProject;
            set
            {
                if (value != _SelectedProject)
                {
                    _SelectedProject = value;
                    this.OnPropertyChanged(b => b.SelectedProject);
                    _CMDDeleteProject?.NotifyCanExecuteChanged();
                    if (_SelectedProject is not null)
                        if (ProjectRoot.SubItems.Where(t => t.Title == _SelectedProject.Name).FirstOrDefault() is NavigationViewItemModel item)
                            OnScrollTo(item);
                }
            }
        }


        #endregion

        #region RelayCommand's

        /// <summary>
        /// Hyperlink items open through the shell, in the system's default handler. Items with
        /// content and no sub-items become the selection. Every other item, including a root that
        /// has sub-items, is logged as an error and reported in a message box.
        /// </summary>
        private void OnSelectNavItemCommand(NavigationViewItemModel item)
        {
            if (item == null) return;

            if (item.IsHyperlink)
            {
                var displayUrl = new ProcessStartInfo(item.HyperlinkUrl)
                {
                    UseShellExecute = true,
                };
                Process.Start(displayUrl);
            }
            else if (item.Content is not null && item.SubItems.Count == 0)
            {
                SelectedNavItem = item;
            }
            else
            {
                _logger.LogError($"The provided menu item \"{item.Title}\" had no data render.");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow,
                    "Invalid link or content provided for menu item \"" + item.Title + "\"", "Menu Error",
                    MessageBoxButton.OK);
                });
            }
            return;
        }


        private RelayCommand
            _CMDAddProject;
        public RelayCommand CMDAddProject
        {
            get { return _CMDAddProject ?? (_CMDAddProject = new RelayCommand(OnCMDAddProject)); }
        }
        /// <summary>
        /// Opens the edit dialog on a new project pre-filled with the user name. Only an OK result
        /// stamps CreatedOn and adds the project, and Projects_CollectionChanged then creates its
        /// navigation item.
        /// </summary>
        private void OnCMDAddProject()
        {
            Logger.LogDebug("Adding Project");
            Project proj = new() { Author = ViewModelLocator.SettingsViewModel.UserName };
            var view = new EditProjectView(ref proj, true)
            { Owner = Application.Current.MainWindow };
            if (view.ShowDialog() is true)
            {
                proj.CreatedOn = DateTime.Now;
                Projects.Add(proj);
            }
            Logger.LogDebug("Adding Project - Complete");
        }



        private AsyncRelayCommand
            _CMDDeleteProject;
        /// <summary>
        /// Created on first read with AllowCMDDeleteProject as its CanExecute, which the
        /// SelectedProject setter refreshes.
        /// </summary>
        public AsyncRelayCommand CMDDeleteProject
        {
            get
            {
                return _CMDDeleteProject ?? (_CMDDeleteProject = new AsyncRelayCommand(OnCMDDeleteProject, AllowCMDDeleteProject));
            }
        }

        public bool AllowCMDDeleteProject() => SelectedProject is not null;
        /// <summary>
        /// After confirmation the actual deletion runs as a detached background task, so the
        /// command's own task ends before resources, reports and the table row are removed.
        /// </summary>
        public async Task OnCMDDeleteProject()
        {
            if (SelectedProject is null) return;

            if (ShowConfirmation(
                $"Are you sure you want to delete the project \"{SelectedProject.Name}\"?\r\nDoing so will delete the project and any associated reports."))
            {
                Project projectToDelete = SelectedProject;

                // Clearing the selection first disables the delete command, so the same project
                // cannot be deleted again through it while its deletion runs.
                SelectedProject = null;

                // Updated so we can see in the UI the project has an "IsDeleting" state.
                Application.Current.Dispatcher.Invoke(() => { projectToDelete.IsDeleting = true; });

                _ = Task.Run(async () =>
                {
                    try
                    {
                        Logger.LogDebug($"Deleting Project \"{projectToDelete.ProjectID}\" - Starting async deletion.");

                        // Order of removal: cloud resources first, then its reports, then the
                        // project table row. A failure at any step stops the later ones and shows
                        // an error.
                        await projectToDelete.DeleteProjectResources();
                        await ViewModelLocator.ReportViewModel.DeleteProjectFromReports(projectToDelete);
                        _projectManager.ProjTable.Delete(projectToDelete.ProjectID.ToString());

                        // Removing from Projects must happen on the UI thread, because the
                        // collection handler updates bound navigation items.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Projects.Remove(projectToDelete);
                            StatusBarManager.Current.StatusMessage = "Project " + projectToDelete.Name + " Deletion Complete";
                        });

                        Logger.LogDebug("Delete Project - Complete");
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, $"Failed to delete project {projectToDelete.ProjectID}");
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageBox.Show(Application.Current.MainWindow,
                        "Failed to delete project:\r\n" + ex.Message, "Deletion Error",
                    MessageBoxButton.OK);
                        });
                    }
                    finally // Updated so we can see in the UI the project no longer has a "IsDeleting" state.
                    {
                        Application.Current.Dispatcher.Invoke(() => { projectToDelete.IsDeleting = false; });
                    }
                });
            }

        }

        /// <summary>
        /// Shows a Telerik confirm dialog. The Closed handler sets the captured flag only when the
        /// dialog closes with a true result, and the method returns whatever the flag holds when
        /// Confirm returns, which is false unless that close has already happened.
        /// </summary>
        public bool ShowConfirmation(string message)
        {
            var DialogResult = false;
            var param = new DialogParameters()
            {
                Content = message,
                Owner = Application.Current.MainWindow
            };
            param.Closed += (sender, e) => { DialogResult = e.DialogResult == true; };

            RadWindow.Confirm(param
            );
            return DialogResult;
        }

        /// <summary>
        /// Object being renamed and the edited name; Rename sets both and CMDConfirmRename applies
        /// them.
        /// </summary>
        public object RenameObject { get; set; }
        public string NewName { get; set; }

        /// <summary>
        /// Supports only Project, Report and Scenario; any other object is ignored and no dialog
        /// opens.
        /// </summary>
        public void Rename(object obj)
        {
            switch (obj)
            {
                case Project proj:
                    RenameObject = proj;
                    NewName = proj.Name;
                    ShowRename();
                    break;
                case Report report:
                    RenameObject = report;
                    NewName = report.Name;
                    ShowRename();
                    break;

                case Scenario scenario:
                    RenameObject = scenario;
                    NewName = scenario.Name;
                    ShowRename();
                    break;
                default: break;
            }
        }


        /// <summary>
        /// Finds the first item with the old title, checking top-level items first and then one
        /// level of sub-items. A matched sub-item also renames its Project, and items deeper than
        /// one level are never searched.
        /// </summary>
        private void RenameNavigationItem(string oldTitle, string newTitle)
        {
            foreach (var projViewer in NavigationItems)
            {
                if (projViewer.Title == oldTitle)
                {
                    projViewer.Title = newTitle;
                    return;
                }
                else if (projViewer.SubItems.Count > 0)
                {
                    foreach (var item in projViewer.SubItems)
                    {
                        if (item.Title == oldTitle)
                        {
                            if (item.Project is not null) item.Project.Name = newTitle;
                            item.Title = newTitle;
                            return;
                        }
                    }
                }
            }
        }

        public RenameView RenameDialog { get; set; }

        /// <summary>
        /// A new RenameView is created each time and kept in RenameDialog so the confirm command can close
        /// it; ShowDialog blocks until it closes.
        /// </summary>
        public void ShowRename()
        {
            RenameDialog = new();
            RenameDialog.ShowDialog();
        }

        private RelayCommand
            _CMDConfirmRename;
        public RelayCommand CMDConfirmRename
        {
            get { return _CMDConfirmRename ?? (_CMDConfirmRename = new RelayCommand(OnCMDConfirmRename)); }
        }

        /// <summary>
        /// Applies NewName to RenameObject according to its type and closes the dialog. For any
        /// other type the dialog stays open.
        /// </summary>
        private void OnCMDConfirmRename()
        {
            switch (RenameObject)
            {
                case Scenario sc:
                    sc.Name = NewName;
                    // A scenario is saved through its parent project, since the project's update
                    // is what stores it.
                    sc.ParentProject.UpdateProject();
                    RenameDialog.Close();
                    break;

                case Project proj:
                    // Reports and the navigation item are looked up by the old project name and
                    // take the name that the project holds once renamed; its folder is made.
                    string oldName = proj.Name;
                    proj.Name = NewName;
                    ViewModelLocator.ReportViewModel.RenameReports(oldName, proj.Name);
                    RenameNavigationItem(oldName, proj.Name);
                    proj.UpdateProject();
                    _projectManager.VerifyDirectory(proj.Name);
                    RenameDialog.Close();
                    break;

                case Report rpt:
                    rpt.Renamer(NewName);
                    ViewModelLocator.ReportViewModel.SaveToCloud(rpt).ConfigureAwait(false);
                    RenameDialog.Close();
                    break;

                default: break;
            }
        }
        #endregion

        #region Events

        public event EventHandler<bool> Authenticated;
        /// <summary>
        /// Raised from Authenticate's finally block with the final IsAuthenticated value, so it
        /// fires once per attempt whatever the outcome.
        /// </summary>
        private void OnAuthenticated(bool authenticated)
        {
            Authenticated?.Invoke(this, authenticated);

        }

        public event EventHandler<NavigationViewItemModel> ScrollTo;
        /// <summary>
        /// Raised when a project is selected, so the view can bring the matching navigation item
        /// into view.
        /// </summary>
        private void OnScrollTo(NavigationViewItemModel item)
        {
            ScrollTo?.Invoke(this, item);
        }

        #endregion
    }
}
