// Stand-in for Squirrel's update client (Squirrel.Windows, not served by any registry here).
// The update location (a folder path, a file: URI or an http(s) URL) holds a RELEASES file with a
// line "<SHA1> <name>-<version>-full.nupkg <size>" for each package. CheckForUpdate sets the newest
// full release listed there against the running version; DownloadReleases copies the packages into
// <root>/packages and checks each one's SHA1; UpdateApp unpacks the newest package's
// lib/<framework>/ files into <root>/app-<version>, where <root> is the folder that holds the
// running app's folder. Delta packages are not applied. Shortcuts are .url files on the desktop
// and in the Start menu that open this executable.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public sealed class UpdateManager : IDisposable
    {
        private readonly string _source;
        private readonly string _root;
        private HttpClient _http;

        /// <summary>
        /// This stub ignores applicationName. When rootDirectory is null, Squirrel uses the
        /// application name to find the root under the local application data folder; the stub
        /// instead takes the folder above the running app's folder.
        /// </summary>
        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null)
        {
            _source = urlOrPath;
            _root = rootDirectory ?? Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        private string PackagesDirectory => Path.Combine(_root, "packages");

        /// <summary>
        /// This stub ignores ignoreDeltaUpdates and always skips delta packages. Squirrel can build
        /// the update from deltas unless this flag is set.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            progress?.Invoke(0);
            string releases;
            using (var reader = new StreamReader(await Open("RELEASES")))
                releases = await reader.ReadToEndAsync();
            var running = new ReleaseEntry(null, null, new SemanticVersion(Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0)));
            var newest = releases.Split('\n').Select(ReleaseEntry.ParseReleaseEntry)
                .Where(e => e != null && !e.IsDelta).OrderBy(e => e.Version).LastOrDefault();
            progress?.Invoke(100);
            var toApply = newest != null && newest.Version.CompareTo(running.Version) > 0 ? new List<ReleaseEntry> { newest } : new List<ReleaseEntry>();
            return new UpdateInfo(running, newest ?? running, toApply);
        }

        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            var releases = releasesToDownload.ToList();
            Directory.CreateDirectory(PackagesDirectory);
            progress?.Invoke(0);
            for (var i = 0; i < releases.Count; i++)
            {
                var target = Path.Combine(PackagesDirectory, releases[i].Filename);
                if (!IsIntact(target, releases[i]))
                {
                    using (var from = await Open(releases[i].Filename))
                    using (var to = File.Create(target))
                        await from.CopyToAsync(to);
                    if (!IsIntact(target, releases[i]))
                    {
                        File.Delete(target);
                        throw new InvalidDataException($"{releases[i].Filename} does not match the SHA1 that RELEASES gives for it.");
                    }
                }
                progress?.Invoke((i + 1) * 100 / releases.Count);
            }
            progress?.Invoke(100);
        }

        /// <summary>Brings the newest release's package in and unpacks it; null when the running version is the newest.</summary>
        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            var info = await CheckForUpdate(false, p => progress?.Invoke(p / 3));
            if (info.ReleasesToApply.Count == 0)
            {
                progress?.Invoke(100);
                return null;
            }
            await DownloadReleases(info.ReleasesToApply, p => progress?.Invoke(33 + p / 3));
            var release = info.ReleasesToApply.Last();
            var target = Path.Combine(_root, "app-" + release.Version);
            using (var package = ZipFile.OpenRead(Path.Combine(PackagesDirectory, release.Filename)))
            {
                foreach (var entry in package.Entries)
                {
                    // lib/<framework>/<path> holds the app's files; the rest is package metadata.
                    var parts = Uri.UnescapeDataString(entry.FullName).Split('/');
                    if (parts.Length < 3 || parts[0] != "lib" || entry.Name.Length == 0)
                        continue;
                    var file = Path.Combine(target, Path.Combine(parts.Skip(2).ToArray()));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    entry.ExtractToFile(file, true);
                }
            }
            progress?.Invoke(100);
            return release;
        }

        /// <summary>
        /// This stub writes .url Internet shortcut files, whereas Squirrel creates .lnk shortcuts.
        /// Anything that looks for a .lnk will therefore not find one here.
        /// </summary>
        public void CreateShortcutForThisExe()
        {
            var exe = Environment.ProcessPath;
            foreach (var shortcut in ShortcutPaths())
                File.WriteAllText(shortcut, $"[InternetShortcut]\r\nURL={new Uri(exe).AbsoluteUri}\r\nIconFile={exe}\r\nIconIndex=0\r\n");
        }

        public void RemoveShortcutForThisExe()
        {
            foreach (var shortcut in ShortcutPaths())
                File.Delete(shortcut);
        }

        public void Dispose() => _http?.Dispose();

        private static IEnumerable<string> ShortcutPaths() =>
            new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.Programs }
                .Select(Environment.GetFolderPath).Where(folder => folder.Length > 0 && Directory.Exists(folder))
                .Select(folder => Path.Combine(folder, Path.GetFileNameWithoutExtension(Environment.ProcessPath) + ".url"));

        private async Task<Stream> Open(string fileName)
        {
            if (Uri.TryCreate(_source, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return await (_http ??= new HttpClient()).GetStreamAsync(new Uri(new Uri(_source.TrimEnd('/') + "/"), fileName));
            return File.OpenRead(Path.Combine(uri != null && uri.IsFile ? uri.LocalPath : _source, fileName));
        }

        private static bool IsIntact(string path, ReleaseEntry release)
        {
            if (!File.Exists(path))
                return false;
            using (var stream = File.OpenRead(path))
                return Convert.ToHexString(SHA1.HashData(stream)).Equals(release.SHA1, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class UpdateInfo
    {
        internal UpdateInfo(ReleaseEntry currentlyInstalledVersion, ReleaseEntry futureReleaseEntry, List<ReleaseEntry> releasesToApply)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            FutureReleaseEntry = futureReleaseEntry;
            ReleasesToApply = releasesToApply;
        }

        public ReleaseEntry CurrentlyInstalledVersion { get; }
        public ReleaseEntry FutureReleaseEntry { get; }
        public List<ReleaseEntry> ReleasesToApply { get; }
    }

    public class ReleaseEntry
    {
        private static readonly Regex PackageName = new Regex(@"^.+?-(\d+(?:\.\d+)+(?:-[0-9A-Za-z.-]+?)??)(-full|-delta)?\.nupkg$", RegexOptions.IgnoreCase);

        internal ReleaseEntry(string sha1, string filename, SemanticVersion version, bool isDelta = false)
        {
            SHA1 = sha1;
            Filename = filename;
            Version = version;
            IsDelta = isDelta;
        }

        internal string SHA1 { get; }
        internal string Filename { get; }
        public SemanticVersion Version { get; }
        internal bool IsDelta { get; }

        /// <summary>One RELEASES line, or null when the line is not one.</summary>
        internal static ReleaseEntry ParseReleaseEntry(string line)
        {
            var parts = line.Trim().TrimStart('\uFEFF').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var name = parts.Length == 3 ? PackageName.Match(parts[1]) : Match.Empty;
            if (!name.Success || !long.TryParse(parts[2], out _))
                return null;
            return new ReleaseEntry(parts[0], parts[1], new SemanticVersion(name.Groups[1].Value),
                name.Groups[2].Value.Equals("-delta", StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SemanticVersion : IComparable<SemanticVersion>
    {
        private readonly string _text;

        internal SemanticVersion(string version)
        {
            var dash = version.IndexOf('-');
            var number = Version.Parse(dash < 0 ? version : version.Substring(0, dash));
            Version = new Version(number.Major, number.Minor, Math.Max(number.Build, 0), Math.Max(number.Revision, 0));
            SpecialVersion = dash < 0 ? string.Empty : version.Substring(dash + 1);
            _text = version;
        }

        internal SemanticVersion(Version version) : this(version.ToString()) { }

        public Version Version { get; }

        internal string SpecialVersion { get; }

        /// <summary>By number; a pre-release comes before its release.</summary>
        public int CompareTo(SemanticVersion other)
        {
            var byNumber = Version.CompareTo(other.Version);
            if (byNumber != 0)
                return byNumber;
            if (SpecialVersion.Length == 0 || other.SpecialVersion.Length == 0)
                return other.SpecialVersion.Length.CompareTo(0) - SpecialVersion.Length.CompareTo(0);
            return string.CompareOrdinal(SpecialVersion, other.SpecialVersion);
        }

        public override string ToString() => _text;
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the hook that the installer's arguments ask for ("--squirrel-install 1.2.3" and
        /// the like) and ends the process; returns at once on any other start.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppObsoleted = null, Action<Version> onAppUninstall = null)
        {
            var hooks = new Dictionary<string, Action<Version>>
            {
                ["--squirrel-install"] = onInitialInstall,
                ["--squirrel-updated"] = onAppUpdate,
                ["--squirrel-obsolete"] = onAppObsoleted,
                ["--squirrel-uninstall"] = onAppUninstall,
            };
            var args = Environment.GetCommandLineArgs();
            if (args.Length < 3 || !hooks.TryGetValue(args[1], out var hook))
                return;
            hook?.Invoke(new SemanticVersion(args[2]).Version);
            Environment.Exit(0);
        }
    }
}
