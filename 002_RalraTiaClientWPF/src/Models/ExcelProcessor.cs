/*
 * Pushes a scenario's Excel workbook data to blob storage in a fixed sequence. The constructor
 * ties the local working folder and the blob container to the scenario ID. ProcessExcel then
 * clears the local folder and the cloud DBIn folder, refreshes which tabs are visible, and exports
 * and uploads each visible named range into DBIn. After that it closes the workbook and can also
 * upload the workbook itself. Status text goes to the shared status bar, and progress goes to the
 * log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Excel;
using RalraTia.Logging;
using RalraTia.Model;
using RalraTia.Model.Enums;

namespace RalraTia.Client.WPF.Models
{
    public class ExcelProcessor
    {

        /// <summary>
        /// Blob client whose container is the scenario ID, so every upload path below is relative
        /// to that scenario's container.
        /// </summary>
        private BlobStorage uploader;
        private XlsxExporter excel = new XlsxExporter();
        private Scenario scenario;

        private ILogger _logger;
        /// <summary>
        /// Created on first access and reused, named after the runtime type.
        /// </summary>
        public ILogger Logger
        {
            get
            {
                if (_logger == null) { _logger = MyLoggerFactory.LogFactory.CreateLogger(this.GetType().ToString()); }
                return _logger;
            }
        }

        /// <summary>
        /// When true, ProcessExcel also uploads the workbook file after the named ranges.
        /// </summary>
        public bool UploadExcelTemplate { get; set; } = true;
        public SmartCollection<TabOnOff> InputRanges { get; private set; } = new SmartCollection<TabOnOff>();


        public ExcelProcessor(Scenario scenario)
        {
            this.scenario = scenario;
            // For scenario ID "abc", exports go to <app base>\Data\abc, which ClearWorkingDir
            // deletes wholesale on each run.
            excel.OutputDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", scenario.ScenarioID.ToString());
            uploader = new BlobStorage(Config.Current);
            uploader.ContainerName = scenario.ScenarioID.ToString();
            excel.XlsFileName = scenario.ExcelFile;
        }

        public async Task ProcessExcel()
        {
            Moderator.Current.OnStatusUpdateMessage(this, new StatusUpdateMessage() { UserID = Config.Current.UserID, ScenarioID = scenario.ScenarioID.ToString(), SentOn = DateTime.Now, Message = "Importing Excel Data", Stage= StatusStage.Pending , Status=StatusType.InProgress, StatusMessageType=StatusMessageType.Verbose, StatusSource= StatusTargets.Local});
                Logger.LogDebug("Upload Excel File: Processing Excel File - Clear Working Directory - Awaiting Execution");
                // The local export folder is removed first so files from an earlier run are not
                // mixed with this run's exports.
                await Task.Run(() => ClearWorkingDir());
                Logger.LogDebug("Upload Excel File: Processing Excel File - Clear Working Directory - Complete");

                Logger.LogDebug("Upload Excel File: Processing Excel File - Clear Cloud Target Directory - Awaiting Execution");
                // DBIn is emptied before uploading so the cloud copy holds only the ranges sent in
                // this run.
                await Task.Run(() => ClearCloudTargetDir());
                Logger.LogDebug("Upload Excel File: Processing Excel File - Clear Cloud Target Directory - Complete");

                Logger.LogDebug("Upload Excel File: Processing Excel File - Get Dirty Tabs - Awaiting Execution");
                // Must run before the upload step, because it refreshes VisibleTabs, which the
                // upload loop reads.
                await GetDirtyTabs();
                Logger.LogInformation($"Loaded {InputRanges.Count} Named ranges to process.");

                Logger.LogDebug("Upload Excel File: Processing Excel File - Uploading Named Ranges - Awaiting Execution");
                await Task.Run(() =>
                {
                    StatusBarManager.Current.StatusMessage = "Uploading data from " + scenario.ShortFileName;
                    // SendNamedRange adds each uploaded blob path to this message's Files list.
                    var upstream = new FileChangedMessage() { ScenarioID = scenario.ScenarioID.ToString(), UserID = Config.Current.UserID.ToString(), Subject = "DBIn" };
                    foreach (var item in excel.VisibleTabs.Where(t => t.Visible))
                        SendNamedRange(item.NamedRange, upstream);
                });
                Logger.LogDebug("Upload Excel File: Processing Excel File - Uploading Named Ranges - Complete");

                // The workbook is closed only after every named range has been exported from it.
                excel.CloseWorkbook();
                Logger.LogInformation("Closed Workbook");

                if (UploadExcelTemplate)
                {
                    Logger.LogDebug("Upload Excel File: Processing Excel File - Clear Cloud Target Directory - Complete");
                    await Task.Run(() => SendExcelFile());
                }

                StatusBarManager.Current.StatusMessage = "Upload complete for " + scenario.ShortFileName;
        }

        private void ClearCloudTargetDir()
        {
            // Removes everything under the DBIn prefix in the scenario container.
            uploader.ClearDirectoryContents("DBIn");
            Logger.LogInformation("Cleared Cloud upload target dir DBIn");
        }
        private void ClearWorkingDir()
        {
            var outputDirectory = excel.OutputDirectory;
            // On a first run the folder does not exist yet, so the delete is skipped rather than
            // failing.
            if (Directory.Exists(outputDirectory))
            {
                Directory.Delete(outputDirectory, true);
                Logger.LogInformation($"Cleared working Directory '{outputDirectory}'");
            }
        }

        /// <summary>
        /// Re-reads tab visibility on a worker thread, then appends the visible tabs to
        /// InputRanges, which is used for the logged count.
        /// </summary>
        private async Task GetDirtyTabs()
        {
            await Task.Run(() => excel.RefreshTabsOnOff());
            InputRanges.AddRange
                (
                    (excel.VisibleTabs.Where(t => t.Visible))
                );
        }

        /// <summary>
        /// Exports one named range to a local file and uploads it under DBIn, overwriting any
        /// existing blob; an empty or null export path skips the range. Example: export
        /// "...\Data\abc\Sales.csv" is stored as "DBIn/Sales.csv".
        /// </summary>
        private void SendNamedRange(string dirty, FileChangedMessage msg)
        {
            var dirtyFile = excel.ExportNamedRange(dirty);
            if (!string.IsNullOrEmpty(dirtyFile))
            {
                var outFile = $"DBIn/{Path.GetFileName(dirtyFile)}";
                uploader.UploadFile(outFile, dirtyFile, true);
                msg.Files.Add(outFile);
            }
        }
        private void SendExcelFile()
        {
            // The blob is named after the scenario but keeps the workbook's extension, e.g.
            // ExcelFile "Plan.xlsx" with ID "abc" uploads as "abc.xlsx".
            var upstreamFileName = $"{scenario.ScenarioID}{Path.GetExtension(scenario.ExcelFile)}";
            uploader.UploadFile(upstreamFileName, scenario.ExcelFile, true);

            Logger.LogInformation("Uploaded copy of excel workbook to the cloud " + upstreamFileName);
        }
    }
}
