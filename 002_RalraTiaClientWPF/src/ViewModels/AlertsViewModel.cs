/*
 * Holds the alert records shown for either a scenario or a distribution prep run, along with a
 * title and a busy flag for binding. LoadDataAsync picks one of two loaders by source. Each loader
 * marks the view model busy and then, on a background task, sets the title and builds an
 * AlertTable from the current Config credential and endpoint. It then streams the matching records
 * page by page into Alerts while change notifications are suspended. In design mode the
 * constructor fills Alerts with mock records instead.
 */
using Microsoft.Extensions.Logging;
using RalraTia.Core;
using RalraTia.Model.Entities;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.ViewModels
{
    public class AlertsViewModel : ViewModelBase
    {
        private bool _IsBusy;
        /// <summary>
        /// Replacing the collection raises a change notification. The loaders instead add into the
        /// existing instance and never clear it, so repeated loads append to the records already
        /// present.
        /// </summary>
        public SmartCollection<AlertRecord> Alerts { get => _Alerts; set { if (value != _Alerts) { _Alerts = value; this.OnPropertyChanged(b => b.Alerts); } } }
        private SmartCollection<AlertRecord> _Alerts = new SmartCollection<AlertRecord>();

        private string _Title = string.Empty;

        public AlertsViewModel()
        {
            // Design time only: one mock record for each of five StatusStage values, so the
            // designer has rows to render.
            if (IsInDesignMode)
            {
                Alerts.Add(new AlertRecord() { AlertID = Guid.NewGuid(), Details = "Detail Message", Message = "Message", ScenarioID = Guid.NewGuid().ToString(), Stage = StatusStage.Daily, Sender = "Mock", SentOn = DateTime.Now });
                Alerts.Add(new AlertRecord() { AlertID = Guid.NewGuid(), Details = "Detail Message", Message = "Message 1", ScenarioID = Guid.NewGuid().ToString(), Stage = StatusStage.Weekly, Sender = "Mock", SentOn = DateTime.Now });
                Alerts.Add(new AlertRecord() { AlertID = Guid.NewGuid(), Details = "Detail Message", Message = "Message 2", ScenarioID = Guid.NewGuid().ToString(), Stage = StatusStage.Monthly, Sender = "Mock", SentOn = DateTime.Now });
                Alerts.Add(new AlertRecord() { AlertID = Guid.NewGuid(), Details = "Detail Message", Message = "Message 3", ScenarioID = Guid.NewGuid().ToString(), Stage = StatusStage.Quarterly, Sender = "Mock", SentOn = DateTime.Now });
                Alerts.Add(new AlertRecord() { AlertID = Guid.NewGuid(), Details = "Detail Message", Message = "Message 4", ScenarioID = Guid.NewGuid().ToString(), Stage = StatusStage.Annually, Sender = "Mock", SentOn = DateTime.Now });
            }
        }

        public bool IsBusy { get => _IsBusy; set { if (value != _IsBusy) { _IsBusy = value; this.OnPropertyChanged(b => b.IsBusy); } } }

        public string Title { get => _Title; set { if (value != _Title) { _Title = value; this.OnPropertyChanged(b => b.Title); } } }

        /// <summary>
        /// Dispatches on the source. Any source other than Scenario or DistributionPrep completes
        /// without loading anything or touching IsBusy or Title.
        /// </summary>
        public async Task LoadDataAsync(string id, AlertSource alertSource)
        {
            switch (alertSource)
            {
                case AlertSource.Scenario:
                    await LoadScenarioDataAsync(id);
                    break;
                case AlertSource.DistributionPrep:
                    await LoadDistributionPrepDataAsync(id);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Load the alerts for the specified scenario
        /// </summary>
        /// <param name="ScenarioID"></param>
        public async Task LoadScenarioDataAsync(string ScenarioID)
        {
            // Set on the calling thread before the background work starts. It is cleared in the
            // finally inside the task, so it resets even when the id is empty or the query throws.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    // A null or empty id skips loading entirely, leaving Title and Alerts
                    // unchanged.
                    if (!string.IsNullOrEmpty(ScenarioID))
                    {
                        Title = "Alerts for - " + ViewModelLocator.MainViewModel.GetScenarioName(ScenarioID);

                        var Table = new AlertTable();
                        // The as cast yields null if the configured credential is not an
                        // Azure.Core.TokenCredential.
                        Table.TokenCredential = Config.Current.TokenCredential as Azure.Core.TokenCredential;
                        Table.URIEndPoint = Config.Current.UserTableEndpoint;

                        // Notifications are paused while rows are added one by one and resumed in
                        // the finally, so a failed query still leaves the collection notifying.
                        Alerts.SuspendCollectionChangeNotification();
                        try
                        {
                            // Only records whose ScenarioID equals the argument are returned.
                            // Pages are enumerated in turn, and each page's Values are added in
                            // order.
                            foreach (var page in Table.Query(t => t.ScenarioID == ScenarioID).AsPages())
                            {
                                foreach (var item in page.Values)
                                {
                                    Alerts.Add(item);
                                }
                            }
                        }
                        finally
                        {
                            Alerts.ResumeCollectionChangeNotification(true);
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Load the alerts for the specified distribution prep run
        /// </summary>
        /// <param name="RunID"></param>
        public async Task LoadDistributionPrepDataAsync(string RunID)
        {
            // Mirrors LoadScenarioDataAsync, differing only in the fixed title and in filtering
            // records on RunID instead of ScenarioID.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(RunID))
                    {
                        Title = "Alerts for Distribution Prep";

                        var Table = new AlertTable();
                        Table.TokenCredential = Config.Current.TokenCredential as Azure.Core.TokenCredential;
                        Table.URIEndPoint = Config.Current.UserTableEndpoint;

                        Alerts.SuspendCollectionChangeNotification();
                        try
                        {
                            foreach (var page in Table.Query(t => t.RunID == RunID).AsPages())
                            {
                                foreach (var item in page.Values)
                                {
                                    Alerts.Add(item);
                                }
                            }
                        }
                        finally
                        {
                            Alerts.ResumeCollectionChangeNotification(true);
                        }
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }
    }
}
