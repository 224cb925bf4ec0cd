using Microsoft.Extensions.Logging;
using RalraTia.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Formatting;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Utilities;

namespace RalraTia.Excel
{
    /// <summary>
    /// 
    /// Pre-requisites:
    /// Must use '&TabName\n' to separate d3v/d4v fils in xls from the export file.
    /// Instead of .RefersTo use .Value (Which is a CSV format)
    /// Instead of each NamedRange being in a single file split them up into each CSV File.
    /// 
    /// Requirements:
    /// HTWR: Should optimize is to not write all to one sheet then split it into each file on CSV export
    /// Columns in Spreadsheet are freeze pained and select frozen
    /// </summary>
    public class XlsxExporter : IXlsxExporter
    {
        private Workbook _workbook = null;
        private ILogger _logger;
        public char CurrentFieldDelimiter => ',';
        private Workbook workbook
        {
            get
            {
                if(_workbook == null)
                {
                    OpenWorkbook();
                }
                return _workbook;
            }
        }
        public ILogger Logger { get => _logger == null ? _logger = MyLoggerFactory.LogFactory.CreateLogger(GetType().ToString()) : _logger; set => _logger = value; }

        private string _XlsFileName = string.Empty;
        private string outputDirectory = string.Empty;
        public string OutputDirectory
        {
            get
            {
                if(string.IsNullOrEmpty(outputDirectory))
                {
                    // Default to path of current running EXE
                    outputDirectory = AppContext.BaseDirectory;
                }
                return outputDirectory;
            }
            set
            {
                if(value != outputDirectory)
                {
                    outputDirectory = value;
                }
            }
        }
        public string XlsFileName
        {
            get => _XlsFileName;
            set
            {
                if (_XlsFileName != value)
                {
                    // Don't allow the file to change if the file doesn't exist.
                    if(!File.Exists(value))
                    {
                        throw new Exception($"The Excel file {value} does not exist.");
                    }
                    _XlsFileName = value;
                    _workbook = null;
                }
            }

        }
        /// <summary>
        /// These tabs from TabsOnOff should be written to CSV files.
        /// </summary>
        public List<string> NamedRanges { get; set; } = new List<string>();
        /// <summary>
        /// Add the CSV output file path so it can be viewed on the UI.
        /// </summary>
        public List<string> OutputFiles { get; set; } = new List<string>();
        IWorkbookFormatProvider formatProvider = new XlsxFormatProvider();
        Dictionary<string, int> fields = new Dictionary<string, int>();
        public List<TabOnOff> VisibleTabs { get; set; } = new List<TabOnOff>();
        string[] InvalidDataTypes = new string[] { "#VALUE!", "#NAME?" };

        public XlsxExporter()
        {

        }
        public void CloseWorkbook()
        {
            if (_workbook != null)
            {
                _workbook.Dispose();
                _workbook = null;
            }
        }

        public bool HasChanges => throw new NotImplementedException();

        public void RefreshTabsOnOff()
        {
            VisibleTabs.Clear();
            char[] charsToTrim = { '{', '}' };
            string sheetName = "SheetName";
            string sortOrder = "Sort Order";

            Logger.LogInformation($"Reading TabsOnOff Data from '{XlsFileName}'");
            var tabOnOff = workbook.Names["TabsOnOff"];
            string value = tabOnOff.Value.Trim(charsToTrim);
            bool header = true;
            int recordCount = 1;
            foreach (var row in value.Split(';'))
            {
                if (header)
                {
                    // Handle the first row that contains the fields names of each column.
                    var curFields = row.Split(CurrentFieldDelimiter);
                    fields.Clear();
                    int i = 0;
                    header = false;
                    foreach(var f in curFields)
                    {
                        fields[f.Trim('\"')] = i++;
                    }
                    if (!fields.ContainsKey(sheetName))
                    {
                        sheetName = "Sheet";
                    }
                    Logger.LogInformation($"Using '{sheetName}' as the sheet name field");
                    if (!fields.ContainsKey(sortOrder))
                    {
                        sortOrder = "Sort_Order";
                    }
                    Logger.LogInformation($"Using '{sortOrder}' as the Sort Order field");
                }
                else
                {
                    // Processed the data rows of the TabsOnOff NamedRange.
                    try
                    {
                        string[] cols = row.Split(CurrentFieldDelimiter);
                        TabOnOff t = new TabOnOff();
                        t.Visible = cols[GetFieldPosition("Visible")].Trim('\"').ToLower() == "yes";
                        t.Sheet = cols[GetFieldPosition(sheetName)].Trim('\"');
                        t.SortOrder = Convert.ToInt32(cols[GetFieldPosition(sortOrder)].Trim('\"'));
                        t.NamedRange = cols[GetFieldPosition("NamedRange")].Trim('\"');
                        VisibleTabs.Add(t);
                    }
                    catch (Exception ex)
                    {
                        string text = $"Failed to parse line {recordCount} '{row}'";
                        Logger.LogError(ex, text);
                    }
                }
                recordCount++;
            }
            Logger.LogInformation(string.Format("Found {0} visible sheets out of {1}", VisibleTabs.Count(t => t.Visible), VisibleTabs.Count()));
        }
        /// <summary>
        /// Open the Excel Workbook at XlsFileName
        /// </summary>
        private void OpenWorkbook()
        {

            if (string.IsNullOrEmpty(XlsFileName)) return;
            using (var input = new FileStream(XlsFileName, FileMode.Open, FileAccess.Read))
            {
                CheckRegion();
                _workbook = formatProvider.Import(input, TimeSpan.FromMinutes(5));
            }
        }
        /// <summary>
        /// Load CultureHelper to determine what the Region Format set in Windows Settings are to properly write dates and numerics
        /// </summary>
        private void CheckRegion()
        {
            var regionDefaultFormat = FormatHelper.CultureHelper.CultureInfo;

            if (regionDefaultFormat.Name != "en-US")
            {
                Logger.LogInformation($"Region setting is set to {regionDefaultFormat.Name} switching to en-US");
                FormatHelper.CultureHelper = new SpreadsheetCultureHelper(new System.Globalization.CultureInfo("en-US"));
            }
        }
        /// <summary>
        /// Uses TabsOnOff Data to export shown tabs
        /// </summary>
        public void ExportAllNamedRanges()
        {
            NamedRanges.Clear();
            OutputFiles.Clear();
            RefreshTabsOnOff();
            foreach (DefinedName nr in workbook.Names)
            {
                if (IsTabVisible(nr.Name))
                {
                    NamedRanges.Add(nr.Name);
                    string path = WriteNamedRangeToFile(nr);
                    if (!string.IsNullOrEmpty(path)) OutputFiles.Add(path);
                }
            }
        }
        /// <summary>
        /// Writes a defined name to a file in the OutputDirectory folder.
        /// </summary>
        /// <param name="nr"></param>
        internal string WriteNamedRangeToFile(DefinedName nr)
        {
            List<string> paths = new List<string>();
            if (!Directory.Exists(OutputDirectory))
            {
                Directory.CreateDirectory(OutputDirectory);
            }
            CheckRegion();
            char[] charsToTrim = { '{', '}' };
            string[] splitOnDataString = new string[] { "\";\"" };
            string value = nr.Value.Trim(charsToTrim);
            string[] dataRows = value.Split(splitOnDataString, StringSplitOptions.RemoveEmptyEntries);
            if (dataRows.Length == 1)
            {
                Console.WriteLine("No data besides header detected in {0}", nr.Name);
                return null;
            }
            int rowCounter = 0;
            var fullPath = Path.Combine(OutputDirectory, $"{nr.Name}.csv");
            using (var csvFile = new StreamWriter(fullPath, append: false))
            {
                foreach (string row in dataRows)
                {
                    if(InvalidDataTypes.Any(x => row.Contains(x)))
                    {
                        int rowOffset = GetRowFromDefinedNameRefersTo(nr);
                        string colLetter = ColumnIndexToColumnLetter(GetDelimitPositionForValue(',', row, InvalidDataTypes) + GetColumnOffsetFromDefinedNameRefersTo(nr));
                        string msg = string.Format(@"Tab ""{0}"" Row({1}) Column({2}) contains an invalid data type or formula.", nr.Name, rowCounter + rowOffset, colLetter);
                        throw new System.IO.InvalidDataException(msg);

                    }
                    string search = "\"\"|\"\"";
                    var processed = row.Replace("\",\"", search).Replace("\"", "").Replace("\n", "").Replace("\r", "");
                    csvFile.WriteLine(processed);
                    rowCounter++;
                }
                csvFile.Flush();
                csvFile.Close();
            }
            Logger.LogInformation(string.Format("Wrote {0} rows to {1}", rowCounter, fullPath));
            return fullPath;
            
        }
        /// <summary>
        /// Is the tab visible and in the export configuration.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        internal bool IsTabVisible(string name)
        {
            return VisibleTabs.Any(t => t.NamedRange.ToLower() == name.ToLower() && t.Visible);
        }
        
        public string ExportNamedRange(string namedRange)
        {
            foreach (DefinedName nr in workbook.Names)
            {
                if (string.Equals(nr.Name, namedRange, StringComparison.OrdinalIgnoreCase)) return WriteNamedRangeToFile(nr);
            }
            return null;
        }

        public void ResetDirtyTab(string sheetName)
        {
            
            throw new NotImplementedException();
        }
        public void SaveChanges()
        {
            if(workbook != null)
            {
                using (Stream output = new FileStream(XlsFileName, FileMode.Create, FileAccess.Write))
                {
                    formatProvider.Export(workbook, output, TimeSpan.FromMinutes(3));
                }
            }
            
        }

        /// <summary>
        /// GetFieldPosition("Visible")
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private int GetFieldPosition(string fieldName)
        {
            if (fields.ContainsKey(fieldName))
            {
                return fields[fieldName];
            }
            else
            {
                throw new Exception($"Could not find '{fieldName}' in list of TabsOnOff Fields");
            }
            
        }
        /// <summary>
        /// GetRowFromDefinedNameRefersTo(nr)
        /// </summary>
        /// <param name="nr"></param>
        /// <returns></returns>
        private int GetRowFromDefinedNameRefersTo(DefinedName nr)
        {
            int row = 0;
            try
            {
                if (nr.RefersTo.Contains(":"))
                { 
                    var rows = nr.RefersTo.Split(':');
                    if (rows[0].Contains("$"))
                    {
                        var parts = rows[0].Split('$');
                        // Should be a value that can convert to an int like $A$1
                        int.TryParse(parts[2], out row);
                    }            
                }
            }
            catch { }
            return row;
        }
        /// <summary>
        /// Columns before the first one of the defined name, e.g. 1 for =Sheet1!$B$3:$D$9
        /// </summary>
        private int GetColumnOffsetFromDefinedNameRefersTo(DefinedName nr)
        {
            var parts = nr.RefersTo.Split(':')[0].Split('$');
            return parts.Length > 2 ? parts[1].Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1 : 0;
        }
        /// <summary>
        /// GetDelimitPositionForValue(',', "currentRowInLoop", new []{ "#VALUE!", "#NAME?" })
        /// </summary>
        /// <param name="delimiter"></param>
        /// <param name="value"></param>
        /// <param name="search"></param>
        /// <returns></returns>
        private int GetDelimitPositionForValue(char delimiter, string value, string[] search)
        {
            int numericPos = 0;
            var values = value.Split(delimiter);
            foreach (string v in values)
            {
                numericPos++;
                if (search.Any(x => v.Contains(x)))
                {
                    break;
                }
            }
            return numericPos;
        }
        /// <summary>
        /// Converts Excel address ex. 11 (4)
        /// </summary>
        /// <param name="colIndex"></param>
        /// <returns></returns>
        private string ColumnIndexToColumnLetter(int colIndex)
        {
            int div = colIndex;
            string colLetter = String.Empty;
            int mod = 0;

            while (div > 0)
            {
                mod = (div - 1) % 26;
                colLetter = (char)(65 + mod) + colLetter;
                div = (div - mod) / 26;
            }
            return colLetter;
        }
    }
}
