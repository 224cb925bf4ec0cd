/*
 * Writes a report's downloaded CSV files into SQL Server tables, one table per distinct file name,
 * and runs setup scripts against the target database. WriteReports chooses a path by scenario ID.
 * With no ID, WriteAllToDB empties each table, either by truncating it or by deleting the selected
 * scenarios' rows, and then reloads every file of that name. With an ID, WriteScenarioToDB deletes
 * and reloads only that scenario's rows. Both paths pass files to WriteFilesToTable, which gets
 * the table's columns from CreateDataTable, fills them with LoadFileIntoDataTable and bulk copies
 * the result. Settings come from the assigned report under MSSqlReportSettingsControl's keys, and
 * FinalizeSetup runs scripts fetched from cloud storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalraTia.Client.WPF.Models;
using Microsoft.Extensions.Logging;
using Meziantou.WpfFontAwesome;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using System.Windows;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using RalraTia.Logging;

namespace RalraTia.Client.WPF.Reports
{
    public class MSSqlReport : ReportBase, IReportImplementation
    {
        /// <summary>
        /// Created lazily by SetupUI or by the AssignedReport setter, whichever runs first, and
        /// reused after that.
        /// </summary>
        private MSSqlReportSettingsControl setupUI;
        private Report _assignedReport;
        public MSSqlReport()
        {
            Icon = FontAwesomeRegularIcon.Database;
            Name = "Microsoft SQL Server";
            Description = "Updates the report contents in a Microsoft SQL database";
            HelpURL = "https://help.example/ms-sql-report";
            EnableReportViewDownload = false;
        }

        /// <summary>
        /// The same control instance is returned on every call. It receives the assigned report
        /// here only when it is first created; later assignments reach it through the
        /// AssignedReport setter.
        /// </summary>
        public override System.Windows.Controls.UserControl SetupUI
        {
            get
            {
                if (setupUI == null) 
                {
                    setupUI = new MSSqlReportSettingsControl();
                    if (AssignedReport!=null)
                    {
                        setupUI.AssignedReport = AssignedReport;
                    }
                }
                return setupUI;
            }
        }

        /// <summary>
        /// Changing the report also pushes it into the settings control, creating the control first
        /// if needed, so the control always edits the current report. Assigning the same instance
        /// again does nothing.
        /// </summary>
        public override Report AssignedReport
        {
            get
            {
                return _assignedReport;
            }
            set
            {
                if (value!=_assignedReport)
                {
                    _assignedReport = value;
                    if (setupUI == null)
                    {
                        setupUI = new MSSqlReportSettingsControl();
                    }
                    setupUI.AssignedReport = _assignedReport;
                }
            }
        }

        /// <summary>
        /// Delimiter handed to CsvHelper in LoadFileIntoDataTable; a comma unless changed.
        /// </summary>
        public char FieldSeparator { get; set; } = ',';

        /// <summary>
        /// A null or empty ScenarioID reloads the tables for all of the report's files; any other
        /// value reloads only the rows of that scenario.
        /// </summary>
        public override void WriteReports(Report report, string ScenarioID)
        {

            // Read by indexer, so the report must already hold a value under the connection string
            // key.
            string connStr = report.Settings[MSSqlReportSettingsControl.CONNECTION_STRING];

            if (string.IsNullOrEmpty(ScenarioID))
            {
                WriteAllToDB(report, connStr);
            }
            else
            {
                WriteScenarioToDB(report,ScenarioID, connStr);
            }
        }


        private void WriteAllToDB(Report report, string connStr)
        {
            // Truncation is the default, and only a non-empty stored value replaces it.
            // Convert.ToBoolean accepts "True" or "False" in any case, which is the form the
            // settings control writes.
            bool isTruncateEnabled = true;
            if (report.Settings.ContainsKey(MSSqlReportSettingsControl.IS_TRUNCATE_ENABLED) && !String.IsNullOrEmpty(report.Settings[MSSqlReportSettingsControl.IS_TRUNCATE_ENABLED]))
            {
                isTruncateEnabled = Convert.ToBoolean(report.Settings[MSSqlReportSettingsControl.IS_TRUNCATE_ENABLED]);
            }

            using (var conn = new System.Data.SqlClient.SqlConnection(connStr))
            {
                conn.Open();
                // Server informational messages on this connection are logged and forwarded as
                // finalize messages by Conn_InfoMessage.
                conn.InfoMessage += Conn_InfoMessage;

                //Get all distinct report names
                foreach (var inputFile in report.FilesToProcess.Select(t=>t.FileName).Distinct())
                {
                    // Several scenarios can deliver a file with the same name; all of them are
                    // gathered into this list and loaded into the one table together.
                    List<FileStatusDisplay> files = new List<FileStatusDisplay>();
                    try
                    {
                        // The table is named after the file without its extension, so "sales.csv"
                        // from every scenario is loaded into table sales.
                        string TableName = Path.GetFileNameWithoutExtension(inputFile);

                        StatusBarManager.Current.StatusMessage = $"Preparing {TableName} for report {report.Name}";

                        // Either the whole table is emptied once, or only the rows whose
                        // scenario_name matches a selected scenario are deleted, leaving any other
                        // rows in place.
                        if (isTruncateEnabled)
                        {
                            Logger.LogInformation("Processing MSSQL reports for multiple scenarios");
                            TruncateTable(TableName, conn);
                        }
                        else
                        {
                           
                            try
                            {
                                //for selected scenarios
                                report.ScenariosToProcess.ForEach(scenario =>
                                {
                                    Logger.LogInformation("Processing MSSQL report for scenario '{0}'", scenario.ScenarioID.ToString());
                                    // Rows are matched by the scenario's Name, not by its ID.
                                    DeleteFromTable(TableName, scenario.Name, conn);
 
                                });
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, $"WriteReports error while processing {inputFile}");
                                throw;
                            }

                        }
                        files.AddRange(report.FilesToProcess.Where(t => t.FileName == inputFile));
                        WriteFilesToTable(report,connStr, conn, files, TableName);

                    }
                    catch (System.Exception ex)
                    {
                        Logger.LogError(ex, "ProcessReport Error");
                        // Rethrowing stops the remaining files; ProcessReport in ReportBase
                        // catches the error and reports it.
                        throw;
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Loads only one scenario's files, each into the table named after it, after deleting that
        /// scenario's existing rows; rows of other scenarios stay.
        /// </summary>
        private void WriteScenarioToDB(Report report, string scenarioID, string connStr)
        {
                using (var conn = new System.Data.SqlClient.SqlConnection(connStr))
                {
                    conn.Open();
                    conn.InfoMessage += Conn_InfoMessage;

                    foreach (var inputFile in report.FilesToProcess.Where(t=>t.ScenarioID==scenarioID))
                    {
                        try
                        {
                            string TableName = Path.GetFileNameWithoutExtension(inputFile.FileName);

                            StatusBarManager.Current.StatusMessage = $"Preparing {TableName} for report {report.Name}";
                            List<FileStatusDisplay> files = new List<FileStatusDisplay>();
                        try
                            {
                                // IDs are compared as text, so scenarioID must equal
                                // ScenarioID.ToString() exactly.
                                var scenario = report.ScenariosToProcess.Where(t => t.ScenarioID.ToString() == scenarioID).FirstOrDefault();

                                Logger.LogInformation("Processing MSSQL report for scenario '{0}'", scenario.Name);
                                    // DeleteFromTable logs and swallows its own errors, so the
                                    // load below still runs when the delete failed.
                                    DeleteFromTable(TableName, scenario.Name, conn);
                                files.Add(inputFile);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, $"WriteReports error while processing {inputFile.FileName}");
                                throw;
                            }

                            WriteFilesToTable(report,connStr, conn, files, TableName);

                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "ProcessReport Error");
                            throw;
                        }
                    }

                    conn.Close();
                }
        }



        /// <summary>
        /// Each file gets its own SqlBulkCopy opened from connStr, separate from conn; conn
        /// supplies only the timeout and the table schema. Every file is read fully into memory
        /// before its rows are sent.
        /// </summary>
        public void WriteFilesToTable(Report report, string connStr, SqlConnection conn, IEnumerable<FileStatusDisplay> inputFiles, string TableName)
        {
            Stopwatch sw = new Stopwatch();

            sw.Start();
            long rowCount = 0;
            foreach (FileStatusDisplay inputFile in inputFiles)
                {
                    // CheckConstraints makes the server check the table's constraints during the
                    // bulk insert, so a violating row fails the copy.
                    SqlBulkCopyOptions options = SqlBulkCopyOptions.CheckConstraints;
                    using (var bulkCopy = new SqlBulkCopy(connStr, options))
                    {
                        // The connection timeout, in seconds, also bounds each bulk copy.
                        bulkCopy.BulkCopyTimeout = conn.ConnectionTimeout;
                        bulkCopy.DestinationTableName = TableName;
                        // A fresh empty table is built per file, so rows from one file are not
                        // sent again with the next.
                        DataTable dt = CreateDataTable(TableName,conn);

                        try
                        {
                            int rowCnt = LoadFileIntoDataTable(inputFile.FilePath, dt);
                            Logger.LogInformation($"Prepared {rowCnt} records from {inputFile.FileName} for writing.");
                        }
                        catch(Exception ex)
                        {
                            Logger.LogError(ex, $"WriteFilesToTable error for TableName: {TableName}");
                            throw;
                        }

                        bulkCopy.WriteToServer(dt);
                        // Running total across all files for the summary below; files of 100 and
                        // 250 rows give 350.
                        rowCount += dt.Rows.Count;
                        bulkCopy.Close();
                    }
                }
            sw.Stop();
            string msg = $"Wrote a total of {rowCount} records to {TableName} from {inputFiles.Count()} files in {sw.Elapsed}";
            Logger.LogInformation(msg);
            StatusBarManager.Current.StatusMessage = msg;
        }

        internal void TruncateTable(string tableName, SqlConnection conn)
        {
            // Doubling each ] keeps the name inside the bracketed identifier; a name a]b becomes
            // [dbo].[a]]b].
            var sqlCmd = new SqlCommand($"TRUNCATE TABLE [dbo].[{tableName.Replace("]", "]]")}]", conn);
            var rowsAffected = sqlCmd.ExecuteNonQuery();
            Logger.LogInformation($"Truncated table '[dbo].[{tableName}]', Row count: {rowsAffected}" );
        }

        /// <summary>
        /// Removes only the rows of one scenario, matched on scenario_name. Errors are logged and
        /// not rethrown, so a table without a scenario_name column keeps all its rows and the
        /// caller goes on loading.
        /// </summary>
        internal void DeleteFromTable(string tableName, string scenarioName, SqlConnection conn)
        {
            try
            {
                var sqlCmd = new SqlCommand($"delete from [dbo].[{tableName.Replace("]", "]]")}] where scenario_name=@scenarioName", conn);
                // The name is sent as a parameter; null becomes an empty string, which matches
                // rows whose scenario_name is empty.
                sqlCmd.Parameters.AddWithValue("@scenarioName", scenarioName ?? string.Empty);
                sqlCmd.CommandTimeout = conn.ConnectionTimeout;
                int rowsAffected = sqlCmd.ExecuteNonQuery();
                Logger.LogInformation($"Deleted records from '[dbo].[{tableName}]' for scenario '{scenarioName}', Row count: {rowsAffected}");
            }
            catch (Exception ex)
            {
                // The exact server message for a missing scenario_name column is matched so that
                // case gets its own log entry.
                if (ex.Message == "Invalid column name 'scenario_name'.")
                {
                    Logger.LogError(ex, "Invalid column name 'scenario_name' in table {0}.  No records deleted.",tableName);
                }
                else
                {
                    Logger.LogError(ex, "DeleteFromTable failed on " + tableName);
                }
            }
        }

        /// <summary>
        /// Returns an empty DataTable with the target table's columns and types. TOP 0 returns no
        /// rows, but Fill still builds the columns from the result schema. Throws unless conn is
        /// already open.
        /// </summary>
        public System.Data.DataTable CreateDataTable(string TableName, System.Data.SqlClient.SqlConnection conn)
        {
            if (conn.State != System.Data.ConnectionState.Open)
            {
                throw new Exception("Connection is not in open state.");
            }
            var sqlCmd = new SqlCommand($"SELECT TOP 0 * FROM [{TableName.Replace("]", "]]")}]", conn);
            var sqlAdapter = new SqlDataAdapter(sqlCmd);
            DataTable dt = new DataTable();
            sqlAdapter.Fill(dt);
            return dt;
        }


        /// <summary>
        /// Imports a comma delimited text file and loads it into a supplied table.
        /// </summary>
        /// <param name="fileName">Path+name of the file to be imported</param>
        /// <param name="dt">Table object that is created from CreateDataTable</param>
        /// <returns>Number of records added to the DataTable</returns>
        internal int LoadFileIntoDataTable(string fileName, DataTable dt)
        {
            // Check to see if the file exists before trying to continue.
            if (!File.Exists(fileName))
            {
                // A missing file is not an error: a warning is logged, no rows are added, and the
                // bulk copy then sends an empty table.
                Logger.LogWarning($"The file '{fileName}' does not exists and cannot be imported.");
                return 0;
            }

            // Configure Helper Search Settings
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Delimiter = FieldSeparator.ToString()
            };
            // The table converts the text of its other typed columns in the file's culture too.
            dt.Locale = CultureInfo.InvariantCulture;

            // Maps each lower-cased header name to its position in the file, so table columns
            // match file columns regardless of case or order. For the header
            // "Scenario_Name,Amount" it holds scenario_name→0 and amount→1. A later duplicate name
            // overwrites the earlier position.
            Dictionary<string, int> colList = new Dictionary<string, int>();
            // fileCount counts the header as 1 and then each data record, so headerOffset <
            // fileCount holds for every data record and all of them are added.
            int headerOffset = 1;
            int fileCount = 0;
            int rowCount = 0;
            int totalColumnCount = dt.Columns.Count;

            using (var sr = new StreamReader(fileName))
            {
                try
                {
                    using (var csv = new CsvReader(sr, csvConfig, false))
                    {
                        // Read header values
                        int colCnt = 0;
                        // Read followed by ReadHeader consumes the first record as the header;
                        // fields are then fetched by their position in it.
                        csv.Read();
                        csv.ReadHeader();
                        fileCount++;

                        var header = csv.HeaderRecord;

                        foreach (string column in header)
                        {
                            //Cache the control headers for quick lookup.  Make all colNames LC.
                            colList[column.ToLower()] = colCnt++;
                        }
                        Logger.LogInformation($"Found {colList.Count} fields in file header");


                        // Read each row of the file and create a new DataTable row.
                        while (csv.Read())
                        {
                            fileCount++;
                            // Sized to the table's columns and indexed by each column's Ordinal.
                            // Table columns absent from the file, and empty values in columns that
                            // are not Double, stay null.
                            object[] rowValues = new object[totalColumnCount];

                            if (headerOffset < fileCount)
                            {
                                foreach (DataColumn dtColumn in dt.Columns)
                                {
                                    if (colList.ContainsKey(dtColumn.ColumnName.ToLower()))
                                    {
                                        // get the value of the column, trim off spaces, trim off double quotes
                                        var value = csv.GetField(colList[dtColumn.ColumnName.ToLower()]).Trim().Trim('"');
                                        
                                        // determine which column data type, and convert the data taking into account SQL default values
                                        if (dtColumn.DataType.Name == "Double")
                                        {                                            
                                            // An empty numeric field becomes 0 rather than null.
                                            // Non-empty text is parsed with the invariant culture,
                                            // so "1.5" is read as 1.5, and text that is not a
                                            // number throws.
                                            if (String.IsNullOrEmpty(value))
                                            {
                                                // if value is null or empty using 0.
                                                rowValues[dtColumn.Ordinal] = 0d;
                                            } 
                                            else
                                            {
                                                // if it is a double, store that as a double
                                                rowValues[dtColumn.Ordinal] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                                            }                                            
                                        } 
                                        else if (!String.IsNullOrEmpty(value))
                                        {
                                            // if it is not a double and not null/empty, doesn't need to convert.
                                            rowValues[dtColumn.Ordinal] = value;
                                        }
                                    }
                                }
                                dt.Rows.Add(rowValues);
                                rowCount++;
                            }
                        }
                    }
                    // return the count of rows of data processed.
                    return rowCount;
                }
                catch (Exception ex)
                {
                    // catch exceptions from files not converting correctly and report the file and line number in the exception.
                    throw new Exception($"Error reading {fileName} at line {rowCount}",ex);
                }
            }
        }


        /// <summary>
        /// The note shown for this report is its connection string, or empty when none is set.
        /// </summary>
        public override void SetNote(Report report)
        {
            if (report.Settings.ContainsKey(MSSqlReportSettingsControl.CONNECTION_STRING))
            {
                report.Note = report.Settings[MSSqlReportSettingsControl.CONNECTION_STRING];
            }
            else
            {
                report.Note = String.Empty;
            }
        }

        /// <summary>
        /// This report type has no Tableau file, so the call always throws.
        /// </summary>
        public override void UpdateTableauFile(Report report)
        {
            throw new NotSupportedException();
        }




        /// <summary>
        /// Requires an AssignedReport that holds a connection string. Downloads every script under
        /// mssqlreports in the scripts container through the user's storage connection. The scripts
        /// run in name order against the report's database, and progress from 0 to 1 is reported
        /// through SendFinalizeMessage.
        /// </summary>
        public override void FinalizeSetup()
        {
            var connectionString = AssignedReport.Settings[MSSqlReportSettingsControl.CONNECTION_STRING];

            string container = "scripts";
            string scriptDir = "mssqlreports";
            bool isError = false;
            var fileList = new List<string>();
            fileList.AddRange(ListFilesOnCloud(RalraTia.Core.Config.Current.UserConnectionString, container, scriptDir));
            List<string> commandList = new List<string>();
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                conn.Open();
                conn.InfoMessage += Conn_InfoMessage;
                SendFinalizeMessage($"Connected to {conn.DataSource}", 0);
                // One command object is reused for every step, each time with a new CommandText.
                var cmd = new System.Data.SqlClient.SqlCommand();
                cmd.Connection = conn;
                string line = string.Empty;
                var totalScripts = fileList.Count();
                var currentScript = 0.0;
                var build = string.Empty;
                foreach (var item in fileList.OrderBy(t => t))
                {
                    SendFinalizeMessage($"Downloading script {item}");
                    commandList.Clear();
                    // split the script into commands at each "go" line.
                    using (var sr = DownloadFile(RalraTia.Core.Config.Current.UserConnectionString, container, item))
                    {
                        while (!sr.EndOfStream)
                        {
                            try
                            {

                                line = sr.ReadLine();
                                // USE statements in the scripts are rewritten to the database of
                                // the report's connection, so the scripts run there whatever
                                // database they name.
                                if (line.StartsWith("USE ["))
                                {
                                    line = "USE [" + conn.Database + "]";
                                }
                                // A line that is exactly "go", in any case and with no surrounding
                                // spaces, ends the current command. GO is a batch separator rather
                                // than T-SQL, so it is never sent. Blank lines are dropped and
                                // other lines are joined with newlines.
                                if (line.ToLower() == "go")
                                {
                                    commandList.Add(build);

                                    build = string.Empty;

                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(line))
                                    {
                                        build += line + Environment.NewLine;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, "Error parsing initialization script");
                            }
                        }
                    }

                    var stepCount = commandList.Count;
                    var currentStep = 0.0;
                    foreach (var command in commandList)
                    {
                        try
                        {
                            cmd.CommandText = command;
                            var msg = $"Executing script step\r\n {cmd.CommandText}";
                            Logger.LogInformation(msg);
                            // Progress is the share of finished scripts plus the current script's
                            // share scaled by its step fraction. With 4 scripts, at script index 2
                            // and step 5 of 10: 2/4 + 5/10 × 1/4 = 0.625.
                            SendFinalizeMessage(msg, currentScript/totalScripts + (currentStep/stepCount) * (1.0 / totalScripts));
                            

                            cmd.ExecuteNonQuery();

                        }
                        catch (Exception ex)
                        {
                            // A failed step is logged and flagged, and the remaining steps and
                            // scripts still run.
                            Logger.LogError(ex, "Error in initialization script");
                            isError = true;
                        }

                        currentStep++;
                    }
                    currentScript++;
                    
                }
            }
            // The final message reports progress 1 whether or not errors occurred.
            if (isError)
            {
                SendFinalizeMessage("Script Completed but there were errors. Please check error Log.", 1);
            }
            else
            {
                SendFinalizeMessage("Script Completed no errors detected.", 1);
            }
        }

        /// <summary>
        /// Receives server informational messages on connections opened in this class and passes
        /// them to the log and to finalize listeners, with no progress value.
        /// </summary>
        private void Conn_InfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            Logger.LogInformation("Server Msg:  " + e.Message);
            SendFinalizeMessage(e.Message);
        }
    }

}
