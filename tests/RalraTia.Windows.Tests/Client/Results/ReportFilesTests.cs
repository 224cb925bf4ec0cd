/*
 * Covers how report files are tracked: whether a cached copy counts as downloaded, how a file
 * inside a zip takes its parent's state, when the potential issues flag is raised, and how the
 * file cache loads records and refreshes a zip. Each test gets the registry-free settings and the
 * emulator connection string from the constructor, so the table and blob calls reach Azurite.
 * Tests that need private state set it by reflection, and the failure tests check that the view
 * model is idle afterwards and its list still reports changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using RalraTia.Model.Entities.Account;
using RalraTia.Windows.Tests.Client.Reports;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Results
{
    /// <summary>
    /// The report summary's files: a cached copy counts as downloaded only when it is whole and matches the cloud
    /// checksum (otherwise the cache fetches it again), a file inside a zip follows its zip, and the potential issues
    /// list is flagged when its files hold records. The file cache (Azurite) loads a scenario's file records into its
    /// lists and fetches a zip again over the files it unpacked before.
    /// </summary>
    public class ReportFilesTests
    {
        public ReportFilesTests()
        {
            // xUnit builds a new instance for every test, so these settings are applied again
            // before each one.
            ReportTests.SettingsWithoutRegistry();
            Config.Current.UserConnectionString = "UseDevelopmentStorage=true";
        }

        /// <summary>
        /// Base64 of the MD5 of the UTF-8 text, the same form the test gives CloudCheckSum when a
        /// row asks for "match".
        /// </summary>
        private static string Md5(string text) => Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// An empty zip does not count; a checksum that differs does not count; a matching checksum
        /// counts; and with no cloud checksum there is nothing to compare, so the file counts.
        /// </summary>
        [Theory]
        [InlineData("report.zip", "", null, false)]
        [InlineData("report.csv", "a,b", "other", false)]
        [InlineData("report.csv", "a,b", "match", true)]
        [InlineData("report.csv", "a,b", null, true)]
        public void CachedCopyCountsWhenWholeAndCurrent(string name, string content, string cloudCheckSum, bool downloaded)
        {
            // The GUID prefix keeps the name's extension at the end, so the zip row writes a .zip
            // file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + name);
            File.WriteAllText(path, content);
            // The cast selects the constructor overload that takes a FileCacheManager.
            var file = new FileStatusDisplay((FileCacheManager)null)
            {
                FileName = name, FilePath = path, CloudCheckSum = cloudCheckSum == "match" ? Md5(content) : cloudCheckSum,
            };

            file.UpdateFileStatus(true);

            // A counted file reports its last write time on disk as LastDownloaded; otherwise
            // LastDownloaded stays null.
            Assert.Equal(downloaded ? File.GetLastWriteTime(path) : null, file.LastDownloaded);
        }

        [Fact]
        public void FileInsideAZipFollowsTheZip()
        {
            var zip = new FileStatusDisplay((FileCacheManager)null) { LastDownloaded = new DateTime(2026, 2, 3) };
            var child = new FileStatusDisplay((FileCacheManager)null) { FileName = "inside.csv", FilePath = Path.GetTempFileName() };

            // Linking the child copies the zip's LastDownloaded into it and adds it to the zip's
            // Children.
            child.SetParent(zip);

            Assert.Equal(zip.LastDownloaded, child.LastDownloaded);
            Assert.Same(child, Assert.Single(zip.Children));
        }

        [Fact]
        public void PotentialIssuesAreFlaggedWhenTheirFilesHoldRecords()
        {
            var vm = new ReportSummaryViewModel();
            // A file with zero records does not raise the flag; one with four does; clearing the
            // list lowers it again.
            vm.PotentialIssues.Add(new FileStatusDisplay((FileCacheManager)null) { RecordCount = 0 });
            Assert.False(vm.HasPotentialIssues);
            vm.PotentialIssues.Add(new FileStatusDisplay((FileCacheManager)null) { RecordCount = 4 });
            Assert.True(vm.HasPotentialIssues);
            vm.PotentialIssues.Clear();
            Assert.False(vm.HasPotentialIssues);
        }

        [Fact]
        public async Task FailedStatusQueryLeavesTheSummaryIdle()
        {
            // Signed out, the Files table cannot be queried.
            var vm = new ReportSummaryViewModel();
            // The field name is spelled _ScenarioID here, unlike the optimizer's _ScenarioId, and
            // the reflection lookup is case sensitive.
            typeof(ReportSummaryViewModel).GetField("_ScenarioID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, Guid.NewGuid().ToString());
            var load = typeof(ReportSummaryViewModel).GetMethod("LoadData", BindingFlags.NonPublic | BindingFlags.Instance);

            await Assert.ThrowsAnyAsync<Exception>(() => (Task)load.Invoke(vm, null));

            Assert.False(vm.IsBusy);
            int changes = 0;
            vm.Data.CollectionChanged += (s, e) => changes++;
            vm.Data.Add(new FileStatusDisplay((FileCacheManager)null));
            Assert.Equal(1, changes);
        }

        [Fact]
        public async Task LoadedFileRecordsReachTheViewsOfBothLists()
        {
            var scenario = Guid.NewGuid().ToString();
            var table = new FileStatusTable("UseDevelopmentStorage=true");
            var updated = DateTime.UtcNow;
            // One zip and one file whose ContainingFile names it, so the load must link the second
            // under the first.
            table.Upsert(new FileStatusRecord { ScenarioID = scenario, Directory = "Report", FileName = "Report.zip", IsZipFile = true, LastUpdated = updated });
            table.Upsert(new FileStatusRecord { ScenarioID = scenario, Directory = "Report", FileName = "Lanes.csv", ContainingFile = "Report.zip", LastUpdated = updated });
            var manager = new FileCacheManager();
            var changes = new List<string>();
            // Each list's notifications are recorded by action to count how many each raises.
            manager.Files.CollectionChanged += (s, e) => changes.Add("Files " + e.Action);
            manager.ZipFiles.CollectionChanged += (s, e) => changes.Add("ZipFiles " + e.Action);

            await manager.LoadFileStatusRecords(scenario);

            Assert.Equal("Report.zip", manager.ZipFiles.Single().FileName);
            Assert.Same(manager.ZipFiles.Single(), manager.Files.Single().Parent);
            // Each list raises exactly one Reset; the order between the two lists is not fixed, so
            // the names are sorted first.
            Assert.Equal(new[] { "Files Reset", "ZipFiles Reset" }, changes.Order());
        }

        [Fact]
        public async Task ZipFetchedAgainReplacesTheFilesInItsFolders()
        {
            var scenario = Guid.NewGuid().ToString();
            var zip = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the archive is disposed, and the
            // entry sits in a Lanes folder.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("Lanes/Lanes.csv").Open()))
                writer.Write("new");
            // Rewinding is needed, otherwise the upload would read from the end of the stream.
            zip.Position = 0;
            var container = new BlobContainerClient(Config.Current.UserConnectionString, scenario);
            container.CreateIfNotExists();
            container.UploadBlob("Report/Report.zip", zip);
            var folder = Directory.CreateTempSubdirectory("ralratia-zip").FullName;
            Directory.CreateDirectory(Path.Combine(folder, "Lanes"));
            // A stale "old" copy sits where unpacking the zip next to its FilePath will write
            // Lanes/Lanes.csv.
            File.WriteAllText(Path.Combine(folder, "Lanes", "Lanes.csv"), "old");
            var file = new FileStatusDisplay((FileCacheManager)null)
            {
                ScenarioID = scenario, Directory = "Report", FileName = "Report.zip", FilePath = Path.Combine(folder, "Report.zip"), IsZip = true,
            };

            // The fetch succeeds and the stale file is overwritten with the zip's "new" content.
            Assert.True(await new FileCacheManager().CacheFile(file));
            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "Lanes", "Lanes.csv")));
        }
    }
}
