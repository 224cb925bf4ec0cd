/*
 * Loads one lane generation result's pipe-delimited detail table from the scenario's blob
 * container into a bindable row collection. The constructor points storage at the scenario
 * container, sets Description and Title, then starts LoadData without awaiting it. LoadData reads
 * the header row into Fields, which maps a column index to a display name. It then builds one
 * MyDataRow per record keyed by those names, on a worker thread, while Data's change notifications
 * are held until the finally block. ParseLine and ReadFields apply the same split and naming to
 * raw strings, and ParseLine needs Fields filled first.
 */
using CsvHelper;
using CsvHelper.Configuration;
using RalraTia.Client.WPF.Models;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Model.Entities.Application;
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.ViewModels
{
    public class LaneGenDetailViewModel : ViewModelBase
    {
        private LaneGenResult laneGenResult { get; set; }
        private string valLevel { get; set; }
        public Dictionary<int, string> Fields { get; set; } = new Dictionary<int, string>();

        private BlobStorage storage = new BlobStorage(Config.Current);

        public LaneGenDetailViewModel(string scenario, LaneGenResult lanegenResult)
        {
            // Must be set before LoadData runs, so FileExists and GetFile resolve the path inside
            // this scenario's container.
            storage.ContainerName = scenario;
            laneGenResult = lanegenResult;
            Description = laneGenResult.Description;
            Title = $"{ViewModelLocator.MainViewModel.GetScenarioName(scenario)} - {laneGenResult.TableName}";
            // Fire-and-forget: LoadData catches its own exceptions and reports them through
            // Status, so the discarded task carries no failure.
            _ = LoadData();
        }

        private async Task LoadData()
        {
            if (laneGenResult != null)
            {
                IsBusy = true;
                Status = "Downloading details...";

                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Holding notifications keeps each Add from raising a collection event. The
                // finally block resumes them even when loading fails.
                Data.SuspendCollectionChangeNotification();

                int rowCount = 0;
                try
                {
                    await Task.Run(() =>
                    {
                        // For TableName "Lanes" this is LaneGenOut/Detail/Lanes.csv. A missing
                        // file adds no rows, and Status then reads "Loaded 0 records".
                        var fileName = $"LaneGenOut/Detail/{laneGenResult.TableName}.csv";
                        if (storage.FileExists(fileName))
                        {
                            bool isHeader = true;
                            using (var reader = storage.GetFile(fileName))
                            {
                                // Invariant culture keeps parsing independent of the user's
                                // locale, and fields are split on '|' rather than commas.
                                var config = new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = "|" };
                                using (var csv = new CsvReader(reader, config))
                                {
                                    while (csv.Read())
                                    {
                                        // The first Read positions the reader on the header row,
                                        // and ReadHeader then captures it. Every later Read is a
                                        // data record.
                                        if (isHeader)
                                        {
                                            int fieldsIndex = 0;
                                            csv.ReadHeader();
                                            foreach (var s in csv.HeaderRecord)
                                            {
                                                // Fields is not cleared here, so header indexes
                                                // overwrite any earlier entries with the same index.
                                                Fields[fieldsIndex++] = s.ToCamelCase().Replace('_', ' ');
                                            }
                                            isHeader = false;
                                        }
                                        else
                                        {
                                            MyDataRow newRow = new MyDataRow();
                                            // Columns are read by position for exactly
                                            // Fields.Count entries. Record values beyond the
                                            // header's width are ignored.
                                            for (int r = 0; r < Fields.Count; r++)
                                            {
                                                newRow[Fields[r]] = csv.GetField(r);
                                            }
                                            Data.Add(newRow);
                                            rowCount++;
                                        }
                                    }
                                }
                            }
                        }
                    });

                    sw.Stop();
                    Status = $"Loaded {rowCount} records in {sw.Elapsed}";
                }
                catch (Exception ex)
                {
                    // Only the message is surfaced. Rows added before the failure stay in Data.
                    Status = $"Loading details failed: {ex.Message}";
                }
                finally
                {
                    Data.ResumeCollectionChangeNotification(true);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// A plain split with no quote handling. With Fields {0:"X",1:"Y"}, "a|b" gives X=a and
        /// Y=b. A line with more parts than Fields has entries throws on the missing key.
        /// </summary>
        public MyDataRow ParseLine(string input)
        {
            var csv = input.Split('|');
            var outputRow = new MyDataRow();
            int r = 0;
            foreach (var item in csv)
            {
                outputRow[Fields[r]] = csv[r++];
            }
            return outputRow;
        }

        /// <summary>
        /// Rebuilds Fields from a raw header line, using the same naming as LoadData.
        /// </summary>
        public void ReadFields(string input)
        {
            Fields.Clear();
            var csv = input.Split('|');
            int fieldsIndex = 0;
            foreach (var s in csv)
            {
                // The index is incremented inside the expression, so the pass that reads csv[n]
                // stores it under key n.
                Fields[fieldsIndex] = $"{csv[fieldsIndex++].ToCamelCase().Replace('_', ' ')}";
            }
        }

        /// <summary>
        ///     Gets or sets the data.
        /// </summary>
        /// <value>
        ///     The data.
        /// </value>
        /// 
        private SmartCollection<MyDataRow> _Data = new SmartCollection<MyDataRow>();
        public SmartCollection<MyDataRow> Data
        {
            get => _Data;
            set
            {
                // Only a different instance raises the change notification, so the view rebinds
                // just when the collection is replaced.
                if (value != _Data)
                {
                    _Data = value;
                    this.OnPropertyChanged(b => b.Data);
                }
            }
        }


        /// <summary>
        ///     Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        private bool _IsBusy;
        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    this.OnPropertyChanged(b => b.IsBusy);
                }
            }
        }

        private string _Description = string.Empty;
        public string Description
        {
            get => _Description;
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.OnPropertyChanged(b => b.Description);
                }
            }
        }

        private string _Title = string.Empty;
        public string Title
        {
            get => _Title;
            set
            {
                if (value != _Title)
                {
                    _Title = value;
                    this.OnPropertyChanged(b => b.Title);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the view model Status Message.
        /// </summary>
        /// <value>
        ///     The detail Status message.
        /// </value>
        /// 
        private string _Status = string.Empty;
        public string Status
        {
            get => _Status;
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    this.OnPropertyChanged(b => b.Status);
                }
            }
        }
    }
}
