/*
 * Edits the SQL Server report's settings through a control bound to itself, reading and writing
 * the connection string and the truncation choice directly in the assigned report's settings. Its
 * string constants are the settings keys that MSSqlReport reads. Assigning a report raises change
 * notifications for both values, so the bindings re-read them from the new report. The control
 * also edits and tests the connection and shows help for the truncation option.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.Reports
{
    /// <summary>
    /// Interaction logic for MSSqlReportSettingsControl.xaml
    /// </summary>
    public partial class MSSqlReportSettingsControl : UserControl, INotifyPropertyChanged
    {
        public MSSqlReportSettingsControl()
        {
            this.InitializeComponent();
            this.DataContext = null;
            // XAML bindings resolve against this control's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Key under which the connection string is stored in the report's settings; MSSqlReport
        /// reads the same key.
        /// </summary>
        public const string CONNECTION_STRING = "Connection String";

        private Report _assignedReport = null;

        public Report AssignedReport
        {
            get
            {
                return _assignedReport;
            }
            set
            {
                if (value!=_assignedReport)
                {
                    // Raising the notifications is enough, because the getters read straight from
                    // the report.
                    _assignedReport = value;
                    this.OnPropertyChanged("ConnectionString");
                    this.OnPropertyChanged(IS_TRUNCATE_ENABLED);
                }
            }
        }

        public string Log
        {
            get { return _log; }
            set 
            {
                if (_log!=value)
                {
                    _log = value;
                    OnPropertyChanged("Log");
                }
            }
        }

        /// <summary>
        /// Appends one line; on the first call the null Log concatenates as empty text.
        /// </summary>
        public void AddLogMessage(string message)
        {
            Log = Log + message + Environment.NewLine;
        }



        public string ConnectionString
        {
            get
            {
                if (AssignedReport != null && AssignedReport.Settings.ContainsKey(CONNECTION_STRING))
                {
                    return AssignedReport.Settings[CONNECTION_STRING];
                }
                else
                {
                    return string.Empty;
                }
            }
            // Writes directly into the assigned report's settings, so a report must be assigned
            // before this is set.
            set
            {
                AssignedReport.Settings[CONNECTION_STRING] = value;
                OnPropertyChanged("ConnectionString");
            }
        }

        /// <summary>
        /// Serves both as the settings key and, because it equals the property name, as the name
        /// raised in change notifications.
        /// </summary>
        public const string IS_TRUNCATE_ENABLED = "IsTruncateEnabled";
        private string _log;
        private RelayCommand _CMDHelpTableTruncate;

        /// <summary>
        /// Defaults to true when there is no report, no stored value or unparsable text. The value
        /// is stored as "True" or "False" by bool.ToString, and MSSqlReport reads it back with
        /// Convert.ToBoolean.
        /// </summary>
        public bool IsTruncateEnabled
        {
            get
            {
                if (AssignedReport != null && AssignedReport.Settings.ContainsKey(IS_TRUNCATE_ENABLED))
                {
                    bool val = true;
                    if (bool.TryParse(AssignedReport.Settings[IS_TRUNCATE_ENABLED], out val))
                    {
                        return val;
                    }
                }
                return true;
            }
            set
            {
                AssignedReport.Settings[IS_TRUNCATE_ENABLED] = value.ToString();
                OnPropertyChanged(IS_TRUNCATE_ENABLED);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Button_Click_EditConnection(object sender, RoutedEventArgs e)
        {            
            MSSqlConnectionView msSqlConnectionView = new MSSqlConnectionView(ConnectionString);

            // Only an accepted dialog replaces the connection string; cancelling or closing keeps
            // the old one.
            if(msSqlConnectionView.ShowDialog() == true)
            {
                ConnectionString = msSqlConnectionView.ConnectionBuilder.ConnectionString;
            }
        }

        /// <summary>
        /// The outcome goes to the Log text: a success line, or the exception message when Open
        /// fails.
        /// </summary>
        private void Button_Click_TestConnection(object sender, RoutedEventArgs e)
        {
            AddLogMessage("Testing Sql Connection");
            string msg = String.Empty;

            try
            {

                using (var conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    conn.Open();

                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        msg = $"Connected successfuly";
                        AddLogMessage(msg);
                    }
                    else
                    {
                        msg = $"Connection {conn.State.ToString()}";               
                    }
                }
            }
            catch (System.Exception ex)
            {
                AddLogMessage("Failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public RelayCommand CMDHelpTableTruncate => _CMDHelpTableTruncate??=new RelayCommand(OnCMDHelpTableTruncate);

        private void OnCMDHelpTableTruncate()
        {
            String[] lines = new String[] { "If Table Truncate setting is enabled, when your reports are processed or refreshed, the tables will be truncated in bulk instead of deleted by scenario.", "This option will result in faster performance but may not be merited if you have other data in your database that you need to retain." };

            var tb = new TextBlock();
            tb.Width = 300;
            tb.TextWrapping = TextWrapping.Wrap;
            // Paragraphs are separated by a blank line, and the fixed width of 300 makes the text
            // wrap inside the alert.
            tb.Text = string.Join("\r\n\n", lines);
            RadWindow.Alert(new DialogParameters()
            {
                Header = "Help - Table Truncate Setting",
                Content = tb
            });
        }
    }
}
