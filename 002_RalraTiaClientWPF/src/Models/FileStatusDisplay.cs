/*
 * Wraps one file record for display and tracks whether a current local copy of the file exists.
 * The local path is built from a cache base directory, the scenario ID and the record's directory.
 * LastDownloaded is the freshness signal: UpdateFileStatus sets it to the file's write time, or
 * sets it to null when the file is an empty zip or its MD5 differs from the cloud checksum. The
 * MD5 is computed lazily and cached until LastDownloaded changes. Child entries copy their
 * parent's LastDownloaded instead of checking disk. Three lazily created commands download the
 * file through the cache manager and then show it in a detail view, open it in Excel, or copy it
 * to a path the user picks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Views;
using RalraTia.Core.Azure;
using RalraTia.Excel;
using RalraTia.Logging;
using RalraTia.Model.Entities.Account;

namespace RalraTia.Client.WPF.Models
{
    public class FileStatusDisplay : ViewModelBase
    {
        /// <summary>
        /// Used only in the constructor to choose the base directory for FilePath.
        /// </summary>
        private FileCacheManager fileCacheManager;

        /// <summary>
        /// Used for an entry without a record; with FileName still null, UpdateFileStatus leaves
        /// LastDownloaded at null.
        /// </summary>
        public FileStatusDisplay(FileCacheManager parentCacheManager)
        {
            fileCacheManager = parentCacheManager;
            UpdateFileStatus(false);
        }

        public FileStatusDisplay(FileStatusRecord fs, FileCacheManager parentCacheManager)
        {
            fileCacheManager = parentCacheManager;
            this.DBObject = fs.DBObject;
            this.Delimiter = fs.Delimiter;
            this.Description = fs.Description;
            this.Directory = fs.Directory;
            this.Extension = fs.Extension;
            this.Fields = fs.Fields;
            this.FieldTypes = fs.FieldTypes;
            this.SourceType = fs.SourceType;
            this.FileName = fs.FileName;
            this.RecordCount = fs.RecordCount;
            this.ValidateInstructions = fs.ValidateInstructions;
            this.RelatedTask = fs.RelatedTask;
            // Stored in local time for display.
            this.LastUpdated = fs.LastUpdated.ToLocalTime();
            this.ScenarioID = fs.ScenarioID;
            this.ContainingFile = fs.ContainingFile;
            this.IsZip = fs.IsZipFile;
            this.CloudCheckSum = fs.CheckSum;
            // Forward slashes are turned into backslashes so the cloud directory maps onto a
            // Windows path. Example: base "C:\Cache", ScenarioID "s1", Directory "out/run",
            // FileName "a.csv" gives "C:\Cache\s1\out\run\a.csv". Without a cache manager, the
            // settings cache directory is used as the base.
            if (fileCacheManager != null)
            { this.FilePath = System.IO.Path.Combine(fileCacheManager.BaseDirectory, this.ScenarioID, this.Directory.Replace('/', '\\'), this.FileName); }
            else
            { this.FilePath = System.IO.Path.Combine(ViewModelLocator.SettingsViewModel.CacheDirectory, this.ScenarioID, this.Directory.Replace('/', '\\'), this.FileName); }
            // Checks the disk right away so LastDownloaded reflects any copy already in the cache.
            UpdateFileStatus(false);
        }

        ILogger _logger;
        
		[Display(AutoGenerateField = false)]
        public string SourceType { get; set; }

        private ILogger Logger
        {
            get
            {
                // Created on first use and named after the runtime type.
                if (_logger == null) { _logger = MyLoggerFactory.CreateLogger(GetType().Name); }
                return _logger;
            }
        }

        bool _FileDownloading;

        /// <summary>
        /// Busy flag for the UI; OnCMDOpenInExcel sets it during download and conversion and clears
        /// it in a finally block.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool FileDownloading
        {
            get { return _FileDownloading; }
            set
            {
                if (value != _FileDownloading)
                {
                    _FileDownloading = value;
                    this.OnPropertyChanged(b => b.FileDownloading);
                }
            }
        }

        string _BusyMessage = "Loading...";

        [Display(AutoGenerateField = false)]
        public string BusyMessage
        {
            get { return _BusyMessage; }
            set
            {
                if (value != _BusyMessage)
                {
                    _BusyMessage = value;
                    this.OnPropertyChanged(b => b.BusyMessage);
                }
            }
        }


        public string FileName { get; set; }

        public int? RecordCount { get; set; }

        public string Description { get; set; }

        [Display(AutoGenerateField = false)]
        public string Fields { get; set; }

        [Display(AutoGenerateField = false)]
        public string FieldTypes { get; set; }

        [Display(AutoGenerateField = false)]
        public string Delimiter { get; set; }

        /// <summary>
        /// Cached Base64 MD5 of the local file; empty means not yet computed, or cleared by
        /// UpdateFileStatus(true) or a change to LastDownloaded.
        /// </summary>
        private string _localCheckSum = string.Empty;
        [Display(AutoGenerateField = false)]
        public string Extension { get; set; }

        /// <summary>
        /// Case-insensitive match on xls or xlsx, with or without the leading dot, so ".XLSX" and
        /// "xls" both count.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public bool IsExcelFile
        {
            get {
                var ext = Extension.ToLower();
                if ( ext == ".xlsx" || ext == "xlsx" || ext == "xls" || ext == ".xls")
                { return true; }
                    return false; 
                }
        }

        [Display(AutoGenerateField = false)]
        public string ValidateInstructions { get; set; }

        [Display(AutoGenerateField = false)]
        public string RelatedTask { get; set; }

        [Display(AutoGenerateField = false)]
        public string DBObject { get; set; }

        [Display(AutoGenerateField = false)]
        public FileStatusDisplay Parent { get; private set; }

        [Display(AutoGenerateField = false)]
        public string CloudCheckSum { get; set; }

        [Display(AutoGenerateField = false)]
        public bool FreshlyDownloaded { get; set; }

        /// <summary>
        /// Computes an MD5 of the file once and caches it as Base64. If the file is missing or
        /// reading fails, the value stays empty and is tried again on the next read.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string LocalCheckSum
        {
            get
            {
                if (string.IsNullOrEmpty(_localCheckSum))
                {
                    try
                    {
                        if (File.Exists(this.FilePath))
                        {
                            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                            {
                                using (var stream = System.IO.File.OpenRead(this.FilePath))
                                { _localCheckSum = Convert.ToBase64String(md5.ComputeHash(stream)); }
                            }
                        }
                    }
                    catch { }
                }
                return _localCheckSum; 
            }
        }

        /// <summary>
        /// An empty cloud checksum counts as a match, so such files are never marked stale by
        /// checksum; otherwise the Base64 MD5 strings must be equal.
        /// </summary>
        public bool CheckSumMatches()
        {
            if (string.IsNullOrEmpty(this.CloudCheckSum))  { return true;}
            return LocalCheckSum == CloudCheckSum;
        }

        /// <summary>
        /// Links this entry under the parent without adding it twice, then takes the parent's
        /// download state through UpdateFileStatus. A null parent is ignored.
        /// </summary>
        public void SetParent(FileStatusDisplay parent)
        {
            if (parent == null) { return; }
            this.Parent = parent;
            if (!this.Parent.Children.Contains(this)) { this.Parent.Children.Add(this); }
            UpdateFileStatus(false);
        }

        List<FileStatusDisplay> _Children = new List<FileStatusDisplay>();
        [Display(AutoGenerateField = false)]
        public List<FileStatusDisplay> Children
        {
            get { return _Children; }
            set
            {
                if (value != _Children)
                {
                    _Children = value;
                }
            }
        }

        [Display(AutoGenerateField = false)]
        public string Directory { get; set; }

        private DateTime? _LastDownloaded;

        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Null means no usable local copy. Any change also clears the cached checksum, so the next
        /// LocalCheckSum read rehashes the file.
        /// </summary>
        public DateTime? LastDownloaded
        {
            get { return _LastDownloaded; }
            set
            {
                if (value != _LastDownloaded)
                {
                    _LastDownloaded = value;
                    _localCheckSum = string.Empty;
                    this.OnPropertyChanged(b => b.LastDownloaded);
                }
            }
        }

        [Display(AutoGenerateField = false)]
        public string ContainingFile { get; set; }

        [Display(AutoGenerateField = false)]
        public bool IsZip { get; set; }

        [Display(AutoGenerateField = false)]
        public string ScenarioID { get; set; }

        [Display(AutoGenerateField = false)]
        public string FilePath { get; set; }

        /// <summary>
        /// Cloud-style path with forward slashes, e.g. Directory "out/run" and FileName "a.csv"
        /// give "out/run/a.csv".
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string CloudPath { get => Directory + "/" + FileName; }

        /// <summary>
        /// Works out LastDownloaded. A child copies its parent and stops. A missing file name or
        /// missing file leaves the value unchanged. A zero-length .zip or a checksum mismatch sets
        /// it to null. Otherwise it takes the file's last write time. Setting that time clears the
        /// cached checksum again.
        /// </summary>
        public void UpdateFileStatus(bool refreshCheckSum = false)
        {
            if (refreshCheckSum) { _localCheckSum = string.Empty; }
            if (this.Parent != null)
            {
                this.LastDownloaded = this.Parent.LastDownloaded;
                return;
            }
            if (!string.IsNullOrEmpty(this.FileName))
            {
                if (File.Exists(this.FilePath))
                {
                    // Have a zip with ZERO length, so probably crahsed in the midlle of a transfer
                    if (Path.GetExtension(this.FileName) == ".zip" && (new FileInfo(this.FilePath).Length == 0))
                    {
                        this.LastDownloaded = null;
                        return;
                    }
                    // Checksum difference, so download a new copy
                    if (!CheckSumMatches())
                    {
                        this.LastDownloaded = null;
                        return;
                    }
                    this.LastDownloaded = File.GetLastWriteTime(this.FilePath);
                }
            }
        }

        public async Task DownloadFile()
        {
            // Delegates to FileCacheManager.Current.CacheFile for this entry and waits for it.
            await FileCacheManager.Current.CacheFile(this);
        }

        AsyncRelayCommand _CMDViewDetails;

        [Display(AutoGenerateField = false)]
        public AsyncRelayCommand CMDViewDetails { get => _CMDViewDetails ?? (_CMDViewDetails = new AsyncRelayCommand(OnCMDViewDetails)); }
        /// <summary>
        /// Makes sure the file is cached, then shows the detail window and only then loads the
        /// local file into it.
        /// </summary>
        private async Task OnCMDViewDetails()
        {
            await DownloadFile();
            var docView = new DetailView(ScenarioID);
            docView.ViewModel.Title = this.FileName;
            docView.Show();
            docView.LoadFromLocalFile(this.FilePath);
        }

        AsyncRelayCommand _CMDOpenInExcel;

        [Display(AutoGenerateField = false)]
        public AsyncRelayCommand CMDOpenInExcel { get => _CMDOpenInExcel ?? (_CMDOpenInExcel = new AsyncRelayCommand(OnCMDOpenInExcel)); }

        /// <summary>
        /// Excel files are opened with the shell's default handler. Other files are opened only
        /// when FieldTypes is set: they are converted from CSV to an Excel file that is opened if
        /// the converter returns a path. Any other file is downloaded but not opened.
        /// </summary>
        private async Task OnCMDOpenInExcel()
        {
            FileDownloading = true;
            try
            {
                await DownloadFile();
                if (IsExcelFile)
                {
                    Process.Start(new ProcessStartInfo(this.FilePath) { UseShellExecute = true });
                }
                else if (!string.IsNullOrEmpty(this.FieldTypes))
                {
                    FileDownloading = true;
                    BusyMessage = "Converting";
                    var converter = new XlsxConversion();
                    // Every character in Delimiter acts as a separator when splitting the field
                    // type list.
                    converter.CreateDataTypeFromPostgres(this.FieldTypes.Split(this.Delimiter.ToCharArray()).ToList());
                    var exp = await converter.CSVToXlsxStream(this.FilePath, null);
                    if (exp != null) { Process.Start(new ProcessStartInfo(exp) { UseShellExecute = true }); }
                }
            }
            finally
            {
                FileDownloading = false;
            }
        }

        AsyncRelayCommand _CMDSaveAs;

        [Display(AutoGenerateField = false)]
        public AsyncRelayCommand CMDSaveAs { get => _CMDSaveAs ?? (_CMDSaveAs = new AsyncRelayCommand(OnCMDSaveAs)); }

        private async Task OnCMDSaveAs()
        {
            // The dialog comes before the download, so cancelling it downloads nothing.
            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "csv file (*.csv)|*.csv|All files(*.*)|*.*";
            dialog.RestoreDirectory = true;
            dialog.FileName = this.FileName;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                await DownloadFile();
                if (File.Exists(this.FilePath))
                {
                    // Overwrites an existing file at the chosen location.
                    File.Copy(this.FilePath, dialog.FileName, true);
                }
                else
                {
                    MessageBox.Show("The file '" + this.FileName + "' is not available.", "File Not Found");
                }
            }
        }
    }
}
