/*
 * Drives the client's update service against a folder feed beside the test output. The static
 * constructor writes a config whose UpdateURL is that folder, points the AppDomain at it, and puts
 * an uninitialized SettingsViewModel into the locator before the singleton is used. Publish writes
 * one zipped full package and rewrites RELEASES with its SHA1 hash and size, so each test sees
 * only the version it published. xUnit makes a new instance for each test and calls Dispose after
 * it, which removes the unpacked folders. The singleton's history, status and timer carry over
 * from one test to the next.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RalraTia.Client.WPF.Helpers.AutoUpdate;
using RalraTia.Client.WPF.ViewModels;
using Xunit;

namespace RalraTia.Windows.Tests.Client.Shell
{
    /// <summary>
    /// The update service against a local update folder (UpdateURL in an app.config of its own).
    /// The service is a singleton, so these run in order within this class.
    /// </summary>
    public class UpdateServiceTests : IDisposable
    {
        // The stand-in unpacks next to the running app's folder, as an installed client's updates go.
        private static readonly string Root = Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        /// <summary>
        /// The feed lies under Root, beside the packages and app-* folders that updates create.
        /// </summary>
        private static readonly string Feed = Path.Combine(Root, "update-feed");

        static UpdateServiceTests()
        {
            Directory.CreateDirectory(Feed);
            var config = Path.Combine(Feed, "client.config");
            // The file is rewritten each time the type is initialized, so a config from an earlier
            // run is replaced.
            File.WriteAllText(config, $"<configuration><appSettings><add key=\"UpdateURL\" value=\"{Feed}\" /><add key=\"DebugUpdate\" value=\"false\" /><add key=\"UpdateCheckFreqencyInMinutes\" value=\"60\" /></appSettings></configuration>");
            // The Service getter checks that the singleton really read UpdateURL from this file.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);

            // SettingsViewModel loads from the Windows registry; here the locator holds one with
            // its field defaults, so automatic updates are off as on a new install.
            var settings = typeof(ViewModelLocator).GetField("_settingsViewModel", BindingFlags.NonPublic | BindingFlags.Static);
            // The field is only filled when empty, so a view model already placed in the locator
            // in this process is kept.
            if (settings.GetValue(null) == null)
                settings.SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(SettingsViewModel)));
        }

        private static UpdateService Service
        {
            get
            {
                // Fail here rather than reach the default update address.
                Assert.Equal(Feed, UpdateService.Instance.UpdateURL);
                return UpdateService.Instance;
            }
        }

        /// <summary>A full package of the given version holding one app file, listed in RELEASES.</summary>
        private static void Publish(string version)
        {
            // The zip entry under lib/net10.0-windows holds the version as text, which the first
            // test reads back from app-999.0.0/readme.txt.
            var name = $"RalraTia.Client.WPF-{version}-full.nupkg";
            var package = Path.Combine(Feed, name);
            // File.Delete does not throw for a missing file, so this only clears an older package
            // of the same version.
            File.Delete(package);
            using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("lib/net10.0-windows/readme.txt").Open()))
                writer.Write(version);
            var bytes = File.ReadAllBytes(package);
            // One line per release: the uppercase hex SHA1 hash, the package name and its byte
            // length; WriteAllText replaces the file, so only this release is listed.
            File.WriteAllText(Path.Combine(Feed, "RELEASES"), $"{Convert.ToHexString(SHA1.HashData(bytes))} {name} {bytes.Length}\n");
        }

        public void Dispose()
        {
            // Only the 999.0.0 folder is removed, because the other published versions are
            // expected not to be unpacked.
            foreach (var folder in new[] { "packages", "app-999.0.0" })
                if (Directory.Exists(Path.Combine(Root, folder)))
                    Directory.Delete(Path.Combine(Root, folder), true);
        }

        [Fact]
        public async Task AManualUpdateChecksDownloadsAndAppliesTheNewerRelease()
        {
            Publish("999.0.0");
            Version found = null;
            // The handler keeps e.LatestVersion, which also shows that the event fired.
            UpdateService.UpdateFound onFound = (s, e) => found = e.LatestVersion;
            Service.OnUpdateFound += onFound;
            try
            {
                // The options screen's Update button, with automatic updates off.
                await Service.UpdateApplication(ManualUpdate: true);
            }
            finally
            {
                // Removing the handler in finally keeps it off the shared singleton for later
                // tests.
                Service.OnUpdateFound -= onFound;
            }

            Assert.True(Service.UpdateApplied);
            // Published as "999.0.0", the version is expected back in four parts as 999.0.0.0.
            Assert.Equal(new Version(999, 0, 0, 0), found);
            Assert.Equal("999.0.0", File.ReadAllText(Path.Combine(Root, "app-999.0.0", "readme.txt")));
        }

        [Fact]
        public async Task ACheckAgainstAnOlderReleaseFindsNoUpdate()
        {
            Publish("0.0.1");

            await Service.CheckForUpdates(ManualCheck: true);

            // The check is expected to record the feed's version even when it is older, while
            // UpdateAvailable stays false.
            Assert.Equal(new Version(0, 0, 1, 0), Service.LatestVersionFromUpdateManager);
            Assert.False(Service.UpdateAvailable);
            Assert.Equal("You currently have the latest version", Service.Status);
        }

        [Fact]
        public async Task WithAutomaticUpdatesOffOnlyManualRequestsReachTheUpdateFolder()
        {
            Publish("998.0.0");

            // Both calls are made without the manual flag; with automatic updates off, neither is
            // expected to read the feed, so 998 is never recorded and nothing is unpacked.
            await Service.CheckForUpdates();
            await Service.UpdateApplication();

            Assert.NotEqual(new Version(998, 0, 0, 0), Service.LatestVersionFromUpdateManager);
            Assert.False(Directory.Exists(Path.Combine(Root, "app-998.0.0")));
        }

        [Fact]
        public async Task AutomaticUpdatesTurnedOnInASessionRepeatUntilTurnedOff()
        {
            Publish("0.0.1");
            // The timer is private, so it is read through reflection.
            var field = typeof(UpdateService).GetField("_AutoUpdateTimer", BindingFlags.NonPublic | BindingFlags.Instance);

            Service.AutoUpdateTimerEnabled = true;
            // The timer is read while enabled, so the assertions below check that disabling stops
            // this same instance.
            var timer = (System.Timers.Timer)field.GetValue(Service);
            Service.AutoUpdateTimerEnabled = false;
            // Waits up to 50 × 100 ms, that is 5 seconds, for a check the timer started to finish
            // before the next test uses the singleton.
            for (int i = 0; i < 50 && Service.CheckingForUpdate; i++)
                await Task.Delay(100);

            Assert.True(timer.AutoReset);
            Assert.False(timer.Enabled);
        }

        [Fact]
        public async Task AFailedCheckIsWrittenToTheUpdateHistory()
        {
            // With RELEASES gone the feed cannot be read, so the check fails.
            File.Delete(Path.Combine(Feed, "RELEASES"));
            // History may still be null, so only the text added after this point is searched.
            var before = Service.UpdateHistory?.Length ?? 0;

            await Service.CheckForUpdates(ManualCheck: true);

            Assert.Contains("Encountered Error in AutoUpdate", Service.UpdateHistory.Substring(before));
            Assert.False(Service.CheckingForUpdate);
            // After the failure the status is expected to keep the checking text, while
            // CheckingForUpdate is reset.
            Assert.Equal("Checking for updates...", Service.Status);
        }
    }
}
