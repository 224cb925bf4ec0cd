/*
 * Shows the detail rows behind one validation result. The constructor fills the header text and
 * starts LoadData without waiting for it. LoadData looks up the file-status entry for the result's
 * table and scenario, then reads that pipe-delimited file from the blob container named after the
 * scenario. The first line is turned into column names in Fields, and each later line becomes a
 * MyDataRow keyed by those names. IsBusy and Status report progress, and Data's change
 * notifications are suspended while rows are added.
 */
using Azure.Core;
using RalraTia.Client.WPF.Models;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using RalraTia.Model.Entities.Account;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RalraTia.Client.WPF.ViewModels
{
    public class ValidationDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// The container is switched to the scenario ID in the constructor.
        /// </summary>
        private BlobStorage storage = new BlobStorage(Config.Current);
        /// <summary>
        /// Maps column position to display name. ReadFields must fill it before ParseLine runs.
        /// </summary>
        public Dictionary<int, string> Fields { get; set; } = new Dictionary<int, string>();

        #region Instance Variables
        SmartCollection<MyDataRow> _Data = new SmartCollection<MyDataRow>();
        private bool _IsBusy;
        private string _Description = string.Empty;
        private string _Title = string.Empty;
        private string _Status = string.Empty;
        private string _ValidateInstructions = string.Empty;
        private bool _IsDetailsExpanded = false;
        private string _ValidationLevel = string.Empty;

        FileStatusTable fileTable = new FileStatusTable(Config.Current.UserTableEndpoint, Config.Current.TokenCredential as Azure.Core.TokenCredential);
        private ValidationResult valResult { get; set; }
        private string scenarioID;
        #endregion

        public ValidationDetailViewModel(string scenario, ValidationResult validationResult)
        {
            scenarioID = scenario;
            storage.ContainerName = scenario;
            valResult = validationResult;
            Description = valResult.Description;
            Title = "Validation Details - " + ViewModelLocator.MainViewModel.GetScenarioName(scenario) + " - " + valResult.TableName;
            ValidationLevel = validationResult.ValLevel;
            // Not awaited, so the constructor returns before loading ends. Results show up through
            // IsBusy, Status and Data.
            LoadData();
        }

        private async Task LoadData()
        {
            if (valResult != null)
            {
                IsBusy = true;
                Status = "Downloading details...";
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                Data.SuspendCollectionChangeNotification(); //stop collection from sending UI updates (faster for huge loads)
                int rowCount = 0;

                try
                {
                    await Task.Run(() =>
                    {
                        // Only the first matching entry on the first page of results is used.
                        var fileStatus = fileTable.Query(t => t.DBObject == valResult.TableName && t.ScenarioID == scenarioID).AsPages().FirstOrDefault().Values.FirstOrDefault();

                        if (fileStatus != null)
                        {
                            ValidateInstructions = fileStatus.ValidateInstructions;
                            // The blob path is the entry's directory and file name joined with
                            // "/".
                            string path = fileStatus.Directory + "/" + fileStatus.FileName;

                            // If the blob is missing, no rows are read, and Status still reports
                            // "Loaded 0 records".
                            if (storage.FileExists(path))
                            {
                                //first record is the header.
                                bool isHeader = true;

                                using (var details = storage.GetFile(path))
                                {
                                    while (!details.EndOfStream)
                                    {

                                        string line = details.ReadLine();
                                        if (isHeader)
                                        {
                                            ReadFields(line);
                                            isHeader = false;
                                        }
                                        else
                                        {

                                            Data.Add(ParseLine(line));
                                            rowCount++;
                                        }
                                    }
                                }
                            }

                            sw.Stop();
                            // Reads, for example, "Loaded 1200 records in 00:00:02.5000000", since
                            // Elapsed is formatted as a TimeSpan.
                            Status = string.Format("Loaded {0} records in {1}", rowCount, sw.Elapsed);
                        }
                        else
                        {
                            sw.Stop();
                            Status = "File details for " + valResult.TableName + " not found.";
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Any failure in the lookup or the read ends up here as a status message. Rows
                    // added before the failure stay in Data.
                    Status = "Loading details failed: " + ex.Message;
                }
                finally
                {
                    // Runs on success and on failure, so the collection never stays suspended.
                    Data.ResumeCollectionChangeNotification(true); //activate UI updates from collection
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Splits on '|' with no quoting, and stores column i under Fields[i]. For example, "a|b"
        /// sets row[Fields[0]]="a" and row[Fields[1]]="b". A line with more values than header
        /// columns throws when looking up a missing index.
        /// </summary>
        public MyDataRow ParseLine(string input)
        {
            int index = 0;
            var split = input.Split('|');

            MyDataRow row = new MyDataRow();

            foreach (var s in split)
            {
                // The indexer argument Fields[index] is evaluated before split[index++], so both
                // sides use the same index and the increment takes effect afterwards.
                row[Fields[index]] = split[index++];
            }

            return row;
        }

        public void ReadFields(string input)
        {
            // Cleared so that reading a new header replaces every old column name.
            Fields.Clear();

            int index = 0;
            var split = input.Split('|');

            foreach (var s in split)
            {
                // Each header name is passed through ToCamelCase, and then underscores are
                // replaced by spaces.
                Fields[index] = split[index++].ToCamelCase().Replace('_', ' ');
            }
        }

        #region Properties
        public SmartCollection<MyDataRow> Data { get => _Data; set { if (value != _Data) { _Data = value; this.OnPropertyChanged(b => b.Data); } } }

        public bool IsBusy { get => _IsBusy; set { if (value != _IsBusy) { _IsBusy = value; this.OnPropertyChanged(b => b.IsBusy); } } }

        public string Description { get => _Description; set { if (value != _Description) { _Description = value; this.OnPropertyChanged(b => b.Description); } } }

        public string Title { get => _Title; set { if (value != _Title) { _Title = value; this.OnPropertyChanged(b => b.Title); } } }

        public string Status { get => _Status; set { if (value != _Status) { _Status = value; this.OnPropertyChanged(b => b.Status); } } }

        public string ValidateInstructions { get => _ValidateInstructions; set { if (value != _ValidateInstructions) { _ValidateInstructions = value; this.OnPropertyChanged(b => b.ValidateInstructions); } } }

        public bool IsDetailsExpanded { get => _IsDetailsExpanded; set { if (value != _IsDetailsExpanded) { _IsDetailsExpanded = value; this.OnPropertyChanged(b => b.IsDetailsExpanded); } } }

        public string ValidationLevel
        {
            get => _ValidationLevel;
            set
            {
                if (value != _ValidationLevel)
                {
                    _ValidationLevel = value;
                    this.OnPropertyChanged(b => b.ValidationLevel);
                    // Details start expanded only for the "critical" level, compared without
                    // regard to case.
                    IsDetailsExpanded = (_ValidationLevel.ToLower() == "critical");
                }
            }
        }
        #endregion
    }
}
