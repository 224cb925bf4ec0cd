/*
 * Drives the report-download screen. At construction it lists the report files found under the
 * Report folder of every blob container. On command it merges each report across all containers
 * into one file in the chosen target directory. The report list, IsBusy and TargetDirectory feed
 * the download command's can-execute check, and each of their changes here re-raises it.
 * TargetDirectory has no field of its own: it reads and writes the report directory held by the
 * shared settings view model. The scenario name arrives through ScenarioChanged messages.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using RalraTia.Client.WPF.Messages;
using RalraTia.Client.WPF.Models;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static RalraTia.Logging.MyLoggerFactory;

namespace RalraTia.Client.WPF.ViewModels
{
    public class ReportProcesserViewModel: ViewModelBase
    {
        private bool _IsBusy = false;
        private RelayCommand _CMDBrowseTargetDir;
        private AsyncRelayCommand _CMDDownloadReports;
        private string _Scenario = string.Empty;
        public List<string> ReportTargets { get; set; } = new List<string>();
        /// <summary>
        /// Starts as "csv", which matches the first entry the constructor adds to ReportTargets.
        /// </summary>
        private string _SelectedTargetType = "csv";
        private string _BusyMsg = "Please wait...";
        /// <summary>
        /// Holds bare file names without the Report/ prefix, gathered from all containers with
        /// duplicates dropped; while it is empty the download command stays disabled.
        /// </summary>
        public SmartCollection<string> AvailableReports { get; set; } = new();

        #region Constructor
        public ReportProcesserViewModel()
        {
            ReportTargets.Add("csv");
            ReportTargets.Add(@"Microsoft Sql Server");
            // Blob storage is queried only at run time, so the designer gets an empty report list
            // and no message registration.
            if (!IsInDesignMode)
            {
                // WeakReferenceMessenger holds this recipient weakly, so the registration does not
                // keep the view model alive.
                WeakReferenceMessenger.Default.Register<ScenarioChanged>(this, (r, m) =>
                {
                    this.Scenario = m.Scenario;
                });
                // Runs synchronously, so constructing the view model waits for the container and
                // file listings.
                LoadAvailableReports();
            }
        }
        #endregion

        #region Properties
        public string Scenario
        {
            get { return _Scenario; }
            set
            {
                if (value != _Scenario)
                {
                    _Scenario = value;
                    this.OnPropertyChanged(b => b.Scenario);
                }
            }
        }

        public string SelectedTargetType
        {
            get { return _SelectedTargetType; }
            set
            {
                if (value != _SelectedTargetType)
                {
                    _SelectedTargetType = value;
                    this.OnPropertyChanged(b => b.SelectedTargetType);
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
                    // The field is null until CMDDownloadReports is first read; after that, each
                    // busy change re-evaluates AllowCMDDownloadReports so the button is disabled
                    // while a download runs.
                    if (_CMDDownloadReports != null) _CMDDownloadReports.NotifyCanExecuteChanged();
                }
            }
        }

        public string BusyMsg
        {
            get { return _BusyMsg; }
            set
            {
                if (value != _BusyMsg)
                {
                    _BusyMsg = value;
                    this.OnPropertyChanged(b => b.BusyMsg);
                }
            }
        }

        /// <summary>
        /// Reads and writes SettingsViewModel.ReportTargetDirectory, so a directory picked here is
        /// the value the settings hold; change notification for this property comes only from this
        /// setter.
        /// </summary>
        public string TargetDirectory
        {
            get { return ViewModelLocator.SettingsViewModel.ReportTargetDirectory; }
            set
            {
                if (value != ViewModelLocator.SettingsViewModel.ReportTargetDirectory)
                {
                    ViewModelLocator.SettingsViewModel.ReportTargetDirectory = value;
                    this.OnPropertyChanged(b => b.TargetDirectory);
                    if (CMDDownloadReports != null) CMDDownloadReports.NotifyCanExecuteChanged();
                }
            }
        }
        #endregion

        #region Commands
        public RelayCommand CMDBrowseTargetDir
        {
            get
            {
                return _CMDBrowseTargetDir ?? (
                    _CMDBrowseTargetDir = new RelayCommand(
                        OnCMDBrowseTargetDir));
            }
        }
        private void OnCMDBrowseTargetDir()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Assigned through the property so the settings value is updated and the download
                // command is re-checked; a cancelled dialog leaves the directory unchanged.
                TargetDirectory = folderBrowserDialog.SelectedPath;
            }
        }

        public AsyncRelayCommand CMDDownloadReports
        {
            get
            {
                return _CMDDownloadReports ?? (
                    _CMDDownloadReports = new AsyncRelayCommand(
                        OnCMDDownloadReports, AllowCMDDownloadReports));
            }
        }
        private async Task OnCMDDownloadReports()
        {
            IsBusy = true;

            try
            {
                var storage = new BlobStorage(Config.Current);
                List<string> scenarios = new();
                // Container names are listed once, before the background work, and reused for
                // every report.
                scenarios.AddRange(storage.GetContainerNames());
                await Task.Run(() =>
                {
                    foreach (var report in AvailableReports)
                    {
                        // Tracks whether a header has been written yet; it flips only when a file
                        // is actually found, so if the first container lacks the report, the next
                        // container that has it supplies the header.
                        bool isFirst = true;
                        // The report name becomes the output file name in TargetDirectory, and
                        // StreamWriter replaces any existing file of that name.
                        using (StreamWriter writer = new StreamWriter(Path.Combine(TargetDirectory, report)))
                        {
                            foreach (string scenario in scenarios)
                            {
                                BusyMsg = $"Downloading {report} for scenario {scenario}";
                                // The single storage object is re-pointed at each container in
                                // turn; this must come before GetFile, which reads from the
                                // current container.
                                storage.ContainerName = scenario;
                                using StreamReader tmpStream = storage.GetFile($"Report/{report}");
                                // A null reader means this container has no copy of the report, so
                                // it adds nothing.
                                if (tmpStream != null)
                                {
                                    // Example: if containers A and B each hold r.csv as a header
                                    // line plus rows, the output is all of A's file followed by
                                    // B's rows without B's header.
                                    if (isFirst)
                                    {
                                        writer.Write(tmpStream.ReadToEnd());
                                        isFirst = false;
                                    }
                                    else
                                    {
                                        //Read and discard the header
                                        tmpStream.ReadLine();
                                        writer.Write(tmpStream.ReadToEnd());
                                    }
                                }
                            }
                            writer.Flush();
                            writer.Close();
                        }
                    }
                });
            }
            finally
            {
                // Reset in finally so a failed download still re-enables the command.
                IsBusy = false;
            }
        }
        public bool AllowCMDDownloadReports()
        {
            // All three conditions are re-checked whenever IsBusy, TargetDirectory or the report
            // list changes through this class.
            return !IsBusy && AvailableReports.Count > 0 && !string.IsNullOrEmpty(TargetDirectory);
        }
        #endregion

        #region Private Methods
        private void LoadAvailableReports()
        {
            // Notifications stay suspended during the refill so bound views are not updated once
            // per added name.
            AvailableReports.SuspendCollectionChangeNotification();
            AvailableReports.Clear();
            var storage = new BlobStorage(Config.Current);
            List<string> scenarios = new();
            scenarios.AddRange(storage.GetContainerNames());
            foreach (var container in scenarios)
            {
                storage.ContainerName = container;
                foreach (string file in storage.GetFileNames("Report"))
                {
                    // Listings return paths such as Report/x.csv; stripping the prefix gives the
                    // bare name that the download joins back as Report/{name}.
                    string fname = file.Replace("Report/", "");
                    // A report present in several containers is listed once.
                    if (!AvailableReports.Contains(fname))
                        AvailableReports.Add(fname);
                }
            }
            AvailableReports.ResumeCollectionChangeNotification(true);

            // Re-checked after the fill, because the report count decides whether download is
            // allowed.
            if (CMDDownloadReports != null) CMDDownloadReports.NotifyCanExecuteChanged();
        }
        #endregion
    }
}
