using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Results
{
    /// <summary>
    /// The report summary's files: a cached copy counts as downloaded only when it is whole and matches the cloud
    /// checksum (otherwise the cache fetches it again), a file inside a zip follows its zip, and the potential issues
    /// list is flagged when its files hold records.
    /// </summary>
    public class ReportFilesTests
    {
        private static string Md5(string text) => Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        [Theory]
        [InlineData("report.zip", "", null, false)]
        [InlineData("report.csv", "a,b", "other", false)]
        [InlineData("report.csv", "a,b", "match", true)]
        [InlineData("report.csv", "a,b", null, true)]
        public void CachedCopyCountsWhenWholeAndCurrent(string name, string content, string cloudCheckSum, bool downloaded)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + name);
            File.WriteAllText(path, content);
            var file = new FileStatusDisplay((FileCacheManager)null)
            {
                FileName = name, FilePath = path, CloudCheckSum = cloudCheckSum == "match" ? Md5(content) : cloudCheckSum,
            };

            file.UpdateFileStatus(true);

            Assert.Equal(downloaded ? File.GetLastWriteTime(path) : null, file.LastDownloaded);
        }

        [Fact]
        public void FileInsideAZipFollowsTheZip()
        {
            var zip = new FileStatusDisplay((FileCacheManager)null) { LastDownloaded = new DateTime(2026, 2, 3) };
            var child = new FileStatusDisplay((FileCacheManager)null) { FileName = "inside.csv", FilePath = Path.GetTempFileName() };

            child.SetParent(zip);

            Assert.Equal(zip.LastDownloaded, child.LastDownloaded);
            Assert.Same(child, Assert.Single(zip.Children));
        }

        [Fact]
        public void PotentialIssuesAreFlaggedWhenTheirFilesHoldRecords()
        {
            var vm = new ReportSummaryViewModel();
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
            typeof(ReportSummaryViewModel).GetField("_ScenarioID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, Guid.NewGuid().ToString());
            var load = typeof(ReportSummaryViewModel).GetMethod("LoadData", BindingFlags.NonPublic | BindingFlags.Instance);

            await Assert.ThrowsAnyAsync<Exception>(() => (Task)load.Invoke(vm, null));

            Assert.False(vm.IsBusy);
            int changes = 0;
            vm.Data.CollectionChanged += (s, e) => changes++;
            vm.Data.Add(new FileStatusDisplay((FileCacheManager)null));
            Assert.Equal(1, changes);
        }
    }
}
