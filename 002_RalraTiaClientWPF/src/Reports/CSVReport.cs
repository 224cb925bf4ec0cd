/*
 * Merges the CSV files listed in a report into one output file per distinct file name, in the
 * directory stored under the "Target Directory" setting. The first non-empty source for each name
 * keeps its header line, and every later source has its first line dropped. UpdateTableauFile
 * points the Tableau file's "textscan" connections at that same directory. FinalizeSetup makes
 * sure the directory exists. The settings control is created lazily, and assigning a new report
 * pushes that report into the control.
 */
using Meziantou.WpfFontAwesome;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Logging;
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.IO;
using System.Xml;

namespace RalraTia.Client.WPF.Reports
{
    public class CSVReport : ReportBase, IReportImplementation
    {
        /// <summary>
        /// Built once, by whichever runs first: the SetupUI getter or the AssignedReport setter.
        /// After that it is reused, and only its AssignedReport is swapped.
        /// </summary>
        private CSVReportSettingsControl setupUI;
        private Report _assignedReport;

        public CSVReport()
        {
            Name = "CSV File";
            Description = "Generates Comma separated value files that contains the selected report data.";
            Icon = FontAwesomeRegularIcon.FileCsv;
            HelpURL = ViewModelLocator.SettingsViewModel.UserGuideUrl;
        }

        public override UserControl SetupUI
        {
            get
            {
                if (setupUI == null)
                {
                    // If the getter runs before any report is assigned, the control gets null
                    // here. A later AssignedReport assignment fills it in through the setter
                    // below.
                    setupUI = new CSVReportSettingsControl(this.AssignedReport);
                }

                return setupUI;
            }
        }

        public override Report AssignedReport
        {
            get { return _assignedReport; }
            set
            {
                // Assigning the same report again does nothing. A different report updates the
                // existing control, which raises TargetDir so the bound field re-reads the new
                // report's directory.
                if (value != _assignedReport)
                {
                    _assignedReport = value;
                    if (setupUI == null)
                        setupUI = new CSVReportSettingsControl(_assignedReport);
                    else
                        setupUI.AssignedReport = _assignedReport;
                }
            }
        }

        /// <summary>
        /// The note mirrors the target directory, or is empty when the setting was never stored.
        /// </summary>
        public override void SetNote(Report report)
        {
            if (report.Settings.ContainsKey("Target Directory"))
            {
                report.Note = report.Settings["Target Directory"];
            }
            else
            {
                report.Note = string.Empty;
            }
        }

        public override void WriteReports(Report report, string ScenarioID)
        {
            // The same size is used for the char chunk read from each source and for the
            // StreamWriter buffer.
            int bufferSize = 1024 * 1024; //1MB buffer
            int charsRead = 0;
            char[] buffer = new char[bufferSize];

            // A missing or empty target directory means nothing is written and no error is raised.
            if (report.Settings.ContainsKey("Target Directory") && !string.IsNullOrEmpty(report.Settings["Target Directory"]))
            {
                string outPath = report.Settings["Target Directory"];

                if (!Directory.Exists(outPath))
                    Directory.CreateDirectory(outPath);

                // Each distinct FileName becomes one output file. For example, entries "a.csv" at
                // two paths plus one "b.csv" give a.csv (both sources merged in list order) and
                // b.csv.
                foreach (var fileName in (from t in report.FilesToProcess select t.FileName).Distinct())
                {
                    try
                    {
                        // Tracked per output file. It flips only after a source is actually
                        // copied, so a missing or empty first source does not cost the output its
                        // header.
                        bool isFirst = true;

                        //the using operator will flush and close the write when the operation is complete.
                        using (StreamWriter output = new StreamWriter(Path.Combine(outPath, fileName), false, Encoding.UTF8, bufferSize))
                        {
                            foreach (var file in report.FilesToProcess.Where(t => t.FileName == fileName))
                            {
                                StatusBarManager.Current.StatusMessage = "Preparing " + file.FileName + " for report " + report.Name;

                                string path = file.FilePath;

                                FileInfo stats = new FileInfo(path);

                                // Missing or zero-length sources are skipped and do not change
                                // isFirst.
                                if (!stats.Exists || stats.Length <= 0)
                                { //if the file doesn't exist, then just jump to the next file.
                                    continue;
                                }

                                using (StreamReader input = new StreamReader(path))
                                {
                                    if (input != null)
                                    {
                                        //the first file should keep the header, the others should be skipped
                                        if (isFirst)
                                        {
                                            // Copies the whole file in chunks of up to bufferSize
                                            // characters, header included.
                                            charsRead = input.Read(buffer, 0, bufferSize);

                                            while (charsRead > 0)
                                            {
                                                output.Write(buffer, 0, charsRead);
                                                output.Flush();
                                                charsRead = input.Read(buffer, 0, bufferSize);
                                            }

                                            isFirst = false;
                                        }
                                        else
                                        {
                                            //read the header (discard) then append the rest of the lines
                                            input.ReadLine(); //reads the header row of every subsequent file (discards)
                                            // After the header line is consumed, the rest is
                                            // copied unchanged. For example, "h\n1\n" followed by
                                            // "h\n2\n" yields "h\n1\n2\n", whatever header the
                                            // later file had.
                                            charsRead = input.Read(buffer, 0, bufferSize);

                                            while (charsRead > 0)
                                            {
                                                output.Write(buffer, 0, charsRead);
                                                output.Flush();
                                                charsRead = input.Read(buffer, 0, bufferSize);
                                            }
                                        }
                                    }
                                }
                            }
                            output.Flush();
                            output.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // Rethrowing stops the loop, so later file names are not written. The
                        // partly written output file is not deleted here.
                        Logger.LogError(e, "WriteReports failed.");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the Tableau file in place so its text connections read from the report's target
        /// directory.
        /// </summary>
        public override void UpdateTableauFile(Report report)
        {
            string tdfPath = report.ReportViewPath;
            string virtualDir = report.Settings["Target Directory"];


            if (!File.Exists(tdfPath))
            {
                throw new Exception("Unable to update the Tableau File '" + tdfPath + "' because it does not exist.");
            }

            SendFinalizeMessage("Configuring data sources in Tableau file.");

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // document.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(tdfPath);

            // Matches "connection" elements at any depth in the document.
            var list = xmlDoc.GetElementsByTagName("connection");
            int connectionChanges = 0;

            foreach (XmlNode t in list)
            {
                try
                {
                    // An element without a "class" or "directory" attribute throws here. The
                    // exception is logged and the loop moves on to the next connection.
                    if (t.Attributes["class"].Value == "textscan") //only textscan connections are supported
                    {
                        t.Attributes["directory"]!.Value = virtualDir;
                        connectionChanges++;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "UpdateTableauFile");
                }
            }

            // Saved even when no connection changed.
            xmlDoc.Save(tdfPath);

            SendFinalizeMessage("Tableau configuration complete");
        }

        public override void FinalizeSetup()
        {
            // Requires AssignedReport to be set and to hold a target directory before the call.
            string tdfPath = AssignedReport.Settings["Target Directory"]; //the output directory can be customized by the user so the target directory is used.

            // The second argument (0 here, 1 below) is passed to SendFinalizeMessage at the start
            // and end of setup.
            SendFinalizeMessage("Finalizing CSV Report setup.", 0);

            if (!Directory.Exists(tdfPath))
            {
                Directory.CreateDirectory(tdfPath);
            }
            
            SendFinalizeMessage("Target Directory " + tdfPath + " is ready for use.", 1);
        }
    }
}
