/*
 * Drives DistributionPrepManager and its view model: choosing files, the upload request, the alert
 * for a failed run, packing the files into a zip, saving and restoring the run record, and the
 * view-reports command. Status messages are gathered by subscribing to
 * Moderator.Current.StatusUpdateMessage and keeping only those whose sender is the view model
 * under test. The failed-upload test also needs the table emulator for its alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Reports
{
    /// <summary>Distribution prep: the chosen files, the upload request its manager acts on, the files packed for upload, the run's alerts and the report command.</summary>
    public class DistributionPrepTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets settings made without the
        /// registry.
        /// </summary>
        public DistributionPrepTests() => ReportTests.SettingsWithoutRegistry();

        /// <summary>
        /// The order matches the assignments in Chosen: index 0 is the cans template and index 6
        /// the consolidated output.
        /// </summary>
        private static readonly string[] Names = { "Cans.xlsx", "Ends.xlsx", "Distribution.xlsx", "Transport.csv", "LaneRules.csv", "Warehouse.csv", "Consolidated.csv" };

        /// <summary>A manager whose view model has every file chosen (written unless named in missing) and a report folder.</summary>
        private static DistributionPrepManager Chosen(params string[] missing)
        {
            // Each call gets its own temporary folder, so tests do not share files.
            var dir = Directory.CreateTempSubdirectory("ralratia-dp").FullName;
            var paths = Names.Select(n => Path.Combine(dir, n)).ToArray();
            // Each file holds its own name as content, which the zip test reads back; for example,
            // LaneRules.csv contains "LaneRules.csv".
            foreach (var p in paths.Where(p => !missing.Contains(Path.GetFileName(p))))
                File.WriteAllText(p, Path.GetFileName(p));
            var manager = new DistributionPrepManager();
            var vm = manager.DistributionPrepVM;
            vm.CansTemplate = paths[0]; vm.EndsTemplate = paths[1]; vm.DistributionTemplate = paths[2]; vm.TransportationCosts = paths[3];
            vm.LaneRules = paths[4]; vm.WarehouseCosts = paths[5]; vm.ConsolidatedOutput = paths[6];
            // The Reports folder is named but not created.
            vm.ReportTargetDirectory = Path.Combine(dir, "Reports");
            return manager;
        }

        private static List<StatusUpdateMessage> Messages(object sender, Action<StatusUpdateMessage> onMessage = null)
        {
            var list = new List<StatusUpdateMessage>();
            // Moderator.Current is shared, hence the sender filter. onMessage runs while the event
            // is raised, so an exception it throws reaches the code that sent the message.
            Moderator.Current.StatusUpdateMessage += (s, e) => { if (s == sender) { list.Add(e); onMessage?.Invoke(e); } };
            return list;
        }

        [Fact]
        public void UploadSendsTheMessageItsManagerSavesOn()
        {
            var vm = Chosen().DistributionPrepVM;
            var sent = Messages(vm);

            // Called directly rather than through CMDUpload.
            vm.OnCMDUpload();

            var message = Assert.Single(sent);
            // DistributionPrepManager saves, uploads and asks a worker on a DistributionPrep message
            // of stage File whose status is not None while the upload status still is.
            Assert.Equal(StatusMessageType.DistributionPrep, message.StatusMessageType);
            Assert.Equal(StatusStage.File, message.Stage);
            Assert.Equal(StatusType.InProgress, message.Status);
            // The upload status itself stays None while the message carries InProgress, and the
            // command is disabled until the run ends.
            Assert.Equal(StatusType.None, vm.UploadStatus);
            Assert.NotEqual(Guid.Empty, vm.RunID);
            Assert.False(vm.CMDUpload.CanExecute(null));
        }

        [Fact]
        public void UploadWithMissingFilesMarksThemAndSendsNothing()
        {
            // The two named files are never written, so their paths point nowhere.
            var vm = Chosen("Ends.xlsx", "Warehouse.csv").DistributionPrepVM;
            var sent = Messages(vm);

            vm.OnCMDUpload();

            Assert.Empty(sent);
            // Nothing is sent, the upload is Canceled and the command is usable again.
            Assert.Equal(StatusType.Canceled, vm.UploadStatus);
            Assert.True(vm.EndsTemplateHasError && vm.WarehouseCostsHasError);
            // Only the two unwritten files are flagged; the report folder, which does not exist
            // yet, is not.
            Assert.False(vm.CansTemplateHasError || vm.DistributionTemplateHasError || vm.TransportationCostsHasError || vm.LaneRulesHasError || vm.ConsolidatedOutputHasError || vm.ReportTargetDirectoryHasError);
            Assert.True(vm.CMDUpload.CanExecute(null));
        }

        [Fact]
        public void FailedUploadAlertIsFoundByItsRun()
        {
            // Lets AlertManager write the run's alert to the emulator.
            AlertManager.Current.TableConnection = "UseDevelopmentStorage=true";
            var vm = Chosen().DistributionPrepVM;
            // Throwing on the InProgress message makes the manager's worker request fail.
            var sent = Messages(vm, e => { if (e.Status == StatusType.InProgress) throw new InvalidOperationException("worker request failed"); });

            vm.OnCMDUpload();

            // The alert is found by the run id as a string.
            var alert = Assert.Single(new AlertTable("UseDevelopmentStorage=true").Query(t => t.RunID == vm.RunID.ToString()));
            Assert.Equal("worker request failed", alert.Details);
            Assert.Equal(AlertLevel.Error, alert.Level);
            // The failure reaches the manager, which raises the run's alert count and severity.
            Assert.Equal(StatusMessageType.DistributionPrep, sent.Last().StatusMessageType);
            // The last message reports one alert of level Error for the run.
            Assert.Equal(1, sent.Last().AlertCount);
            Assert.Equal(AlertLevel.Error, sent.Last().AlertSeverity);
            Assert.Equal(StatusType.Canceled, vm.UploadStatus);
        }

        [Fact]
        public void ChosenFilesArePackedForUploadInTheRunsFolder()
        {
            var manager = Chosen();
            var vm = manager.DistributionPrepVM;
            vm.RunID = Guid.NewGuid();
            // A zip is made under one run id, and then the run id changes.
            var earlier = Path.GetDirectoryName(manager.CreateZipFileFromFiles("DistributionPrepFiles.zip"));
            vm.RunID = Guid.NewGuid();

            var zip = manager.CreateZipFileFromFiles("DistributionPrepFiles.zip");

            // The zip sits in a folder named after the current run id, and the earlier run's
            // folder is removed.
            Assert.Equal(vm.RunID.ToString(), Path.GetFileName(Path.GetDirectoryName(zip)));
            Assert.False(Directory.Exists(earlier));
            // Order() compares the entry names without regard to their order in the archive; all
            // seven files are packed.
            Assert.Equal(Names.Order(), manager.GetZipfileContents(zip).Order());
            using var archive = ZipFile.OpenRead(zip);
            using var reader = new StreamReader(archive.GetEntry("LaneRules.csv").Open());
            Assert.Equal("LaneRules.csv", reader.ReadToEnd());
        }

        [Fact]
        public void RecordRestoresTheRunAndTheFilesThatStillExist()
        {
            var vm = Chosen().DistributionPrepVM;
            vm.RunID = Guid.NewGuid();
            vm.ReportStatus = StatusType.Completed;
            vm.AlertCount = 2;
            var record = vm.ToDistributionPrepRecord();
            // LaneRules is deleted after the record is made, so its saved path now points at
            // nothing.
            File.Delete(vm.LaneRules);

            var restored = new DistributionPrepManager().DistributionPrepVM;
            restored.FromDistributionPrepRecord(record);

            Assert.Equal((vm.RunID, StatusType.Completed, 2, vm.ReportTargetDirectory), (restored.RunID, restored.ReportStatus, restored.AlertCount, restored.ReportTargetDirectory));
            // The deleted file comes back as null, while the other paths and the run's status,
            // alert count and report folder are restored.
            Assert.Equal(new[] { vm.CansTemplate, vm.EndsTemplate, vm.DistributionTemplate, vm.TransportationCosts, null, vm.WarehouseCosts, vm.ConsolidatedOutput },
                new[] { restored.CansTemplate, restored.EndsTemplate, restored.DistributionTemplate, restored.TransportationCosts, restored.LaneRules, restored.WarehouseCosts, restored.ConsolidatedOutput });
        }

        [Fact]
        public void ViewReportsFollowsTheReportStatusNotTheAlerts()
        {
            var vm = new DistributionPrepManager().DistributionPrepVM;
            int changes = 0;
            // Counts how often the command says its state may have changed.
            vm.CMDViewReports.CanExecuteChanged += (s, e) => changes++;

            // An Error severity neither enables the command nor raises CanExecuteChanged; the
            // count ends at 1.
            vm.AlertSeverity = AlertLevel.Error;
            Assert.False(vm.CMDViewReports.CanExecute(null));

            // Only ReportStatus Completed enables it, raising the event once.
            vm.ReportStatus = StatusType.Completed;
            Assert.True(vm.CMDViewReports.CanExecute(null));
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ViewReportsMakesAReportFolderThatWasNeverMade()
        {
            var vm = new DistributionPrepManager().DistributionPrepVM;
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Reports");
            // Sets the backing field directly, so the folder path is in place without going
            // through the property.
            vm._ReportTargetDirectory = folder;

            // The folder then opens through the shell, which has nothing to open it with here.
            Record.Exception(() => vm.CMDViewReports.Execute(null));

            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public async Task AlertListThatFailsToLoadGoesIdle()
        {
            // AlertsViewModel's constructor asks WPF whether it runs in the designer.
            var vm = (AlertsViewModel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AlertsViewModel));
            vm.Alerts = new RalraTia.Client.WPF.SmartCollection<AlertRecord>();

            // Signed out, the Alerts table cannot be queried.
            await Assert.ThrowsAnyAsync<Exception>(() => vm.LoadDistributionPrepDataAsync(Guid.NewGuid().ToString()));

            // After the failed load IsBusy is false again, and the Alerts collection still raises
            // one CollectionChanged per Add.
            Assert.False(vm.IsBusy);
            int changes = 0;
            vm.Alerts.CollectionChanged += (s, e) => changes++;
            vm.Alerts.Add(new AlertRecord());
            Assert.Equal(1, changes);
        }
    }
}
