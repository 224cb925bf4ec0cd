/*
 * Keeps the client's list of projects and their scenarios in step with two cloud tables and with
 * local folders. LoadFromCloud fills Projects from the project table, then attaches each scenario
 * row to its project by ProjectID, marshalling every add onto the UI dispatcher. Saving is
 * suppressed while it runs, and only at its end are the collection-change handler and the
 * moderator's status events hooked. From then on, adding a project starts a background SaveToCloud
 * that upserts every project and scenario, and removing one deletes its scenario rows and then its
 * project row. Moderator status messages update the matching scenario's stage statuses and alerts
 * on the UI thread.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.Models
{
    public class ProjectManager
    {
        /// <summary>
        /// Backing list; replacing it through Projects moves the change handler from the old list
        /// to the new one.
        /// </summary>
        private SmartCollection<Project> _projects = new();

        public SmartCollection<Project> Projects
        {
            get { return _projects; }
            set
            {
                if (_projects != value)
                {
                    // Unhook the old list before swapping, then clear the flag so WatchForChanges
                    // will attach to the new list; if the flag stayed true, the new list would get
                    // no handler.
                    _projects.CollectionChanged -= Projects_CollectionChanged;
                    _projects = value;
                    watchingChanges = false;
                    WatchForChanges();
                }
            }
        }

        /// <summary>
        /// Guard so ListenToModerator attaches its handler at most once; watchingChanges does the
        /// same for WatchForChanges.
        /// </summary>
        private bool listeningToModerator = false;
        private bool watchingChanges = false;
        private IModerator? myModerator = null;
        /// <summary>
        /// True while LoadFromCloud runs; SaveToCloud returns without writing while it is set, so
        /// projects just read from the tables are not written straight back.
        /// </summary>
        private bool disableSave = false;

        private ILogger? _logger = null;
        public ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // Created on first use and named after the runtime type.
                    _logger = MyLoggerFactory.CreateLogger(this.GetType().ToString());
                }
                return _logger;
            }
            set { _logger = value; }
        }

        private string? _tableConnString = null;
        public IModerator MyModerator
        {
            get
            {
                if (myModerator == null)
                {
                    // Falls back to Moderator.Current on first read; a moderator assigned through
                    // the setter beforehand takes precedence.
                    myModerator = Moderator.Current;
                }
                return myModerator;
            }
            set
            {
                if (myModerator != value)
                {
                    myModerator = value;
                }
            }
        }

        public string? TableConnString
        {
            get
            {
                // A null or empty cached value is looked up in config again on every read until a
                // non-empty one is found.
                if (string.IsNullOrEmpty(_tableConnString))
                {
                    _tableConnString = RalraTia.Core.Config.Current.UserConnectionString;
                }
                return _tableConnString;
            }
            set
            {
                if (_tableConnString != value)
                {
                    _tableConnString = value;
                }
            }
        }

        private ProjectTable? _projTable;
        internal ProjectTable ProjTable
        {
            get
            {
                if (_projTable == null)
                {
                    // When config holds a TokenCredential, the table is reached through the
                    // endpoint with that credential; otherwise the connection string is used. The
                    // choice is made on first access and the instance is cached.
                    if (RalraTia.Core.Config.Current.TokenCredential is Azure.Core.TokenCredential token)
                    {
                        _projTable = new ProjectTable(RalraTia.Core.Config.Current.UserTableEndpoint, token);
                    }
                    else
                    {
                        _projTable = new ProjectTable(TableConnString);
                    }
                }
                return _projTable;
            }
        }

        private ScenarioTable? _scenarioTable;
        internal ScenarioTable ScenarioTable
        {
            get
            {
                if (_scenarioTable == null)
                {
                    // Same credential choice as ProjTable, cached separately.
                    if (RalraTia.Core.Config.Current.TokenCredential is Azure.Core.TokenCredential token)
                    {
                        _scenarioTable = new ScenarioTable(RalraTia.Core.Config.Current.UserTableEndpoint, token);
                    }
                    else
                    {
                        _scenarioTable = new ScenarioTable(TableConnString);
                    }
                }
                return _scenarioTable;
            }
        }

        /// <summary>
        /// Attaches the handler only if it is not attached yet and the list exists; if _projects is
        /// null the flag stays false, so a later call can try again.
        /// </summary>
        internal void WatchForChanges()
        {
            if (!watchingChanges)
            {
                if (_projects != null)
                {
                    _projects.CollectionChanged += Projects_CollectionChanged;
                    watchingChanges = true;
                }
            }
        }

        private void Save()
        {
            // SaveToCloud runs on a BackgroundWorker thread and Wait blocks only that thread, so
            // the collection-change event returns without waiting for the cloud writes.
            BackgroundWorker bgw = new();
            bgw.DoWork += (s, e) =>
            {
                Logger.LogDebug("Project Collection Changed Event - Saving To Cloud - Awaiting Execution");
                SaveToCloud().Wait();
            };
            bgw.RunWorkerCompleted += (s, e) =>
            {
                Logger.LogDebug("Project Collection Changed Event - Saving To Cloud - Complete");
            };
            bgw.RunWorkerAsync();
        }

        private void Projects_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Logger.LogDebug("Project Collection Changed Event Action: " + e.Action.ToString());
            // Only Add and Remove are acted on; Replace, Move and Reset change nothing in the
            // tables.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // The save is queued before the loop below sets ProjectManager and creates the
                    // folder for each new project.
                    this.Save();
                    //Make sure that all new projects are assigned to the project manager
                    if (e.NewItems != null)
                    {
                        foreach (Project item in e.NewItems)
                        {
                            item.ProjectManager = this;
                            VerifyDirectory(item.Name);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    //Remove scenarios/projects from the table
                    if (e.OldItems != null)
                    {
                        foreach (Project item in e.OldItems)
                        {
                            // Each removed project's scenario rows are deleted first, then its own
                            // row, keyed by the string form of the Guid.
                            foreach (Scenario s in item.Scenarios)
                            {
                                ScenarioTable.Delete(s.ScenarioID.ToString());
                            }
                            ProjTable.Delete(item.ProjectID.ToString());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ensures a folder per project under the working directory from settings, e.g. working
        /// directory C:\Work and project "Alpha" give C:\Work\Alpha.
        /// </summary>
        internal void VerifyDirectory(string projectName)
        {
            // Create sub-directory for loading local files.
            string localDir = Path.Combine(ViewModelLocator.SettingsViewModel.LocalWorkingDirectory, projectName);
            if (!Directory.Exists(localDir))
            {
                Directory.CreateDirectory(localDir);
            }
        }

        public void ListenToModerator()
        {
            if (!listeningToModerator)
            {
                MyModerator.StatusUpdateMessage += MyModerator_StatusUpdateMessage;
                listeningToModerator = true;
            }
        }

        private void MyModerator_StatusUpdateMessage(object? sender, StatusUpdateMessage e)
        {
            // Only Scenario and Alert messages are handled; all others return before any
            // dispatcher work.
            if (e.StatusMessageType != StatusMessageType.Scenario && e.StatusMessageType != StatusMessageType.Alert)
                return;
            // Invoke blocks the thread raising the event until this update has run on the UI
            // dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Find the appropriate scenario
                Scenario? s = Projects.SelectMany(p => p.Scenarios).Where(t => t.ScenarioID.ToString() == e.ScenarioID).FirstOrDefault();
                // The scenario is matched by comparing the Guid's string form to e.ScenarioID; if
                // nothing matches, only the status bar message below is applied.
                if (s != null)
                {
                    switch (e.Stage)
                    {
                        case StatusStage.File:
                            s.FileUploadStatus = e.Status;
                            break;
                        case StatusStage.Validation:
                            s.ValidationStatus = e.Status;
                            break;
                        case StatusStage.LaneGen:
                            s.LaneGenStatus = e.Status;
                            break;
                        case StatusStage.Opt:
                            s.OptimizerStatus = e.Status;
                            break;
                        case StatusStage.Report:
                            // A report flagged with potential issues is shown as PotentialIssue
                            // instead of the status it carries.
                            if (e.PotentialIssues)
                            {
                                s.ReportStatus = StatusType.PotentialIssue;
                            }
                            else
                            {
                                s.ReportStatus = e.Status;
                            }
                            break;
                    }
                    //Update number of alerts
                    if (e.AlertCount is not null)
                    {
                        // The alert count is replaced, not added to.
                        s.AlertCount = (int)e.AlertCount;
                    }

                    // Update alert severity
                    if (e.AlertSeverity != null)
                    {
                        // Severity only rises: an incoming level at or below the current one
                        // leaves the current level in place.
                        if (e.AlertSeverity > s.AlertSeverity)
                        {
                            s.AlertSeverity = (AlertLevel)e.AlertSeverity;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(e.Message))
                {
                    StatusBarManager.Current.StatusMessage = e.Message;
                }
            });
        }

        public async Task LoadFromCloud()
        {
            // Counters used only for the log line once loading succeeds.
            int projectCount = 0;
            int scenarioCount = 0;
            //Disable saving changes - avoid writing back what we just loaded
            disableSave = true;
            // Table reads run on a thread-pool thread; each add to a collection is marshalled to
            // the dispatcher.
            await Task.Run(() =>
            {
                try
                {
                    //Load Projects first
                    foreach (var page in ProjTable.Query(t => t.ProjectID != Guid.Empty).AsPages())
                    {
                        // Projects are all loaded before any scenario, so each scenario row can
                        // find its parent in Projects.
                        foreach (var proj in page.Values)
                        {
                            // Convert the record to a new Project
                            Project newProj = new(proj) { ProjectManager = this };

                            // Add the project to the collection, marshelling to the proper thread
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                Projects.Add(newProj);
                            });
                            projectCount++;
                        }
                    }
                    //Load Scenarios second and append to Projects
                    foreach (var page in ScenarioTable.Query(t => t.ScenarioID != Guid.Empty).AsPages())
                    {
                        // Scenario rows whose ProjectID matches no loaded project are skipped and
                        // not counted.
                        foreach (var s in page.Values)
                        {
                            // Look for the correct project and parent scenario
                            var proj = Projects.Where(t => t.ProjectID == s.ProjectID).FirstOrDefault();
                            if (proj != null)
                            {
                                // Recreate the scenario from the record
                                Scenario newScenario = new(s) { ParentProject = proj };

                                //Add the scenario to the collection, marshelling to the proper thread
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    proj.Scenarios.Add(newScenario);
                                });
                                scenarioCount++;
                            }
                        }
                    }
                    Logger.LogInformation($"Loaded {projectCount} Projects and {scenarioCount} Scenarios");
                }
                catch (Exception e)
                {
                    // Any failure stops the rest of the load; projects and scenarios already added
                    // stay in the list, and the error message is shown on the UI thread.
                    Logger.LogError(e, "ProjectManager.LoadFromCloud()");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, e.Message, "Failed to load projects from cloud.");
                    });
                }
            });
            try
            {
                // Runs after the table reads finish; each loaded project is refreshed with
                // UpdateProject(true) and gets its local folder.
                foreach (Project item in Projects)
                {
                    item.UpdateProject(true);
                    VerifyDirectory(item.Name);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ProjectManager.LoadFromCloud()");
            }
            finally
            {
                // Handlers are hooked only now, so adds made during loading do not start saves.
                // This runs even if the refresh loop throws, and saving is re-enabled last.
                WatchForChanges();
                ListenToModerator();
                disableSave = false;
            }
        }

        public async Task SaveToCloud()
        {
            // Returns a completed task without writing while a load is in progress.
            if (disableSave)
            {
                return;
            }
            Logger.LogDebug("Saving To Cloud - Awaiting Execution");
            await Task.Run(() =>
            {
                int projCount = 0;
                int scenarioCount = 0;
                try
                {
                    // ToList takes a snapshot, so projects or scenarios added elsewhere during the
                    // upload do not disturb this loop.
                    foreach (Project item in Projects.ToList())
                    {
                        Logger.LogDebug("Saving To Cloud - Updating Project \"" + item.ProjectID.ToString() + "\"");
                        // Every project and scenario is upserted, not just changed ones; e.g. 2
                        // projects with 3 scenarios each make 8 writes.
                        ProjTable.Upsert(item.ToProjectItem());
                        projCount++;

                        foreach (Scenario s in item.Scenarios.ToList())
                        {
                            Logger.LogDebug("Saving To Cloud - Updating Scenario \"" + s.ScenarioID.ToString() + "\"");
                            ScenarioTable.Upsert(s.ToScenarioItem());
                            scenarioCount++;
                        }
                    }
                    Logger.LogInformation($"Wrote {projCount} Projects and {scenarioCount} scenarios to the cloud.");
                }
                catch (Exception e)
                {
                    // Errors are only logged, so the returned task still completes normally; rows
                    // written before the error stay written.
                    Logger.LogError(e, "Error saving projects to Cloud");
                }
            });
            Logger.LogDebug("Saving To Cloud - Complete");
        }
    }
}
