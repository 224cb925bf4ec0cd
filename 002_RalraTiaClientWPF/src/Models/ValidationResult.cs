/*
 * One validation result row. ParseFromFile fills it from a pipe-separated line. Its commands
 * download the matching blob to a local CSV and then show details, open the file in Excel or copy
 * it elsewhere. Freshness compares LastUpdated, read from the file status table by _GetFileStatus,
 * with LastDownloaded, the local file's write time set by UpdateFileStatus. The scenario ID, and
 * with it the blob container and local path, comes from the parent view model.
 */
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Client.WPF.Views;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Excel;
using RalraTia.Model.Entities.Account;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.Input;

namespace RalraTia.Client.WPF.Models
{
	public class ValidationResult : ViewModelBase
	{
		private ValidationViewModel _parent;
		private FileStatusTable fileTable;
		private BlobStorage storage = new BlobStorage(Config.Current);

		public ValidationResult(ValidationViewModel parent)
		{
			// Without a parent, ScenarioID stays null, the container name is never set and
			// FilePath is empty.
			if (parent != null)
			{
				_parent = parent;
				ScenarioID = _parent.ScenarioID;
				storage.ContainerName = ScenarioID.ToString();
			}
			fileTable = new FileStatusTable(Config.Current.UserConnectionString);
			var cred = Config.Current.TokenCredential as Azure.Core.TokenCredential;
			if (cred != null)
			{
				// When a credential is configured, this replaces the table built from the
				// connection string.
				fileTable = new FileStatusTable(Config.Current.UserTableEndpoint, cred);
			}
		}
		public int ID { get; set; }
		public string TableName { get; set; }
		public string Description { get; set; }
		public int TotalElements { get; set; }
		public string ValidationStage { get; set; }
		public bool Mappable { get; set; }
		public string MiMapChoiceKey { get; set; }
		public string MpMapChoiceKey { get; set; }

		//File location data
		[Display(AutoGenerateField = false)]
		public string FieldTypes { get; set; }
		[Display(AutoGenerateField = false)]
		public string Delimiter { get; set; }
		[Display(AutoGenerateField = false)]
		public string ValLevel { get; set; }
		[Display(AutoGenerateField = false)]
		public string ScenarioID { get; private set; } //Assigned in the constructor
		[Display(AutoGenerateField = false)]
		public string FilePath
		{
			get
			{
				// For example, ValLevel "L1", ScenarioID "42" and TableName "Parts" give
				// .\..\Validations\L1\42\Parts.csv, relative to the current directory.
				if (!string.IsNullOrEmpty(ScenarioID) && !string.IsNullOrEmpty(TableName))
				{
					return Path.Combine(".\\..\\Validations", ValLevel, ScenarioID, TableName + ".csv");
				}
				else
				{
					return string.Empty;
				}
			}
		}

		public DateTime LastUpdated { get; set; }
		private DateTime? _LastDownloaded;
		public DateTime? LastDownloaded
		{
			get { return _LastDownloaded; }
			set { _LastDownloaded = value; }
		}

		private bool _IsRowBusy;
		[Display(AutoGenerateField = false)]
		public bool IsRowBusy
		{
			get
			{
				return _IsRowBusy;
			}
			set
			{
				if (value != _IsRowBusy)
				{
					_IsRowBusy = value;
					this.OnPropertyChanged(b => b.IsRowBusy);
				}
			}
		}

		private void _DownloadFile()
		{
			FileStatusRecord fs = _GetFileStatus();

			// A null LastDownloaded means the file was never downloaded. Otherwise the file is
			// copied again only when the status record is newer than the local copy.
			if ((LastDownloaded == null) || (LastUpdated > LastDownloaded))
			{
				if (fs != null)
				{
					var filePath = fs.Directory + "/" + fs.FileName;
					if (storage.FileExists(filePath))
					{
						using (StreamReader sr = storage.GetFile(filePath))
						{
							Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
							if (File.Exists(FilePath))
							{
								File.Delete(FilePath);
							}
							using (StreamWriter sw = new StreamWriter(FilePath, false))
							{
								bool isFirst = true;
								while (!sr.EndOfStream)
								{
									var row = sr.ReadLine();
									// Only the header row is renamed through _ReadFields. Data
									// rows only have each pipe replaced by a comma.
									if (isFirst)
									{
										//transform row

										string output = _ReadFields(row);
										sw.WriteLine(output);
										isFirst = false;
									}
									else { sw.WriteLine(row.Replace('|', ',')); }
								}
							}
						}
					}
				}
			}

		}

		private FileStatusRecord _GetFileStatus()
		{
			// Takes the first record on the first page that matches this table and scenario, and
			// copies its timestamp, field types and delimiter onto this object.
			var fs = fileTable
				.Query(t => t.DBObject == TableName && t.ScenarioID == ScenarioID).AsPages()
				.FirstOrDefault()?.Values
				.FirstOrDefault();
			if (fs != null)
			{
				LastUpdated = fs.LastUpdated.ToLocalTime();
				FieldTypes = fs.FieldTypes;
				Delimiter = fs.Delimiter;
			}
			else
			{
				// With no record, LastUpdated becomes MinValue and FieldTypes is cleared, so Open
				// in Excel skips the conversion.
				LastUpdated = DateTime.MinValue;
				FieldTypes = null;
				Delimiter = null;
			}
			return fs;
		}

		public void UpdateFileStatus()
		{
			if (!string.IsNullOrEmpty(TableName))
			{
				if (File.Exists(FilePath))
				{
					LastDownloaded = File.GetLastWriteTime(FilePath);
				}
			}
		}

		private string _ReadFields(string input)
		{
			// A single field comes back unchanged. With more fields, the running result goes
			// through ToCamelCase and underscore replacement again at every step, together with
			// each new field.
			return input.Split('|').Aggregate((current, next) => current.ToCamelCase().Replace('_', ' ') + "," + next.ToCamelCase().Replace('_', ' '));
		}

		//Command for showing Detail View
		private RelayCommand _CMDShowDetails;
		[Display(AutoGenerateField = false)]
		public RelayCommand CMDShowDetails
		{
			get
			{
				return _CMDShowDetails ?? (_CMDShowDetails = new RelayCommand(OnCMDShowDetails));
			}
		}
		private void OnCMDShowDetails()
		{
			new ValidationDetailView(ScenarioID, this).Show();
		}

		//Command for Open in Excel
		private AsyncRelayCommand _CMDOpenInExcel;
		[Display(AutoGenerateField = false)]
		public AsyncRelayCommand CMDOpenInExcel
		{
			get
			{
				return _CMDOpenInExcel ?? (_CMDOpenInExcel = new AsyncRelayCommand(OnCMDOpenInExcel));
			}
		}

		private async Task OnCMDOpenInExcel()
		{
			// IsRowBusy stays true for the whole command, and the finally block clears it even
			// when the download or the conversion throws.
			IsRowBusy = true;
			try
			{
				_DownloadFile();
				if (!string.IsNullOrEmpty(FieldTypes))
				{
					XlsxConversion xlsConverter = new XlsxConversion();
					// Each character of Delimiter is a separator. The CSV is looked up under the
					// application base directory, so it is the file _DownloadFile wrote only when
					// that is also the current directory.
					xlsConverter.CreateDataTypeFromPostgres(FieldTypes.Split(Delimiter.ToCharArray()).ToList());
					var xlsFile = await xlsConverter.CSVToXlsx(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FilePath));
					if (xlsFile != null)
					{
						Process.Start(new ProcessStartInfo(xlsFile) { UseShellExecute = true });
					}
				}
			}
			finally
			{
				IsRowBusy = false;
			}
		}

		//Command for SaveAs
		private RelayCommand _CMDSaveAs;
		[Display(AutoGenerateField = false)]
		public RelayCommand CMDSaveAs
		{
			get
			{
				return _CMDSaveAs ?? (_CMDSaveAs = new RelayCommand(OnCMDSaveAs));
			}
		}
		private void OnCMDSaveAs()
		{
			//Select Dialog Box for Saving a file
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "csv file (*.csv)|*.csv|All files(*.*)|*.*";
			dlg.RestoreDirectory = true;
			dlg.FileName = Path.GetFileName(FilePath);
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				//make sure the file is current
				_DownloadFile();
				// The download above refreshes the local copy first. An existing target file is
				// overwritten.
				if (System.IO.File.Exists(FilePath))
				{
					System.IO.File.Copy(FilePath, dlg.FileName, true);
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("The file '" + Path.GetFileName(FilePath) + "' is not available.", "File Not Found");
				}
			}
		}

	}

	public static class ValidationResultExtension
	{
		/// <summary>
		/// Expects nine pipe-separated fields. For example, "3|Parts|Part list|10|True|a|b|2|Final"
		/// gives ID 3, TableName Parts, TotalElements 10, Mappable true, and "Final" from the ninth
		/// field as ValidationStage.
		/// </summary>
		public static void ParseFromFile(this ValidationResult vr, string input)
		{
			int i = 0;
			try
			{
				string[] fields = input.Split('|');
				vr.ID = Convert.ToInt32(fields[i++]);
				vr.TableName = fields[i++];
				vr.Description = fields[i++];
				vr.TotalElements = Convert.ToInt32(fields[i++]);
				vr.Mappable = fields[i++].ToLower() == "true";
				vr.MiMapChoiceKey = fields[i++];
				vr.MpMapChoiceKey = fields[i++];
				var stageInt = fields[i++];
				vr.ValidationStage = fields[i++];
			}
			catch (Exception ex)
			{
				// Too few fields or a non-numeric ID or count ends here as a FormatException.
				// Fields read before the failure keep their new values.
				throw new FormatException($"Invalid validation line '{input}'", ex);
			}
			finally
			{
				// Runs even after a parse failure and refreshes LastDownloaded from the local file
				// that the current TableName points to.
				vr.UpdateFileStatus();
			}
		}
	}
}
