/*
 * Represents one optimizer input or output table as a bindable grid row, built either from a
 * pipe-delimited line or from a file-status record. The open-in-Excel and save-as commands both
 * call _ConvertTxtToCSV, which asks the parent view model to fetch the text file when it is
 * missing locally and then writes a CSV made of FieldHeader followed by the file's contents.
 * ResultType picks the OptIn or OptOut folders for both paths, and the scenario ID comes from the
 * parent at construction.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using CommunityToolkit.Mvvm.Input;

using RalraTia.Client.WPF.ViewModels;
using RalraTia.Excel;
using RalraTia.Model.Entities.Account;
using System.ComponentModel.DataAnnotations;

namespace RalraTia.Client.WPF.Models
{
	/// <summary>
	/// Unlike the lane-generation row, this one delegates fetching and detail display to its parent
	/// OptimizerViewModel.
	/// </summary>
	public class OptResult : ViewModelBase
	{
        private OptimizerViewModel _parent;
        public OptResult(OptimizerViewModel parent)
        {
            _parent = parent;
            ScenarioID = _parent.ScenarioId;
        }

        [Display(AutoGenerateField = false)]
        public OptResultTypes ResultType { get; set; }
        public string TableName { get; set; }
        public string Description { get; set; }
        public Int32 RecordCount { get; set; }
        public DateTime? LastRead { get; set; }

        [Display(AutoGenerateField = false)]
        public string FieldHeader { get; set; }

        [Display(AutoGenerateField = false)]
        public string FieldTypes { get; set; }

        [Display(AutoGenerateField = false)]
        public string Delimiter { get; set; }
    
        [Display(AutoGenerateField = false)]
        public string ScenarioID { get; private set; }

        /// <summary>
        /// For ScenarioID "7", TableName "Costs" and ResultType In this gives
        /// Data\7\OptIn\Costs.txt; any other ResultType uses OptOut; the result is empty when
        /// either part is missing.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string FilePath => !string.IsNullOrEmpty(ScenarioID) && !string.IsNullOrEmpty(TableName)
                    ? ResultType switch
        {
            OptResultTypes.In => Path.Combine("Data", ScenarioID, "OptIn", TableName + ".txt"),
            _ => Path.Combine("Data", ScenarioID, "OptOut", TableName + ".txt"),
        }
        : string.Empty;

        /// <summary>
        /// The folder order differs from FilePath: the same example gives
        /// .\..\Opt\OptIn\7\Costs.csv, with the scenario under the In or Out folder.
        /// </summary>
        [Display(AutoGenerateField = false)]
        public string CSVFilePath => !string.IsNullOrEmpty(ScenarioID) && !string.IsNullOrEmpty(TableName)
                    ? ResultType switch
        {
            OptResultTypes.In => Path.Combine(@".\..\Opt\OptIn", ScenarioID, TableName + ".csv"),
            _ => Path.Combine(@".\..\Opt\OptOut", ScenarioID, TableName + ".csv"),
        }
            : string.Empty;

        #region Rowstatus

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

        #endregion

        /// <summary>
        /// Rebuilds the CSV on every call from the local text file, fetching it through the parent
        /// only when it is absent.
        /// </summary>
        private void _ConvertTxtToCSV()
        {
            if (!File.Exists(FilePath))
            {
                _parent.FetchFiles(ResultType);
            }

            // Checked again because the fetch may not produce the file; in that case no CSV is
            // written and callers see it missing.
            if (File.Exists(FilePath))
            {
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                bool firstLine = true;
#pragma warning restore IDE0059 // Unnecessary assignment of a value

                using (StreamReader reader = new StreamReader(FilePath))
                {
                    // Creates the target folder and deletes any previous CSV before writing.
                    Directory.CreateDirectory(Path.GetDirectoryName(CSVFilePath));
                    if (File.Exists(CSVFilePath))
                    {
                        File.Delete(CSVFilePath);
                    }
                    using (StreamWriter writer = new StreamWriter(CSVFilePath))
                    {
                        // The body is copied as is after the header line, with no delimiter
                        // conversion.
                        string lines = reader.ReadToEnd();
                        if (firstLine)
                        {
                            writer.WriteLine(FieldHeader);
                            firstLine = false;
                        }
                        writer.Write(lines);
                        return;
                    }
                }
            }
        }

        private AsyncRelayCommand _CMDShowDetails;
        [Display(AutoGenerateField = false)]
        public AsyncRelayCommand CMDShowDetails
        {
            get
            {
                return _CMDShowDetails ?? (_CMDShowDetails = new AsyncRelayCommand(OnCMDShowDetails));
            }
        }

        /// <summary>
        /// Detail loading is left entirely to the parent view model, which receives this row.
        /// </summary>
        private async Task OnCMDShowDetails() => await _parent.LoadDetailView(this);

        private AsyncRelayCommand _CMDOpenInExcel;

        [Display(AutoGenerateField = false)]
        public AsyncRelayCommand CMDOpenInExcel => _CMDOpenInExcel ??= new AsyncRelayCommand(OnCMDOpenInExcel);

        private async Task OnCMDOpenInExcel()
        {
            IsRowBusy = true;
            try
            {
                _ConvertTxtToCSV();
                if (!string.IsNullOrEmpty(FieldTypes))
                {
                    XlsxConversion conv = new XlsxConversion();
                    conv.CreateDataTypeFromPostgres(FieldTypes.Split(Delimiter.ToCharArray()).ToList());
                    // The relative CSV path is resolved against the current directory here.
                    string outname = await conv.CSVToXlsx(CSVFilePath);
                    if (outname != null)
                    {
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
        /// The default file name comes from CSVFilePath, and the chosen target is overwritten if it
        /// exists.
        /// </summary>
        private void OnCMDSaveAs()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = "csv file (*.csv)|*.csv|All files(*.*)|*.*",
                RestoreDirectory = true,
                FileName = Path.GetFileName(CSVFilePath)
            };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                _ConvertTxtToCSV();
                if (File.Exists(CSVFilePath))
                {
                    File.Copy(CSVFilePath, saveFileDialog.FileName, true);
                }
                else
                {
                    MessageBox.Show("The file '" + Path.GetFileName(CSVFilePath) + "' is not available.", "File Not Found");
                }
            }
        }
  
  }

    #region extension methods

    public static class OptResultsExtension
	{
		/// <summary>
		/// Parse input into a vector result view
		/// </summary>
		public static void ParseFromLine(this OptResult vr, string input)
		{
			int count = 0;
			string[] lineSplit = input.Split('|');
			// Expects table name, description, record count and a last-read date, in that order;
			// unlike the lane-generation line, there is no leading ID.
			vr.TableName = lineSplit[count++];
			vr.Description = lineSplit[count++];        
			
            vr.RecordCount = Convert.ToInt32(lineSplit[count++]);
			// The fourth field must exist even when empty; an empty value leaves LastRead
			// unchanged, otherwise DateTime.Parse reads it with the current culture.
			if (!string.IsNullOrEmpty((lineSplit[count])))
			{
				vr.LastRead = DateTime.Parse(lineSplit[count]);
			}
		}

        /// <summary>
        /// Copies the record's header, types and delimiter, which the CSV export and Excel
        /// conversion need.
        /// </summary>
        public static void ParseFromFileStatus(this OptResult r, FileStatusRecord fileStat)
        {
            r.TableName = fileStat.DBObject;
            // A missing record count becomes 0.
            r.RecordCount = fileStat.RecordCount ?? 0;
            r.Description = fileStat.Description;

            r.FieldHeader = fileStat.Fields;
            r.FieldTypes = fileStat.FieldTypes;
            r.Delimiter = fileStat.Delimiter;

            // The stored time is marked as UTC whatever its kind, then converted to local time for
            // display.
            r.LastRead = DateTime.SpecifyKind(fileStat.LastUpdated, DateTimeKind.Utc).ToLocalTime();
        }
    }

	#endregion
}
