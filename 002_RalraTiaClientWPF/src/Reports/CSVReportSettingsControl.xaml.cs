/*
 * Settings panel that edits the "Target Directory" entry of the assigned report. The control is
 * its own DataContext, and TargetDir reads and writes straight into the report's Settings, so no
 * separate save step exists. The folder browser button sets that same property.
 */
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;
using RalraTia.Client.WPF.Models;
using System.ComponentModel;

namespace RalraTia.Client.WPF.Reports
{
    /// <summary>
    /// Interaction logic for CSVReportSettingsControl.xaml
    /// </summary>
    public partial class CSVReportSettingsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Must match the key CSVReport reads in SetNote, WriteReports, UpdateTableauFile and
        /// FinalizeSetup.
        /// </summary>
        private const string SETTING_NAME = "Target Directory";
        private Report _assignedReport;

        public Report AssignedReport
        {
            get => _assignedReport;
            set
            {
                if (value != _assignedReport)
                {
                    _assignedReport = value;
                    // Raising TargetDir makes the bound field show the newly assigned report's
                    // directory.
                    OnPropertyChanged("TargetDir");

                }

            }
        }

        public CSVReportSettingsControl(Report parent)
        {
            InitializeComponent();
            AssignedReport = parent;


            DataContext = null;
            DataContext = this;

        }

        public string TargetDir
        {
            get
            {
                // With no report, or no stored value yet, the field shows an empty string.
                if (AssignedReport != null && AssignedReport.Settings.ContainsKey(SETTING_NAME))
                {
                    return AssignedReport.Settings[SETTING_NAME];
                }
                else
                {
                    //manually set defaults that may apply to the case when the user starts with a fresh report.
                    return string.Empty;
                }
            }

            set
            {
                // Needs AssignedReport to be non-null. The value is stored in the report itself.
                AssignedReport.Settings[SETTING_NAME] = value;
                OnPropertyChanged("TargetDir");
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (Forms.FolderBrowserDialog fbd = new Forms.FolderBrowserDialog())
            {
                Forms.DialogResult result = fbd.ShowDialog();

                // Cancelling the dialog leaves the current directory unchanged.
                if (result == Forms.DialogResult.OK)
                {
                    TargetDir = fbd.SelectedPath;
                }
            }
        }
    }
}
