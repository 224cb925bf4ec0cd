/*
 * Represents one lane-generation result table as a bindable grid row and copies its data from
 * Azure blob storage to a local CSV on demand. A row is filled by ParseFromLine, which also reads
 * the local file's write time through UpdateFileStatus. The open-in-Excel and save-as commands
 * both go through _DownloadFile, which looks up the table's record in the file-status table and
 * fetches the blob only when nothing was downloaded yet or the record is newer than the local
 * copy. The scenario ID taken from the parent view model names both the blob container and the
 * local scenario folder.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using Azure.Core;
using CommunityToolkit.Mvvm.Input;

using RalraTia.Excel;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Model.Entities.Account;
using RalraTia.Client.WPF.Views;
using RalraTia.Client.WPF.ViewModels;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace RalraTia.Client.WPF.Models
{
    public class LaneGenResult : ViewModelBase
    {
        /// <summary>
        /// Kept only to read the scenario at construction time.
        /// </summary>
        private LaneGenViewModel _parent;
        /// <summary>
        /// Client for the file-status table; built once per row in the constructor and queried on
        /// every download attempt.
        /// </summary>
        FileStatusTable fileTable;

        /// <summary>
        /// The storage field initializer runs before this body, so storage already exists when its
        /// container name is set to the scenario ID.
        /// </summary>
        public LaneGenResult(LaneGenViewModel parent)
        {
            _parent = parent;
            ScenarioID = _parent.Scenario;
            storage.ContainerName = ScenarioID.ToString();

            // A token credential is used only when a table endpoint is also configured; otherwise
            // the connection string is the fallback.
            if (Config.Current.TokenCredential is TokenCredential pCredential && Config.Current.UserTableEndpoint is not null)
            {
                fileTable = new FileStatusTable(Config.Current.UserTableEndpoint, pCredential);
            }
            else
            {
                fileTable = new FileStatusTable(Config.Current.UserConnectionString);
            }
        }

        public int ID { get; set; }
        public string TableName { get; set; }
        public string Description { get; set; }
        public int TotalElements { get; set; }
        public bool Mappable { get; set; }

        [Display(AutoGenerateField = false)]
        public string ScenarioID { get; private set; }

        BlobStorage storage = new (Config.Current);

        /// <summary>
        /// Relative to the current directory; for ScenarioID "7" and TableName "Lanes" this gives
        /// .\..\LaneGen\7\Lanes.csv, and it is empty when either part is missing.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string FilePath => !String.IsNullOrEmpty(ScenarioID) && !String.IsNullOrEmpty(TableName)
            ? Path.Combine(@".\..\LaneGen", ScenarioID, TableName + ".csv")
            : String.Empty;

        public DateTime LastUpdated { get; set; }
        
        
        [Display(AutoGenerateField = false)]
        public string FieldTypes { get; set; }

        [Display(AutoGenerateField = false)]
        public string Delimiter { get; set; }
        
        /// <summary>
        /// Local write time of the downloaded CSV, or null when no local copy has been seen;
        /// compared against LastUpdated to decide whether to fetch again.
        /// </summary>
        private DateTime? _LastDownloaded;
        public DateTime? LastDownloaded
        {
            get { return _LastDownloaded; }
            set { _LastDownloaded = value; }
        }

        /// <summary>
        /// Raises a change notification only on a real change, so the UI's busy state is not
        /// re-rendered needlessly.
        /// </summary>
        private bool _IsRowBusy;
        [Display(AutoGenerateField = false)]
        public bool IsRowBusy
        {
            get { return _IsRowBusy; }
            set
            {
                if (value != _IsRowBusy)
                {
                    _IsRowBusy = value;
                    this.OnPropertyChanged(b => b.IsRowBusy);
                }
            }
        }


        /// <summary>
        /// Leaves LastDownloaded untouched when the file is absent, so a row with no local copy
        /// keeps null and will be downloaded on first use.
        /// </summary>
        public void UpdateFileStatus()
        {
            if (!String.IsNullOrEmpty(TableName) && File.Exists(FilePath))
            {
                LastDownloaded = File.GetLastWriteTime(FilePath);
            }
        }

        /// <summary>
        /// Header is not directly stored in the File-Status table.
        /// We fetch file status for filetype, filedesc, and lastUpdated,
        /// which will be used to update result
        /// </summary>
        private FileStatusRecord _GetFileStatus()
        {
            // Takes only the first record of the first result page for this table and scenario;
            // any further matches are ignored.
            var fileStats = fileTable.Query(t => t.DBObject == TableName && t.ScenarioID == ScenarioID).AsPages()
                .FirstOrDefault()?.Values.FirstOrDefault();
            if (fileStats != null)
            {
                LastUpdated = fileStats.LastUpdated.ToLocalTime();
                FieldTypes = fileStats.FieldTypes;
                Delimiter = fileStats.Delimiter;
            }
            else
            {
                // With no record, MinValue makes LastUpdated older than any download, and the null
                // FieldTypes stops the Excel conversion later.
                LastUpdated = DateTime.MinValue;
                FieldTypes = null;
                Delimiter = null;
            }
            return fileStats;
        }

        /// <summary>
        /// Builds the CSV header by splitting the pipe-delimited header, passing each name through
        /// ToCamelCase, turning underscores into spaces and joining the names with commas.
        /// </summary>
        string _ReadFields(string input) => input
            .Split('|')
            .Aggregate((current, next) => $"{current.ToCamelCase().Replace('_', ' ')},{next.ToCamelCase().Replace('_', ' ')}");

        /// <summary>
        /// Within scenario, table may be downloaded from Azure.
        /// Each file should be stored in a scenario folder
        /// Check if the lastupdated    
        /// </summary>
        private void _DownloadFile()
        {
            var fileStat = _GetFileStatus();

            // Both sides are local times: LastUpdated is converted with ToLocalTime and
            // LastDownloaded comes from File.GetLastWriteTime.
            if (LastDownloaded is null || LastUpdated > LastDownloaded)
            {
                if (fileStat is not null)
                {
                    // The blob path is the record's directory and file name joined with a forward
                    // slash.
                    var remoteFile = fileStat.Directory + "/" + fileStat.FileName;
                    if (storage.FileExists(remoteFile))
                    {
                        var firstLine = true;
                        using( StreamReader tmpFile = storage.GetFile(remoteFile))
                        {

                            // Creates the scenario folder if needed, then removes any stale copy
                            // before writing the new one.
                            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                            if (File.Exists(FilePath))
                            {
                                File.Delete(FilePath);
                            }
                            using StreamWriter writer = new (FilePath, false);
                            while (!tmpFile.EndOfStream)
                            {
                                string s = tmpFile.ReadLine();
                                // Only the first line is treated as the header and reformatted;
                                // all data lines keep their fields and just swap the pipe
                                // separator for a comma.
                                if (firstLine)
                                {
                                    writer.WriteLine(_ReadFields(s));
                                    firstLine = false;
                                }
                                else
                                {
                                    writer.WriteLine(s.Replace('|', ','));
                                }
                            }
                            return;
                        }
                    }
                }
            }
        }

        private RelayCommand _CMDShowDetails;

        [Display(AutoGenerateField = false)]
        public RelayCommand CMDShowDetails
        {
            get 
            {
                return _CMDShowDetails
                ?? (_CMDShowDetails = new RelayCommand(
                    () =>
                    {
                        // Each invocation opens a new, non-modal detail window for this row.
                        LaneGenDetailView drt = new (ScenarioID, this);
                        drt.Show();
                    }));
            }
        }

        private AsyncRelayCommand _CMDOpenInExcel;

        [Display(AutoGenerateField = false)]
        public AsyncRelayCommand CMDOpenInExcel => 
            _CMDOpenInExcel ??= new AsyncRelayCommand(OnCMDOpenInExcel);

        /// <summary>
        /// IsRowBusy is reset in the finally block, so the row is released even when the download
        /// or conversion throws.
        /// </summary>
        private async Task OnCMDOpenInExcel()
        {
            IsRowBusy = true;
            try
            {
                _DownloadFile();
                if (!String.IsNullOrEmpty(FieldTypes))
                {
                    XlsxConversion conv = new();
                    // The type list is split on each character of Delimiter, then used to type the
                    // spreadsheet columns.
                    conv.CreateDataTypeFromPostgres(FieldTypes.Split(Delimiter.ToCharArray()).ToList());
                    // The relative FilePath is anchored to the application's base directory before
                    // conversion.
                    string outname = await conv.CSVToXlsx(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FilePath));
                    if (outname != null)
                    {
                        // Opens the resulting workbook with its associated program through the
                        // shell.
                        Process.Start(new ProcessStartInfo(outname) { UseShellExecute = true });
                    }
                }
            }
            finally
            {
                IsRowBusy = false;
            }
        }

        private RelayCommand _CMDSaveAs;

        [Display(AutoGenerateField = false)]
        public RelayCommand CMDSaveAs
        {
            get
            {
                return _CMDSaveAs ?? (_CMDSaveAs = new RelayCommand(OnCMDSaveAs));
            }
        }

        /// <summary>
        /// The download runs only after the user confirms a target, and an existing file at that
        /// target is overwritten.
        /// </summary>
        private void OnCMDSaveAs()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = "csv file (*.csv)|*.csv|All files(*.*)|*.*",
                RestoreDirectory = true,
                FileName = Path.GetFileName(FilePath)
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                _DownloadFile();
                if (File.Exists(FilePath))
                {
                    File.Copy(FilePath, saveFileDialog.FileName, true);
                }
                else
                {
                    MessageBox.Show("The file '" + Path.GetFileName(FilePath) + "' is not available.", "File Not Found");
                }
            }
        }
    }

    #region extension methods
    /// <summary>
    /// Fills a LaneGenResult from one pipe-delimited line of ID, table name, description and
    /// element count.
    /// </summary>
    public static class LaneGenResultExtension
    {
        /// <summary>
        /// Parse input into a vector result view
        /// </summary>
        public static void ParseFromLine(this LaneGenResult vr, String input)
        {
            // For "3|Lanes|Lane table|120" this sets ID 3, TableName "Lanes", Description "Lane
            // table" and TotalElements 120; extra fields are ignored, fewer than four throw, and
            // non-numeric counts fail in Convert.ToInt32.
            int count = 0;
            string[] lineSplit = input.Split('|');
            vr.ID = Convert.ToInt32(lineSplit[count++]);
            vr.TableName = lineSplit[count++];
            vr.Description = lineSplit[count++];
            vr.TotalElements = Convert.ToInt32(lineSplit[count++]);
            // Must come after TableName is set, because the local file path depends on it.
            vr.UpdateFileStatus();
        }
    }
    #endregion
}
