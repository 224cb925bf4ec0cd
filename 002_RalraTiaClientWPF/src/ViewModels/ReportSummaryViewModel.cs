/*
 * Shows the report files recorded for one scenario, read from a status table. Each record goes
 * into one of three lists: zip archives, entries flagged as potential issues, and ordinary report
 * data. Entries that name a containing archive are then linked to it. Setting ScenarioID updates
 * the title and starts a background load. CacheReports loads the data the same way and then
 * downloads every ordinary data file. HasPotentialIssues is kept in step with the potential-issue
 * list through a collection-changed handler.
 */
namespace RalraTia.Client.WPF.ViewModels
{
    using RalraTia.Core;
    using RalraTia.Model.Entities.Account;
    using RalraTia.Client.WPF.Models;
    using System;
    using System.Linq;

    /// <summary>
    /// Defines the <see cref="ReportSummaryViewModel" />.
    /// </summary>
    public class ReportSummaryViewModel : ViewModelBase
    {
        /// <summary>
        /// Defines the _IsBusy.
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// Defines the _HasPotentialIssues.
        /// </summary>
        private bool _HasPotentialIssues;

        /// <summary>
        /// Defines the _ScenarioID.
        /// </summary>
        private string _ScenarioID = String.Empty;

        /// <summary>
        /// Defines the _PotentialIssues.
        /// </summary>
        private SmartCollection<FileStatusDisplay> _PotentialIssues = new SmartCollection<FileStatusDisplay>();

        /// <summary>
        /// Defines the _Data.
        /// </summary>
        private SmartCollection<FileStatusDisplay> _Data = new SmartCollection<FileStatusDisplay>();

        /// <summary>
        /// Defines the _ZipFiles.
        /// </summary>
        private SmartCollection<FileStatusDisplay> _ZipFiles = new SmartCollection<FileStatusDisplay>();

        /// <summary>
        /// Defines the _Title.
        /// </summary>
        private string _Title = string.Empty;

        /// <summary>
        /// Lets one load at a time fill the collections.
        /// </summary>
        private readonly object _loadLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportSummaryViewModel"/> class.
        /// </summary>
        public ReportSummaryViewModel() : base()
        {
            // Every change to this collection instance recomputes the flag from the summed
            // RecordCount; for example, entries with counts 0 and 3 give true, and an empty list
            // gives false.
            _PotentialIssues.CollectionChanged +=
            new System.Collections.Specialized.NotifyCollectionChangedEventHandler(
            (object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
            { HasPotentialIssues = _PotentialIssues.Select(t => t.RecordCount).Sum() > 0; });
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get => _IsBusy; set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    this.OnPropertyChanged(b => b.IsBusy);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ScenarioID.
        /// </summary>
        public string ScenarioID
        {
            get => _ScenarioID; set
            {
                // Assigning the same ID again does nothing, so there is no reload.
                if (value != _ScenarioID)
                {
                    _ScenarioID = value;
                    this.OnPropertyChanged(b => b.ScenarioID);
                    Title = "Reports - " + ViewModelLocator.MainViewModel.GetScenarioName(_ScenarioID);
                    // The load is not awaited; a failure is reported only on the status bar, using
                    // the inner exception's message.
                    LoadData().ContinueWith(t => StatusBarManager.Current.StatusMessage = $"Failed to load report files: {t.Exception.InnerException.Message}", System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        /// <summary>
        /// Gets or sets the PotentialIssues.
        /// </summary>
        public SmartCollection<FileStatusDisplay> PotentialIssues
        {
            get => _PotentialIssues;
            set
            {
                if (value != _PotentialIssues)
                {
                    _PotentialIssues = value;
                    this.OnPropertyChanged(b => b.PotentialIssues);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether HasPotentialIssues.
        /// </summary>
        public bool HasPotentialIssues
        {
            get => _HasPotentialIssues; set
            {
                if (value != _HasPotentialIssues)
                {
                    _HasPotentialIssues = value;
                    this.OnPropertyChanged(b => b.HasPotentialIssues);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Data.
        /// </summary>
        public SmartCollection<FileStatusDisplay> Data
        {
            get => _Data;
            set
            {
                if (value != _Data)
                {
                    _Data = value;
                    this.OnPropertyChanged(b => b.Data);
                }
            }
        }

        /// <summary>
        /// Gets or sets the ZipFiles.
        /// </summary>
        public SmartCollection<FileStatusDisplay> ZipFiles
        {
            get => _ZipFiles;
            set
            {
                if (value != _ZipFiles)
                {
                    _ZipFiles = value;
                    this.OnPropertyChanged(b => b.ZipFiles);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        public string Title
        {
            get => _Title;
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    this.OnPropertyChanged(b => b.Title);
                }
            }
        }

        /// <summary>
        /// The LoadData.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        private async System.Threading.Tasks.Task LoadData()
        {
            // An empty ID returns before IsBusy is set, so the busy indicator never flickers.
            if (String.IsNullOrEmpty(ScenarioID))
            {
                return;
            }

            IsBusy = true;

            try
            {
                // The query and the list filling run off the UI thread; the finally block still
                // clears IsBusy if they throw.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // The lock keeps overlapping loads, for example a quick change of scenario or
                    // CacheReports, from clearing and filling the lists at the same time.
                    lock (_loadLock)
                    {
                        // Notifications for Data and PotentialIssues are held back while they
                        // fill; ZipFiles is not suspended, so each of its adds notifies on its
                        // own.
                        Data.SuspendCollectionChangeNotification();
                        Data.Clear();
                        PotentialIssues.SuspendCollectionChangeNotification();
                        PotentialIssues.Clear();
                        ZipFiles.Clear();
                        try
                        {
                            FileStatusTable statusTable = new FileStatusTable(Config.Current.UserTableEndpoint, Config.Current.TokenCredential as Azure.Core.TokenCredential);
                            // Only records whose task is "Report" and whose ID is the current
                            // ScenarioID are requested; results are read page by page.
                            var Results = statusTable.Query(t => t.RelatedTask == "Report" && t.ScenarioID == ScenarioID).AsPages();

                            foreach (var page in Results)
                            {
                                foreach (var statusRecord in page.Values)
                                {
                                    // Zip archives are separated out first; among the other
                                    // records, PotentialIssue decides between the two remaining
                                    // lists.
                                    if (statusRecord.IsZipFile)
                                    {
                                        ZipFiles.Add(new FileStatusDisplay(statusRecord, FileCacheManager.Current));
                                    }
                                    else
                                    {
                                        if (statusRecord.PotentialIssue)
                                        {
                                            PotentialIssues.Add(new FileStatusDisplay(statusRecord, FileCacheManager.Current));
                                        }
                                        else
                                        {
                                            Data.Add(new FileStatusDisplay(statusRecord, FileCacheManager.Current));
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Notifications are resumed in finally so a failed query does not
                            // leave the lists silent.
                            Data.ResumeCollectionChangeNotification(true);
                            PotentialIssues.ResumeCollectionChangeNotification(true);
                        }

                        // Linking waits until every page has been read, so an archive that arrives
                        // after its contents is still found; if no archive has the matching name,
                        // null is passed.
                        foreach (var item in Data.Where(t => !String.IsNullOrEmpty(t.ContainingFile)))
                        {
                            item.SetParent(ZipFiles.Where(t => t.FileName == item.ContainingFile).FirstOrDefault());
                        }

                        foreach (var item in PotentialIssues.Where(t => !String.IsNullOrEmpty(t.ContainingFile)))
                        {
                            item.SetParent(ZipFiles.Where(t => t.FileName == item.ContainingFile).FirstOrDefault());
                        }
                    }
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The CacheReports.
        /// </summary>
        /// <param name="scenarioID">The scenarioID<see cref="string"/>.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        public async System.Threading.Tasks.Task CacheReports(string scenarioID)
        {
            // Writing the field directly skips the setter, so there is no title update, no change
            // notification and no second load started by the setter.
            _ScenarioID = scenarioID;
            await LoadData();
            // Only the ordinary data files are downloaded, one after another, off the UI thread;
            // potential issues and zip files are skipped. A load failure reaches the caller
            // because LoadData is awaited.
            await System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var report in Data)
                {
                    report.DownloadFile();
                }
            });
        }
    }
}
