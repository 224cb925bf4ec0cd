/*
 * Serves as the base class for report targets, driving the shared processing flow and supplying
 * logging, cloud storage access and finalize messages. ProcessReport marks the report busy on the
 * UI thread, prepares it and waits for the scenario's files to be cached. It then calls the
 * subclass's WriteReports, logging any exception and showing it in the status bar, and clears the
 * busy flag in every case. DownloadFile and ListFilesOnCloud set the connection and container on
 * one shared BlobStorage before each call, so those values persist between calls.
 */
using Meziantou.WpfFontAwesome;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using RalraTia.Logging;
using System.IO;
using System.Security.Policy;
using RalraTia.Excel;
using System.Windows;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using System.Net.Mail;
using File = System.IO.File;
using CommunityToolkit.Mvvm.Messaging;
using RalraTia.Client.WPF.Models;
using RalraTia.Core.Azure;

namespace RalraTia.Client.WPF.Reports
{
    /// <summary>
    /// Provides the base class implementing the IReportImplementation interface.  Custom Reports must inherit from ReportBase.
    /// </summary>
    public abstract class ReportBase :  IReportImplementation
    {
        /// <summary>
        /// The .Net UserControl that provides the user interface when configuring a report.
        /// </summary>
        public abstract System.Windows.Controls.UserControl SetupUI { get; }

        /// <summary>
        /// Writes the downloaded report files of the report to its target.
        /// </summary>
        /// <param name="report"></param>
        /// <param name="scenarioID"></param>
        public abstract void WriteReports(Models.Report report, string scenarioID);

        /// <summary>
        /// Sets the note of the report.
        /// </summary>
        public abstract void SetNote(Models.Report report);

        public abstract void UpdateTableauFile(Models.Report report);

        public string Description { get; set; }
        public FontAwesomeRegularIcon Icon { get; set; }
        public string Name { get; set; }
        private ILogger _logger;
        private BlobStorage _storage;

        /// <summary>
        /// Created on first use with the concrete type's full name as its category, so each
        /// subclass logs under its own name.
        /// </summary>
        public virtual ILogger Logger
        {
            get
            {
                if (_logger==null)
                {
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(this.GetType().ToString());
                }
                return _logger;
            }
        }

        public virtual Models.Report AssignedReport { get; set; }

        /// <summary>
        /// Created once per report object from the current core configuration and shared by the
        /// download and listing calls.
        /// </summary>
        public BlobStorage Storage
        {
            get
            { if (_storage == null)
                {
                    _storage = new BlobStorage(Core.Config.Current);
                }
                return _storage; 
            }
        }

        public string HelpURL { get; set; }

        /// <summary>
        /// Broadcasts to recipients registered with the default WeakReferenceMessenger. pctComplete
        /// is null for messages without progress, and MSSqlReport passes fractions from 0 to 1.
        /// </summary>
        public void SendFinalizeMessage(string message, double? pctComplete = null)
        {
            WeakReferenceMessenger.Default.Send<ReportFinalizeMessage>(new ReportFinalizeMessage() { Message = message, Progress = pctComplete });
        }

        public virtual void ProcessReport(Models.Report report, string ScenarioID)
        {
            try
            {
                // The busy state is changed through the application dispatcher, so it happens on
                // the UI thread even when this method runs on a worker thread.
                Application.Current.Dispatcher.Invoke(() => 
                {
                    report.IsBusy = true;
                    report.BusyMessage = "Combining report data...";
                });
                Stopwatch sw = new Stopwatch();
                sw.Start();

                report.PrepareToProcessReport();
                // Blocks until the scenario's reports are cached, so WriteReports finds the files
                // it loads.
                FileCacheManager.Current.CacheReports(ScenarioID).Wait();
                WriteReports(report,ScenarioID);
                sw.Stop();
                StatusBarManager.Current.StatusMessage = $"Report {report.Name} ready for use.  Took {sw.Elapsed} to prepare.";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "ProcessReport Error");
                StatusBarManager.Current.StatusMessage = $"Report {report.Name} failed: {ex.Message}";
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() => 
                { 
                    report.IsBusy = false; 
                });
            }
        }
        public StreamReader DownloadFile(string connectionString, string container, string filePath)
        {
            Storage.StorageConnectionString = connectionString;
            Storage.ContainerName = container;
            return Storage.GetFile(filePath);
        }

        public IEnumerable<string> ListFilesOnCloud(string connectionString, string container, string Dir)
        {
            Storage.StorageConnectionString = connectionString;
            Storage.ContainerName = container;
            return Storage.GetFileNames(Dir);
        }

        /// <summary>
        /// MSSqlReport turns this off.
        /// </summary>
        public bool EnableReportViewDownload { get; set; } = true;

        public abstract void FinalizeSetup();
    }

    public struct ReportTypesDetail
    {
        public int Order { get; set; }
        public string Name { get; set; }
        public string ToolTip { get; set; }
        public ReportTypesControlType ControlType { get; set; }
    }
}
