/*
 * Keeps a local disk cache of scenario files held in blob storage, and tracks their status records
 * from a table. LoadFileStatusRecords reads the records into Files and ZipFiles and links each
 * file to the zip that contains it. Downloads run in one of two ways: CacheFile and CacheReports
 * download at once, while QueueCacheFile hands files to a BackgroundWorker that takes one file per
 * run and checks the queue again when the run completes. A zip download is extracted next to the
 * zip and marks its children as downloaded. Current lazily creates one shared instance, and its
 * constructor makes sure the cache directory from settings exists.
 */
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace RalraTia.Client.WPF.Models
{
    public class FileCacheManager
    {
        private bool initialized = false;
        private bool queueProcessing = false;
        /// <summary>
        /// Read from settings when the instance is built; the constructor then validates it, so an
        /// empty setting makes construction throw.
        /// </summary>
        private string baseDirectory = ViewModelLocator.SettingsViewModel.CacheDirectory;

        private static Model.IModerator? _myModerator = null;
        private static Microsoft.Extensions.Logging.ILogger? _logger = null;
        private IConfig? config = null;
        private FileStatusTable? _fs = null;

        private static FileCacheManager? current = null;
        private readonly object syncObj = new object();
        /// <summary>
        /// Shared by callers of QueueCacheFile and the worker thread, so every Enqueue and Dequeue
        /// happens under syncObj.
        /// </summary>
        private Queue<FileStatusDisplay?> requestedFiles = new Queue<FileStatusDisplay?>();
        /// <summary>
        /// A single worker means that at most one queued download runs at a time; queueProcessing
        /// guards RunWorkerAsync, which throws if it is called while the worker is still busy.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Subscribes to moderator messages, validates the cache directory (throwing if it is empty
        /// or can't be created) and wires the worker events before the instance is used.
        /// </summary>
        public FileCacheManager()
        {
            if (!initialized)
            {
                MyModerator.StatusUpdateMessage += MyModerator_StatusUpdateMessage;
                validateBaseDir();
                worker.DoWork += Worker_DoWork;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                initialized = true;
            }
        }

        /// <summary>
        /// Raised after each DoWork finishes. The flag must be cleared before ProcessQueue, or the
        /// next queued file would never start; this drains the queue one file per worker run.
        /// </summary>
        private void Worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            queueProcessing = false;
            ProcessQueue();
        }

        /// <summary>
        /// Takes exactly one file per run. Wait blocks the worker thread until the download ends,
        /// so RunWorkerCompleted fires only after the file is finished; a failed download returns
        /// false rather than throwing, and that result is dropped here.
        /// </summary>
        private void Worker_DoWork(object? sender, DoWorkEventArgs e)
        {
            FileStatusDisplay? file;
            lock (syncObj)
            {
                file = requestedFiles.Dequeue();
            }

            if (file != null)
            {
                DownloadFile(file).Wait();
            }
        }

        /// <summary>
        /// The second Exists check catches the case where CreateDirectory returned but the
        /// directory still isn't there. Called on construction, on every BaseDirectory change and
        /// after ClearCacheDir.
        /// </summary>
        private void validateBaseDir()
        {
            if (string.IsNullOrEmpty(BaseDirectory))
            {
                throw new Exception("BaseDirectory is not set.");
            }
            if (Directory.Exists(BaseDirectory) == false)
            {
                Directory.CreateDirectory(BaseDirectory);
            }
            if (Directory.Exists(BaseDirectory) == false)
            {
                throw new Exception($"Unable to create Base Cache Directory '{BaseDirectory}' for FileCacheManager");
            }
        }

        /// <summary>
        /// Lazily created shared instance; the first access runs the constructor, which can throw
        /// if the cache directory is invalid.
        /// </summary>
        public static FileCacheManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new FileCacheManager();
                }
                return current;
            }
        }

        public static Model.IModerator MyModerator
        {
            get
            {
                if(_myModerator == null)
                {
                    _myModerator = Model.Moderator.Current;
                }
                return _myModerator;
            }
        }

        private static Microsoft.Extensions.Logging.ILogger Logger
        {
            get
            {
                if(_logger == null)
                {
                    _logger = MyLoggerFactory.LogFactory.CreateLogger("FileCacheManager");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Falls back to Core.Config.Current until a config is assigned; assigning null makes the
        /// next get fall back again.
        /// </summary>
        internal IConfig MyConfig
        {
            get
            {
                if(config == null)
                {
                    config = Core.Config.Current;
                }
                return config;
            }
            set
            {
                if(value != config)
                {
                    config = value;
                }
            }
        }

        /// <summary>
        /// Built on first use: a token credential in the config selects endpoint-plus-token access,
        /// otherwise the connection string is used. Once created, it is kept even if MyConfig
        /// changes later.
        /// </summary>
        private FileStatusTable fs
        {
            get
            {
                if(_fs == null)
                {
                    if(MyConfig.TokenCredential is Azure.Core.TokenCredential token)
                    {
                        _fs = new FileStatusTable(MyConfig.UserTableEndpoint, token);
                    }
                    else
                    {
                        _fs = new FileStatusTable(MyConfig.UserConnectionString);
                    }
                }
                return _fs;
            }
        }

        public string BaseDirectory
        {
            get { return baseDirectory; }
            // Changing the path creates the new directory at once, and throws if the value is
            // empty.
            set
            {
                if (value != baseDirectory)
                {
                    baseDirectory = value;
                    validateBaseDir();
                }
            }
        }

        /// <summary>
        /// Files holds non-zip records and ZipFiles holds zip records; entries in Files point to
        /// their zip through SetParent.
        /// </summary>
        public SmartCollection<FileStatusDisplay> Files { get; set; } = new SmartCollection<FileStatusDisplay>();
        public SmartCollection<FileStatusDisplay> ZipFiles { get; set; } = new SmartCollection<FileStatusDisplay>();

        /// <summary>
        /// Called to add the passed filename to the list of files to download if newer than cached copy
        /// </summary>
        /// <param name="file">Filename to check/download</param>
        public void QueueCacheFile(FileStatusDisplay? file)
        {
            // Reset so that FreshlyDownloaded becomes true again only when this download succeeds.
            file.FreshlyDownloaded = false;
            lock (syncObj)
            {
                requestedFiles.Enqueue(file);
            }
            // Starts the worker if it is idle; otherwise Worker_RunWorkerCompleted picks up this
            // file after the current run.
            ProcessQueue();
        }

        /// <summary>
        /// Called to immediately cache a file
        /// </summary>
        /// <param name="file">Filename to check/download</param>
        public async Task<bool> CacheFile(FileStatusDisplay? file)
        {
            // Runs on the caller and bypasses the queue, so it can overlap a queued download on
            // the worker.
            return await DownloadFile(file);
        }

        private void ProcessQueue()
        {
            if (!queueProcessing && requestedFiles.Any())
            {
                queueProcessing = true;
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Returns true without downloading when the copy is current; returns false on any failure.
        /// Example: LastDownloaded 10:00, LastUpdated 09:00 and a matching checksum skip the
        /// download, but equal times download again because the comparison is strict.
        /// </summary>
        private async Task<bool> DownloadFile(FileStatusDisplay? file)
        {
            // last downloaded and last updated are up to date and the checksum is a match
            if (file.LastDownloaded != null && file.LastUpdated < file.LastDownloaded && file.CheckSumMatches())
                return true;

            file.FileDownloading = true;
            file.BusyMessage = "Loading...";

            // if this is a child file and somehow not downloaded, recurse to parent
            if (file.Parent != null)
            {
                // A child's content comes only from extracting its parent zip, so the parent is
                // downloaded instead and its result is returned.
                bool x = await DownloadFile(file.Parent);
                file.FileDownloading = false;
                return x;
            }
            try
            {
                // Each scenario has its own container, and the blob at CloudPath is written to the
                // local FilePath.
                BlobStorage storage = new BlobStorage(MyConfig)
                {
                    ContainerName = file.ScenarioID
                };
                await storage.DownloadFileAsync(file.CloudPath, file.FilePath, true);
                file.UpdateFileStatus(true);
                file.FreshlyDownloaded = true;
                if (file.IsZip)
                {
                    // Entries are extracted into the folder that holds the zip, keeping their
                    // paths inside the archive.
                    string? destination = Path.GetDirectoryName(file.FilePath);
                    using (ZipArchive zip = ZipFile.OpenRead(file.FilePath))
                    {
                        // Entries with an empty Name are directory entries and are skipped.
                        // Existing files are deleted first because ExtractToDirectory without an
                        // overwrite flag throws when a target file exists.
                        foreach (ZipArchiveEntry entry in zip.Entries.Where(t => string.IsNullOrEmpty(t.Name) == false))
                        {
                            string fullpath = Path.Combine(destination, entry.FullName);
                            if (File.Exists(fullpath))
                            {
                                File.Delete(fullpath);
                            }
                        }
                    }
                    ZipFile.ExtractToDirectory(file.FilePath, destination);
                    // Extraction has just rewritten every child file, so each one is marked as
                    // current without a download of its own.
                    foreach (var child in file.Children)
                    {
                        child.UpdateFileStatus(true);
                        child.FreshlyDownloaded = true;
                    }
                }
                file.FileDownloading = false;
                return true;
            }
            catch
            {
                // Any exception from download or extraction is turned into false, and the busy
                // flag is cleared.
                file.FileDownloading = false;
                return false;
            }
        }

        /// <summary>
        /// Runs on the thread pool and has three modes: no scenario clears both lists and reloads
        /// every record; a scenario alone replaces that scenario's records; a scenario with a stage
        /// removes all of that scenario's records but reloads only those whose RelatedTask equals
        /// the stage's enum name.
        /// </summary>
        public async Task LoadFileStatusRecords(string? scenarioID = null, StatusStage? stage = null)
        {
            await Task.Run(() =>
            {
                // Change notifications are suspended during the rebuild and resumed in finally, so
                // an exception can't leave them suspended.
                ZipFiles.SuspendCollectionChangeNotification();
                Files.SuspendCollectionChangeNotification();
                try
                {
                    if (string.IsNullOrEmpty(scenarioID))
                    {
                        // get all the records
                        Files.Clear();
                        ZipFiles.Clear();
                        // Query fetches results page by page; the filter t => true takes every
                        // record.
                        foreach (var page in fs.Query(t => true).AsPages())
                        {
                            foreach (FileStatusRecord record in page.Values)
                            {
                                if (record.IsZipFile)
                                {
                                    ZipFiles.Add(new FileStatusDisplay(record, this));
                                }
                                else
                                {
                                    Files.Add(new FileStatusDisplay(record, this));
                                }
                            }
                        }
                    }
                    else
                    {
                        if (!stage.HasValue)
                        {
                            // delete the cached records for this scenario
                            DeleteScenarioRecords(scenarioID);
                            // get all the records for this scenario
                            foreach (var page in fs.Query(t => t.ScenarioID == scenarioID).AsPages())
                            {
                                foreach (FileStatusRecord record in page.Values)
                                {
                                    if (record.IsZipFile)
                                    {
                                        ZipFiles.Add(new FileStatusDisplay(record, this));
                                    }
                                    else
                                    {
                                        Files.Add(new FileStatusDisplay(record, this));
                                    }
                                }
                            }
                        }
                        else
                        {
                            DeleteScenarioRecords(scenarioID);
                            foreach (var page in fs.Query(t => t.ScenarioID == scenarioID && t.RelatedTask == stage.ToString()).AsPages())
                            {
                                foreach (FileStatusRecord record in page.Values)
                                {
                                    if (record.IsZipFile)
                                    {
                                        ZipFiles.Add(new FileStatusDisplay(record, this));
                                    }
                                    else
                                    {
                                        Files.Add(new FileStatusDisplay(record, this));
                                    }
                                }
                            }
                        }
                    }
                    // organize by files by zip file
                    foreach (var item in Files.Where(t => !string.IsNullOrEmpty(t.ContainingFile)))
                    {
                        // Parents are matched by file name and scenario; with no match,
                        // FirstOrDefault passes null. Links are rebuilt for every file in the
                        // list, including files kept from earlier loads.
                        item.SetParent(ZipFiles.Where(t => t.FileName == item.ContainingFile && t.ScenarioID == item.ScenarioID).FirstOrDefault());
                    }
                }
                finally
                {
                    Files.ResumeCollectionChangeNotification(true);
                    ZipFiles.ResumeCollectionChangeNotification(true);
                }
            });
        }

        /// <summary>
        /// Matches are copied to a list first because removing from a collection while a LINQ query
        /// is enumerating it would throw.
        /// </summary>
        private void DeleteScenarioRecords(string? scenarioID)
        {
            List<FileStatusDisplay> list = new List<FileStatusDisplay>();
            list.AddRange(Files.Where(t => t.ScenarioID == scenarioID));
            foreach (var record in list)
            {
                Files.Remove(record);
            }

            list.Clear();
            list.Clear();
            list.AddRange(ZipFiles.Where(t => t.ScenarioID == scenarioID));
            foreach (var record in list)
            {
                ZipFiles.Remove(record);
            }
        }

        public void ClearCacheDir()
        {
            // Deletes the whole directory tree; validateBaseDir then recreates it empty.
            Directory.Delete(baseDirectory, true);
            validateBaseDir();
            Logger.LogInformation("Cleared cache Directory '{0}'", baseDirectory);
        }

        private void MyModerator_StatusUpdateMessage(object? sender, Model.StatusUpdateMessage e)
        {
        }

        /// <summary>
        /// Checks for available zipped reports and caches them immediately
        /// </summary>
        public async Task CacheReports()
        {
            // Downloads report zips one after another; each await finishes before the next starts,
            // and failures are not reported to the caller.
            foreach (var item in ZipFiles.Where(t => t.Directory == "Report" && t.IsZip))
            {
                await DownloadFile(item);
            }
        }

        /// <summary>
        /// Checks for available zipped reports and caches them immediately
        /// </summary>
        public async Task CacheReports(string scenarioID)
        {
            // Same as the overload above, but limited to one scenario's reports.
            foreach (var item in ZipFiles.Where(t => t.ScenarioID == scenarioID && t.Directory == "Report" && t.IsZip))
            {
                await DownloadFile(item);
            }
        }
    }
}
