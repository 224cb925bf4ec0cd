/*
 * Keeps the list of user-defined reports in sync with a cloud table and runs them through
 * pluggable report implementations. The constructor uses MEF to discover IReportImplementation
 * parts, starts loading every stored report, and subscribes to moderator status messages. When a
 * scenario's report stage completes, its ID is queued and a BackgroundWorker drains the queue one
 * scenario at a time. For each scenario, every report is handed to the implementation whose Name
 * equals the report's Type. Add and delete commands, plus the cascade deletes for removed projects
 * and scenarios, write changes to the table and change the bound collection on the UI dispatcher.
 */
using Azure;
using CommunityToolkit.Mvvm.Input;
using Meziantou.WpfFontAwesome;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.Reports;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace RalraTia.Client.WPF.ViewModels
{
    public class ReportViewModel : ViewModelBase
    {
        /// <summary>
        /// Static cache of the moderator, shared by all instances; see MyModerator.
        /// </summary>
        private static IModerator? _myModerator;

        private ILogger? _logger;

        private bool _IsBusy;

        private Report? _SelectedReport;

        private Model.Entities.Account.ReportTable? _rptTable;

        private AsyncRelayCommand? _CMDAddReport;

        private AsyncRelayCommand? _CMDDeleteReport;

        /// <summary>
        /// Scenario IDs waiting for report processing; the worker dequeues one per run.
        /// </summary>
        private Queue<string> scenarioIdsToProcess = new Queue<string>();

        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Scenario handled by the worker's most recent run.
        /// </summary>
        private string currentScenario = string.Empty;

        private string _Title = string.Empty;

        private SmartCollection<Report> _Reports = new SmartCollection<Report>();

        public ReportViewModel()
        {
            // Fills ReportImplementations from the assembly that defines IReportImplementation,
            // before any report is processed.
            AttributedModelServices.SatisfyImportsOnce(new CompositionContainer(new AggregateCatalog()
            {
                Catalogs =
                {
                    new AssemblyCatalog(typeof(IReportImplementation).Assembly)
                }
            }), this);
            // At design time nothing is loaded from the cloud; a single placeholder report gives
            // the designer something to render.
            if (!IsInDesignMode)
            {
                LoadFromCloud();
            }
            else
            {
                Reports.Add(new Report()
                {
                    IsBusy = true,
                    Name = "Design Mode",
                    Description = "For Design time"
                });
            }
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // Subscribes after the worker is wired, so a queued scenario always finds its handlers
            // attached.
            MyModerator.StatusUpdateMessage += Current_StatusUpdateMessage;
        }

        /// <summary>
        /// Starts the worker only when it is idle and work is waiting. Together with the completion
        /// handler, this runs queued scenarios one after another and never in parallel.
        /// </summary>
        private void ProcessQueue()
        {
            if (!worker.IsBusy && scenarioIdsToProcess.Count > 0)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Re-checks the queue after each run, so IDs enqueued during processing are picked up
        /// next.
        /// </summary>
        private void Worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            ProcessQueue();
        }

        private void Worker_DoWork(object? sender, DoWorkEventArgs e)
        {
            if (scenarioIdsToProcess.Count > 0)
            {
                currentScenario = scenarioIdsToProcess.Dequeue();
                if (!string.IsNullOrEmpty(currentScenario))
                {
                    // Blocks the worker thread until every report for this scenario has been
                    // processed, which keeps the worker busy and stops ProcessQueue from starting
                    // an overlapping run.
                    ProcessReports(currentScenario).Wait();
                }
            }
        }

        private void Current_StatusUpdateMessage(object? sender, Model.StatusUpdateMessage e)
        {
            // Reacts only to a completed report stage carrying this exact message text. IDs
            // already waiting are skipped. A scenario that is being processed has already been
            // dequeued, so a repeated message for it queues it again.
            if (e.Stage == StatusStage.Report && e.Status == StatusType.Completed && e.Message == "Reports are ready for download" && !scenarioIdsToProcess.Contains(e.ScenarioID))
            {
                scenarioIdsToProcess.Enqueue(e.ScenarioID);
                ProcessQueue();
            }
        }

        public static IModerator MyModerator
        {
            get
            {
                // Resolves Moderator.Current on first access and reuses it afterwards.
                if (_myModerator is null)
                {
                    _myModerator = Moderator.Current;
                }
                return _myModerator;
            }
        }

        private ILogger Logger
        {
            get
            {
                if (_logger is null)
                {
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString());
                }
                return _logger;
            }
        }

        /// <summary>
        /// Renames only reports whose name has the exact generated form. Example: Type "Excel" and
        /// oldName "Alpha" match "Excel Export of Project Alpha", which becomes "Excel Export of
        /// Project Beta". All reports are then upserted.
        /// </summary>
        public void RenameReports(string oldName, string newName)
        {
            foreach (Report Report in Reports)
            {
                if (Report.Name == (Report.Type + " Export of Project " + oldName))
                {
                    Report.Renamer(Report.Type + " Export of Project " + newName);
                }
            }
            SaveToCloud();
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    this.OnPropertyChanged((ReportViewModel b) => b.Title);
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if (value == _IsBusy)
                {
                    return;
                }
                _IsBusy = value;
                this.OnPropertyChanged((ReportViewModel b) => b.IsBusy);
            }
        }

        public SmartCollection<Report> Reports
        {
            get
            {
                return _Reports;
            }
            set
            {
                if (value != _Reports)
                {
                    _Reports = value;
                    this.OnPropertyChanged((ReportViewModel b) => b.Reports);
                }
            }
        }

        public Report? SelectedReport
        {
            get
            {
                return _SelectedReport;
            }
            set
            {
                if (value != _SelectedReport)
                {
                    _SelectedReport = value;
                    this.OnPropertyChanged((ReportViewModel b) => b.SelectedReport);
                    // The delete command is enabled only while a report is selected, so it must
                    // re-query after each selection change; if the command has not been created
                    // yet, nothing needs notifying.
                    _CMDDeleteReport?.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Populated by the MEF composition in the constructor; matched to reports by Name against
        /// Report.Type.
        /// </summary>
        [ImportMany]
        public IEnumerable<IReportImplementation>? ReportImplementations { get; set; }

        private ReportTable rptTable
        {
            get
            {
                if (_rptTable is null)
                {
                    // Table client created lazily from the config's user-table endpoint and
                    // credential.
                    _rptTable = new ReportTable(Config.Current.UserTableEndpoint, Config.Current.TokenCredential as Azure.Core.TokenCredential);
                }
                return _rptTable;
            }
        }

        public AsyncRelayCommand CMDAddReport => _CMDAddReport ?? (_CMDAddReport = new AsyncRelayCommand(OnCMDAddReport));

        private async Task OnCMDAddReport()
        {
            try
            {
                Logger.LogDebug("Adding Report");
                var AddReportWindow = new EditReportView()
                {
                    Owner = Application.Current.MainWindow
                };
                Logger.LogDebug("Adding Report: Dialog Wizard");
                AddReportWindow.ShowDialog();
                Report? NewReport = null;
                // A closed or cancelled dialog leaves DialogResult false or null, and both skip
                // all saving.
                if (AddReportWindow.DialogResult??false)
                {
                    if (AddReportWindow.ViewModel.AddingRecord == true)
                    {
                        NewReport = AddReportWindow.ViewModel.Report;
                        // A new ID and creation time are assigned here, not by the dialog.
                        NewReport.ReportID = Guid.NewGuid();
                        NewReport.CreatedOn = DateTime.Now;
                        Logger.LogDebug("Adding Report: Creating Database Entry");
                        Reports.Add(NewReport);
                        Logger.LogDebug("Adding Report: Database Entry Complete for Report \"" + NewReport.ReportID.ToString() + "\"");
                        NewReport.GetReportIcon(NewReport.ReportViewPath);
                    }
                    Logger.LogDebug("Adding Report: Cache Reports - Awaiting Execution");
                    await FileCacheManager.Current.CacheReports();
                    Logger.LogDebug("Adding Report: Cache Reports - Complete");
                    Logger.LogDebug("Adding Report: Save To Cloud - Awaiting Execution");
                    await SaveToCloud();
                    Logger.LogDebug("Adding Report: Save To Cloud - Complete");
                    Logger.LogDebug("Adding Report: Process Report - Awaiting Execution");
                    // An empty scenario ID makes ProcessReport cache reports for all scenarios. If
                    // the dialog was not adding a record, NewReport is still null, and
                    // ProcessReport logs the ArgumentNullException it raises for it.
                    await ProcessReport(NewReport, string.Empty);
                    Logger.LogDebug("Adding Report: Process Report - Complete");
                }
                else
                {
                    Logger.LogDebug("Adding Report: Dialog Wizard - User Canceled.");
                }
                Logger.LogDebug("Adding Report - Complete");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Report: Refresh Report Error");
            }
        }

        public AsyncRelayCommand CMDDeleteReport => _CMDDeleteReport ?? (_CMDDeleteReport = new AsyncRelayCommand(OnCMDDeleteReport, AllowCMDDeleteReport));

        private async Task OnCMDDeleteReport()
        {
            try
            {
                if (SelectedReport != null)
                {
                    // Captured before the delete so it can still be logged.
                    string? reportID = SelectedReport.ReportID.ToString();

                    Logger.LogDebug("Delete Report \"" + reportID + "\" - Awaiting Execution");
                    await DeleteReport(SelectedReport);
                    Logger.LogDebug("Delete Report - Complete");
                    // Clearing the selection also disables the delete command through the setter.
                    SelectedReport = null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Report: Delete Report Error");
            }
        }

        public bool AllowCMDDeleteReport()
        {
            return SelectedReport != null;
        }

        /// <summary>
        /// Removes the table row off the UI thread, then removes the item on the dispatcher. The
        /// bound collection must be changed on the UI thread, and callers such as the cascade
        /// deletes run inside Task.Run.
        /// </summary>
        public async Task DeleteReport(Report report)
        {
            await Task.Run(delegate
            {
                rptTable?.Delete(report.ReportID.ToString());
            });
            Application.Current.Dispatcher.Invoke(delegate
            {
                Reports.Remove(report);
            });
        }

        public async Task DeleteProjectFromReports(Project project)
        {
            await Task.Run(async delegate
            {
                // Iterates a snapshot because DeleteReport removes items from Reports.
                foreach (Report rpt in Reports.ToList())
                {
                    // The dictionary values say whether a report's keys are project IDs or
                    // scenario IDs. A project-keyed report is deleted when it names this project.
                    // A scenario-keyed report is deleted when it names any of the project's
                    // scenarios. A dictionary containing both values takes the project branch.
                    if (rpt.ProjectsOrScenariosToInclude.ContainsValue("Project"))
                    {
                        if (rpt.ProjectsOrScenariosToInclude.ContainsKey(project.ProjectID))
                        {
                            await DeleteReport(rpt);
                        }
                    }
                    else if (rpt.ProjectsOrScenariosToInclude.ContainsValue("Scenario"))
                    {
                        foreach(Scenario scen in project.Scenarios)
                        {
                            if (rpt.ProjectsOrScenariosToInclude.ContainsKey(scen.ScenarioID))
                            {
                            await DeleteReport(rpt);
                            // Stops after the first match so the same report is not deleted twice.
                            break;
                            }
                        }
                    }
                }
            });
        }

        public async Task DeleteScenarioFromReport(Guid scenarioID)
        {
            await Task.Run(async delegate
            {
                try
                {
                    bool foundOne = false;
                    foreach (Report rpt in Reports.ToList())
                    {
                        if (rpt.ProjectsOrScenariosToInclude.ContainsKey(scenarioID))
                        {
                            // Writes the header line once, and only if at least one report is
                            // affected.
                            if (!foundOne)
                            {
                                Logger.LogDebug("Deleting Scenario \"" + scenarioID.ToString() + "\" from associated reports.");
                                foundOne = true;
                            }
                            // A report that covers only this scenario would be left with nothing,
                            // so the whole report is deleted. Otherwise only the entry is removed
                            // and that one report is upserted.
                            if (rpt.ProjectsOrScenariosToInclude.Count == 1)
                            {
                                await DeleteReport(rpt);
                            }
                            else
                            {
                                rpt.ProjectsOrScenariosToInclude.Remove(scenarioID);
                                await SaveToCloud(rpt);
                            }
                            Logger.LogDebug("  Deleted from \"" + rpt.Name + "\" report.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to delete Scenario \"" + scenarioID.ToString() + "\" from reports.");
                }
            });
        }

        private void GetTitle(string scenarioID)
        {
            // The title names the scenario being processed.
            Title = "Report Summary - " + ViewModelLocator.MainViewModel.GetScenarioName(scenarioID);
        }

        private async Task SaveToCloud()
        {
            await Task.Run(delegate
            {
                // Upserts every report, one call per report.
                foreach (Report Report in Reports)
                {
                    rptTable?.Upsert(Report.ToReportItem());
                }
            });
        }

        public async Task SaveToCloud(Report report)
        {
            await Task.Run(delegate
            {
                rptTable?.Upsert(report.ToReportItem());
            });
        }

        private async Task LoadFromCloud()
        {
            // Notifications are held while the collection is rebuilt, so bound views refresh once
            // at the end instead of on each add.
            Reports.SuspendCollectionChangeNotification();
            Reports.Clear();
            await Task.Run(delegate
            {
                try
                {
                    // The predicate accepts every record, so all stored reports are read page by
                    // page.
                    foreach (Page<ReportRecord> page in rptTable.Query((ReportRecord t) => true).AsPages())
                    {
                        foreach (ReportRecord item in page.Values)
                        {
                            Report newItem = new Report(item);
                            // Each item is added on the dispatcher because this loop runs on a
                            // pool thread.
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                Reports.Add(newItem);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed load is logged inside the task, so notifications below are still
                    // resumed.
                    Logger.LogError(ex, "Error loading report data from cloud.");
                }
            });
            Reports.ResumeCollectionChangeNotification(true);
        }

        /// <summary>
        /// Runs on the worker thread for one scenario. Every report reloads the status records and
        /// is prepared, even when it has no implementation or does not include the scenario. Only
        /// reports that include the scenario are processed.
        /// </summary>
        internal async Task ProcessReports(string ScenarioID)
        {
            GetTitle(ScenarioID);
            await Task.Run(delegate
            {
                foreach (Report Report in Reports)
                {
                    // Blocks until the status records for this scenario's report stage are loaded,
                    // once per report.
                    FileCacheManager.Current.LoadFileStatusRecords(ScenarioID, StatusStage.Report).Wait();
                    Report.PrepareToProcessReport();
                    // Uses the first implementation whose Name equals the report's Type.
                    IReportImplementation? reportImplementation = ReportImplementations?.Where((IReportImplementation t) => t.Name == Report.Type).FirstOrDefault();
                    if (reportImplementation == null)
                    {
                        Logger.LogWarning("A ReportImplementation of type " + Report.Type + " was not found.");
                    }
                    else if (Report.IsScenarioIncluded(ScenarioID))
                    {
                        reportImplementation.ProcessReport(Report, ScenarioID);
                    }
                }
            });
        }

        internal async Task ProcessReport(Report report, string ScenarioID)
        {
            try
            {
                Logger.LogDebug("Process Report: Getting Title");
                GetTitle(ScenarioID);
                // Checked after the title is set, so a null report still changes the title before
                // the error is logged.
                if (report == null)
                {
                    throw new ArgumentNullException("report");
                }

                // Marks the report busy with a message before any caching starts.
                report.IsBusy = true;
                report.BusyMessage = "Updating report cache...";
                Logger.LogDebug("Process Report: Load File Status Records - Awaiting Execution");
                await FileCacheManager.Current.LoadFileStatusRecords(ScenarioID, StatusStage.Report);
                Logger.LogDebug("Process Report: Load File Status Records - Complete");
                Logger.LogDebug("Process Report: Loading Files and Scenarios to Process");
                report.PrepareToProcessReport();
                // An empty ScenarioID caches reports for all scenarios; otherwise only that
                // scenario is cached.
                if (string.IsNullOrEmpty(ScenarioID))
                {
                    Logger.LogDebug("Process Report: New Scenario Cache All Reports - Awaiting Execution");
                    await FileCacheManager.Current.CacheReports();
                    Logger.LogDebug("Process Report: New Scenario Cache All Reports - Complete");
                }
                else
                {
                    Logger.LogDebug("Process Report: Scenario Cache All Reports - Awaiting Execution");
                    await FileCacheManager.Current.CacheReports(ScenarioID);
                    Logger.LogDebug("Process Report: Scenario Cache All Reports - Complete");
                }

                Logger.LogDebug("Process Report - Awaiting Execution");
                // The implementation runs on a pool thread so the caller's thread is not held.
                await Task.Run(delegate
                {
                    IReportImplementation? reportImplementation = ReportImplementations?.Where((IReportImplementation t) => t.Name == report.Type).FirstOrDefault();
                    if (reportImplementation == null)
                    {
                        Logger.LogWarning("A ReportImplementation of type " + report.Type + " was not found.");
                    }
                    else
                    {
                        reportImplementation.ProcessReport(report, ScenarioID);
                    }
                });
                Logger.LogDebug("Process Report - Complete");
            }
            catch (Exception ex)
            {
                // Every failure in the steps above ends here and is logged, not rethrown.
                Logger.LogError(ex, "Process Report Unexpected Error");
            }
        }
    }
}
