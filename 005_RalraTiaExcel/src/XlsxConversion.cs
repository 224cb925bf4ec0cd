/*
 * Converts a CSV file into an xlsx workbook and can type each column from a list of Postgres type
 * names. CreateDataTypeFromPostgres fills a map from column position to type name. Both conversion
 * methods read that map for every data cell, so it must be built before a conversion for typed
 * output. CSVToXlsx builds a whole workbook in memory and then exports it. CSVToXlsxStream writes
 * rows straight to the file through the streaming exporter. Both write a header row from the first
 * record's field names, then one row per record, and return the output path, or null after logging
 * a failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using Microsoft.Extensions.Logging;
using RalraTia.Logging;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Utilities;

namespace RalraTia.Excel
{
    /// <summary>
    /// Keeps the column type map between calls, so one instance can convert several files with the
    /// same typing until the map is rebuilt.
    /// </summary>
    public class XlsxConversion
    {

        /// <summary>
        /// Backing field for Logger; stays null until first read unless a logger is assigned.
        /// </summary>
        Microsoft.Extensions.Logging.ILogger _logger;

        /// <summary>
        /// Keys are zero-based column positions and values are one of "double", "int", "datetime"
        /// or "string". The map is null until CreateDataTypeFromPostgres runs, and while it is null
        /// every cell is written as its raw string.
        /// </summary>
        private Dictionary<int, string> ColumnDataTypes { get; set; }
           
        public Microsoft.Extensions.Logging.ILogger Logger
        {
            get
            {
                // Created on first use with the runtime type name as the category, so a subclass
                // logs under its own name.
                if (_logger == null)
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(this.GetType().ToString());
                return _logger;
            }
            set
            {
                _logger = value;
            }

        }

        public XlsxConversion()
        {
        }
        /// <summary>
        /// Rebuilds the map from scratch, one entry per list item in list order, by substring tests
        /// on each type name. For example, ["integer", "text", "timestamp with time zone"] gives
        /// {0: int, 1: string, 2: datetime}. A null item does not match `{ }` and falls to
        /// "string".
        /// </summary>
        public void CreateDataTypeFromPostgres(System.Collections.Generic.List<string> dataTypes)
        {
            ColumnDataTypes = new Dictionary<int, string>();
            int counter = 0;
            foreach (var dt in dataTypes)
            {
                switch (dt)
                {
                    // The first matching case wins, so "double precision" and "numeric(10,2)"
                    // become "double" before the integer and date tests run.
                    case { } when dt.Contains("real") || dt.Contains("float") || dt.Contains("double") || dt.Contains("numeric"):
                        ColumnDataTypes.Add(counter, "double");
                        break;
                    case { } when dt.Contains("integer") || dt.Contains("smallint") || dt.Contains("bigint"):
                        ColumnDataTypes.Add(counter, "int");
                        break;
                    // "time" also catches "timestamp" and "time with time zone", and any type name
                    // containing "date" maps here as well.
                    case { } when dt.Contains("date") || dt.Contains("time"):
                        ColumnDataTypes.Add(counter, "datetime");
                        break;
                    default:
                        ColumnDataTypes.Add(counter, "string");
                        break;
                }
                counter++;
            }
        }
        /// <summary>
        /// If no output path is given, the CSV's directory and base name are used with an .xlsx
        /// extension, so "data/a.csv" gives "data/a.xlsx". The parsing and export run on a
        /// thread-pool task.
        /// </summary>
        public async Task<string> CSVToXlsx(string csvFile, string xlsxFile = null)
        {
            var start = DateTime.Now;
            try
            {
                if (xlsxFile == null)
                    xlsxFile = Path.Combine(Path.GetDirectoryName(csvFile), Path.GetFileNameWithoutExtension(csvFile) + ".xlsx");
                // Removing an existing file first means a file held open elsewhere fails here with
                // an IOException, before any parsing work is done.
                if (File.Exists(xlsxFile))
                    File.Delete(xlsxFile);
                await Task.Run(delegate {
                    var workbook = new Telerik.Windows.Documents.Spreadsheet.Model.Workbook();
                    var worksheet =workbook.Worksheets.Add();
                    using (StreamReader readerStream = new StreamReader(csvFile))
                    {
                        // Fields are read with the invariant culture. The third argument makes the
                        // CsvReader dispose the StreamReader along with itself.
                        using (var reader = new CsvReader(readerStream, System.Globalization.CultureInfo.InvariantCulture, false))
                        {
                            // Records are read lazily. The CSV's first line becomes the field
                            // names, and each record enumerates as name/value pairs in column
                            // order.
                            var records = reader.GetRecords<dynamic>();
                            int rowIndex = 0;
                            foreach (var record in records)
                            {
                                int columnIndex = 0;
                                // On the first record the field names go to row 0 and rowIndex
                                // moves to 1, so a CSV with a header and two data lines fills rows
                                // 0, 1 and 2.
                                if (rowIndex == 0)
                                {
                                    foreach (var header in record)
                                    {
                                        var cell = worksheet.Cells[rowIndex, columnIndex];
                                        cell.SetValue(header.Key);
                                        columnIndex++;

                                    }
                                    rowIndex++;
                                }


                                // The header loop advanced columnIndex, so it must restart at 0
                                // before the record's values are written.
                                columnIndex = 0;
                                foreach (var cellField in record)
                                {
                                    var cell = worksheet.Cells[rowIndex, columnIndex];
                                    bool canSet = false;
                                    // A typed write happens only when the map exists and has an
                                    // entry for this column. Columns beyond the map's count are
                                    // written as raw strings.
                                    if (ColumnDataTypes != null)
                                    {
                                        if (ColumnDataTypes.TryGetValue(columnIndex, out string cellDataType))
                                        {
                                            canSet = SetCellSelectionByDataType(cell, cellDataType, cellField.Value);
                                        }
                                    }
                                    // Also covers typed columns whose value is empty, since the
                                    // typed setter returns false for those.
                                    if (!canSet)
                                        cell.SetValue(cellField.Value);
                                    columnIndex++;
                                }
                                rowIndex++;
                            }
                        }
                    }
                    var provider = new XlsxFormatProvider();
                    using (Stream output = new FileStream(xlsxFile, FileMode.Create))
                    {
                        // Export is given a five-minute time limit for writing the workbook.
                        provider.Export(workbook, output, TimeSpan.FromMinutes(5));
                    }
                });
 
                // The elapsed time includes the file deletion and the whole conversion, because
                // start was taken before both.
                Logger.LogInformation(String.Format("Converted file {0} to {1} in {2} seconds.", csvFile, xlsxFile, (DateTime.Now - start).TotalSeconds));

                return xlsxFile; 
            }
            catch (FileNotFoundException fnfe)
            {
                // FileNotFoundException derives from IOException, so this handler must come before
                // the IOException one to catch a missing CSV here.
                Logger.LogError(fnfe, String.Format("Argument file {0} was not found.", csvFile));
                return null;
            }
            catch (IOException ioex)
            {
                // Any other IO failure, such as a locked output file during deletion, is logged at
                // information level and reported as null.
                Logger.LogInformation(ioex, string.Format("Attempted to access an excel file again before closing existing. Deletion of file {0} failed.", xlsxFile));
                return null;

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, String.Format("An unexpected error occurred while trying to convert file {0}.", csvFile));
                return null;
            }           
        }

        /// <summary>
        /// Unlike CSVToXlsx, rows are written as they are read instead of being held in a workbook.
        /// Header cells are bold with a thin white bottom border. A missing CSV has no separate
        /// handler and lands in the IOException branch.
        /// </summary>
        public async Task<string> CSVToXlsxStream(string csvFile, string xlsxFile = null)
        {
            var start = DateTime.Now; 
            try
            {
                if(xlsxFile == null)
                    xlsxFile = Path.Combine(Path.GetDirectoryName(csvFile), Path.GetFileNameWithoutExtension(csvFile) + ".xlsx");
                // File.OpenWrite does not truncate an existing file, so the delete keeps stale
                // bytes from a longer earlier file out of the output.
                if (File.Exists(xlsxFile))
                    File.Delete(xlsxFile); 
                await Task.Run(delegate
                {             
                    
                    // Replaces the library's process-wide culture helper with en-US whenever
                    // another culture is active, which affects all later formatting done by this
                    // library in the process.
                    if (Telerik.Windows.Documents.Spreadsheet.Formatting.FormatHelper.CultureHelper.CultureInfo.Name != "en-US")
                    {
                        Logger.LogInformation("Region setting is set to " + Telerik.Windows.Documents.Spreadsheet.Formatting.FormatHelper.CultureHelper.CultureInfo.Name+ " switching to en-US");
                        Telerik.Windows.Documents.Spreadsheet.Formatting.FormatHelper.CultureHelper = new Telerik.Windows.Documents.Spreadsheet.Utilities.SpreadsheetCultureHelper(new System.Globalization.CultureInfo("en-US"));
                    }
                    // The nested usings dispose the sheet exporter, then the workbook exporter,
                    // then the file stream.
                    using (var stream = File.OpenWrite(xlsxFile))
                    using (var exporter = Telerik.Documents.SpreadsheetStreaming.SpreadExporter.CreateWorkbookExporter(Telerik.Documents.SpreadsheetStreaming.SpreadDocumentFormat.Xlsx, stream))
                    using (var sheetExporter = exporter.CreateWorksheetExporter("Sheet1"))
                    {
                        using (StreamReader readerStream = new StreamReader(csvFile))
                        {
                            using (var reader = new CsvReader(readerStream, System.Globalization.CultureInfo.InvariantCulture, false))
                            {
                                var records = reader.GetRecords<dynamic>();
                                int rowIndex = 0;
                                foreach (var record in records)
                                {
                                    int columnIndex = 0;
                                    // The header logic matches CSVToXlsx. Here rowIndex is only
                                    // used to detect the first record, because the streaming
                                    // exporter places rows by the order they are created.
                                    if (rowIndex == 0)
                                    {
                                        using (var rowExporter = sheetExporter.CreateRowExporter())
                                        {
                                            foreach (var header in record)
                                            {
                                                using (var cell = rowExporter.CreateCellExporter())                                                 
                                                {
                                                    var format = new Telerik.Documents.SpreadsheetStreaming.SpreadCellFormat();
                                                    format.BottomBorder = new Telerik.Documents.SpreadsheetStreaming.SpreadBorder(Telerik.Documents.SpreadsheetStreaming.SpreadBorderStyle.Thin, Telerik.Documents.SpreadsheetStreaming.SpreadThemableColor.FromRgb(255,255,255));
                                                    format.IsBold = true;
                                                    cell.SetFormat(format); 
                                                    cell.SetValue(header.Key);
                                                }
                                                columnIndex++;
                                            }
                                            rowIndex++; 
                                        }
                                    }


                                    columnIndex = 0;
                                    // Each record gets its own row exporter, disposed before the
                                    // next record's row is created.
                                    using (var rowExporter = sheetExporter.CreateRowExporter())
                                    {
                                        foreach (var cellField in record)
                                        {
                                            using (var cell = rowExporter.CreateCellExporter())
                                            {
                                                bool canSet = false;
                                                // The typed lookup works as in CSVToXlsx, but uses
                                                // the streaming overload of
                                                // SetCellSelectionByDataType.
                                                if (ColumnDataTypes != null)
                                                {
                                                    if (ColumnDataTypes.TryGetValue(columnIndex, out string cellDataType))
                                                    {
                                                        canSet = SetCellSelectionByDataType(cell, cellDataType, cellField.Value);
                                                    }
                                                }
                                                if (!canSet)
                                                    cell.SetValue(cellField.Value);
                                            }
                                            columnIndex++;
                                        }
                                        rowIndex++;
                                    }
                                }
                            }
                        }
                    }
                });
            }
            
            catch( IOException ex)
            {
                Logger.LogError(ex, String.Format("An unexpected error occurred while trying to convert file {0}.", csvFile));
                // Shows a blocking WPF error dialog that names the output file. The dialog assumes
                // the file is held open by another program, although any IO failure reaches this
                // branch.
                System.Windows.MessageBox.Show(Path.GetFileName(xlsxFile) + " is likely open. Please close the file and try again.", "Could not write to Excel File", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return null;
            }
            catch (Exception ex)
            {

                Logger.LogError(ex, String.Format("An unexpected error occurred while trying to convert file {0}.", csvFile));
                return null;
            }
            // Reached only when the task completed without an exception.
            Logger.LogInformation(string.Format("Converted file {0} to {1} in {2} seconds using stream.", csvFile, xlsxFile, (DateTime.Now - start).TotalSeconds));
            return xlsxFile;
        }
        /// <summary>
        /// Writes one in-memory cell by type and returns false when nothing was written, so the
        /// caller falls back to the raw string. Empty values for int, double and datetime return
        /// false, and unknown type names do too. Text that does not parse throws out of this
        /// method, and the caller's general handler then returns null for the whole file.
        /// </summary>
        private bool SetCellSelectionByDataType(CellSelection cellSelection, string dataType, string value)
        {
            bool valueSuccessfullySet = false;
            switch (dataType)
            {
                case "string":
                    // The "@" text format keeps values such as "007" as text instead of letting
                    // them be read as numbers.
                    cellSelection.SetFormat(new CellValueFormat("@"));
                    cellSelection.SetValue(value);
                    valueSuccessfullySet = true;
                    break;
                case "int":
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Int64 holds the full bigint range. Values outside it throw
                        // OverflowException.
                        cellSelection.SetValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                        valueSuccessfullySet = true;
                    }

                    break;
                case "double":
                    if (!string.IsNullOrEmpty(value))
                    {
                        var convertedValue =  Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        cellSelection.SetValue(convertedValue);
                        valueSuccessfullySet = true;
                    }
                    break;
                case "datetime":
                    if (!string.IsNullOrEmpty(value))
                    {
                        cellSelection.SetValue(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
                        valueSuccessfullySet = true;
                    }
                    break;
                default:

                    break;
            }
            return valueSuccessfullySet;
        }       
        /// <summary>
        /// Streaming counterpart of the method above. It sets no text format for strings, so a
        /// string column is written with a plain SetValue. It returns true for strings even when
        /// the value is empty.
        /// </summary>
        private bool SetCellSelectionByDataType(Telerik.Documents.SpreadsheetStreaming.ICellExporter cellSelection, string dataType, string value)
        {
            bool valueSuccessfullySet = false;
            switch (dataType)
            {
                case "string":
                    cellSelection.SetValue(value);
                    valueSuccessfullySet = true;
                    break;
                case "int":
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Parsed with the invariant culture to match the CSV reader, so "42"
                        // becomes 42 whatever the machine's region setting.
                        cellSelection.SetValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                        valueSuccessfullySet = true;
                    }

                    break;
                case "double":
                    if (!string.IsNullOrEmpty(value))
                    {
                        var convertedValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        cellSelection.SetValue(convertedValue);
                        valueSuccessfullySet = true;
                    }
                    break;
                case "datetime":
                    if (!string.IsNullOrEmpty(value))
                    {
                        // With the invariant culture, "2020-01-31 13:45:00" parses but a day-first
                        // text such as "31/01/2020" throws a FormatException.
                        cellSelection.SetValue(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
                        valueSuccessfullySet = true;
                    }
                    break;
                default:

                    break;
            }
            return valueSuccessfullySet;
        }
    }  
}
