/*
 * Edits a report definition and prepares it for export. The project/scenario tree, the list of
 * report types and the list of view templates are built from the main view model and from blob
 * storage, either on a background task or directly in the editing constructor. FinalizeReport
 * copies the user's selections into Report, lets the selected report type finish its setup, then
 * optionally downloads a view template. Progress text arrives as ReportFinalizeMessage through the
 * weak-reference messenger, and the template download also reports through that handler; both
 * append to FinalizeLog.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace RalraTia.Client.WPF.ViewModels
{
    public class EditReportViewModel : ViewModelBase
    {
        #region Fields/Properties

        private bool _AddingRecord;
        private Models.Report _Report;

        Reports.IReportImplementation _SelectedType;
        private string _FinalizeLog = string.Empty;
        bool _SetupComplete;
        double _FinalizeProgress = .25;
        private SmartCollection<Models.ReportProjectTreeItem> _AvailableReports = new SmartCollection<Models.ReportProjectTreeItem>();
        private Models.ReportViewItem _SelectedRptViewItem;
        private SmartCollection<Models.ReportViewItem> _AvailableReportViews = new SmartCollection<Models.ReportViewItem>();

        /// <summary>
        /// Title is derived from this flag, so a change raises notifications for both properties.
        /// </summary>
        public bool AddingRecord
        {
            get { return _AddingRecord; }
            set
            {
                if (value != _AddingRecord)
                {
                    _AddingRecord = value;
                    this.OnPropertyChanged(b => b.AddingRecord);
                    this.OnPropertyChanged(b => b.Title);
                }
            }
        }

        /// <summary>
        /// Rebuilds the include map from the tree's three-state checkboxes. A project that is fully
        /// checked (true) is stored as one entry, and its children are not added. A partly checked
        /// project (null) adds only its checked scenarios. An unchecked project (false) adds
        /// nothing. For example, project P1 with scenarios S1 checked and S2 unchecked shows as
        /// null, so the map becomes {S1: "Scenario"}.
        /// </summary>
        private void UpdateProjectsInReport()
        {
            Report.ProjectsOrScenariosToInclude.Clear();
            foreach (var project in ProjectTree)
            {
                if (project.Selected == true)
                {
                    Report.ProjectsOrScenariosToInclude[project.ID] = project.ItemType;
                }
                if (project.Selected == null)
                {
                    foreach (var item in project.Children)
                    {
                        if (item.Selected == true)
                        {
                            Report.ProjectsOrScenariosToInclude[item.ID] = item.ItemType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily, so reading it never gives null; the tree loaders and FinalizeReport rely
        /// on that.
        /// </summary>
        public Models.Report Report
        {
            get
            {
                if (_Report == null) _Report = new Models.Report();
                return _Report;
            }
            set
            {
                if (value != _Report)
                {
                    _Report = value;
                    this.OnPropertyChanged(b => b.Report);
                }
            }
        }

        public string Title
        {
            get
            {
                if (AddingRecord)
                {
                    return "Add new Report";
                }
                else
                {
                    return "Edit Report";
                }
            }
        }

        /// <summary>
        /// Null is ignored, so a failed lookup leaves the previous type (or none) in place. A new
        /// type is bound to the current Report, and Report.Type is set to its Name so the choice is
        /// saved with the report.
        /// </summary>
        public Reports.IReportImplementation SelectedType
        {
            get => _SelectedType;
            set
            {
                if (value != _SelectedType && value != null)
                {
                    _SelectedType = value;
                    _SelectedType.AssignedReport = Report;
                    this.OnPropertyChanged(b => b.SelectedType);
                    this.OnPropertyChanged(b => b.TypeSelected);
                    Report.Type = _SelectedType.Name;
                }
            }
        }

        public bool TypeSelected => SelectedType != null;

        /// <summary>
        /// Taken from the shared report view model each time it is read; the list is not cached
        /// here.
        /// </summary>
        public IEnumerable<Reports.IReportImplementation> AvailableTypes => ViewModelLocator.ReportViewModel.ReportImplementations;

        public SmartCollection<Models.ReportProjectTreeItem> ProjectTree { get; set; }

        public string FinalizeLog
        {
            get => _FinalizeLog;
            set
            {
                if (value != _FinalizeLog)
                {
                    _FinalizeLog = value;
                    this.OnPropertyChanged(b => b.FinalizeLog);
                }
            }
        }

        public bool SetupComplete
        {
            get => _SetupComplete;
            set
            {
                if (value != _SetupComplete)
                {
                    _SetupComplete = value;
                    this.OnPropertyChanged(b => b.SetupComplete);
                }
            }
        }

        public double FinalizeProgress
        {
            get => _FinalizeProgress;
            set
            {
                if (value != _FinalizeProgress)
                {
                    _FinalizeProgress = value;
                    this.OnPropertyChanged(b => b.FinalizeProgress);
                }
            }
        }

        public SmartCollection<Models.ReportProjectTreeItem> AvailableReports
        {
            get => _AvailableReports;
            set
            {
                if (value != _AvailableReports)
                {
                    _AvailableReports = value;
                    this.OnPropertyChanged(b => b.AvailableReports);
                }
            }
        }

        public SmartCollection<Models.ReportViewItem> AvailableReportViews
        {
            get => _AvailableReportViews;
            set
            {
                if (value != _AvailableReportViews)
                {
                    _AvailableReportViews = value;
                    this.OnPropertyChanged(b => b.AvailableReportViews);
                }
            }
        }

        public Models.ReportViewItem SelectedRptViewItem
        {
            get => _SelectedRptViewItem;
            set
            {
                if (value != null && value != _SelectedRptViewItem)
                {
                    _SelectedRptViewItem = value;
                    this.OnPropertyChanged(b => b.SelectedRptViewItem);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Registers for finalize messages before loading. In designer mode the storage and project
        /// loads are skipped. LoadData is not awaited, so the constructor returns while the lists
        /// are still filling.
        /// </summary>
        public EditReportViewModel()
        {
            WeakReferenceMessenger.Default.Register<Models.ReportFinalizeMessage>(this, OnReportFinalizeReceived);
            ProjectTree = new SmartCollection<Models.ReportProjectTreeItem>();
            if (!IsInDesignMode)
            {
                LoadData();
            }
            FinalizeLog = "Test";
            FinalizeProgress = .5;
        }

        /// <summary>
        /// Report must be assigned before LoadProjectTree, because the tree's checkbox states are
        /// read from Report.ProjectsOrScenariosToInclude.
        /// </summary>
        public EditReportViewModel(Models.Report reportToEdit)
        {
            Report = reportToEdit;
            WeakReferenceMessenger.Default.Register<Models.ReportFinalizeMessage>(this, OnReportFinalizeReceived);

            ProjectTree = new SmartCollection<Models.ReportProjectTreeItem>();
            LoadProjectTree();
            LoadAvailableReports();
            LoadAvailableRptViews();

            // Matches the saved Report.Type against the available type names. If nothing matches,
            // null is passed and the setter ignores it, so TypeSelected stays false.
            SelectedType = AvailableTypes.Where(t => t.Name == reportToEdit.Type).FirstOrDefault();

        }

        /// <summary>
        /// Appends one line per message. Progress is updated only when the message carries a value,
        /// so text-only messages such as the template-download notice leave the bar where it is.
        /// </summary>
        private void OnReportFinalizeReceived(object recipient, Models.ReportFinalizeMessage message)
        {
            FinalizeLog += message.Message + Environment.NewLine;
            if (message.Progress.HasValue) FinalizeProgress = message.Progress.Value;
        }
        private async Task LoadData()
        {
            await Task.Run(() =>
            {
                LoadProjectTree();
                LoadAvailableReports();
                LoadAvailableRptViews();
            });

        }

        /// <summary>
        /// Notifications are suspended while the tree is rebuilt, then resumed with a single
        /// refresh. The tree has one node per project, with its scenarios as children.
        /// </summary>
        private void LoadProjectTree()
        {
            ProjectTree.SuspendCollectionChangeNotification();
            ProjectTree.Clear();
            foreach (var x in ViewModelLocator.MainViewModel.Projects)
            {
                Models.ReportProjectTreeItem parProject = new Models.ReportProjectTreeItem(ProjectTree)
                {
                    ID = x.ProjectID,
                    Name = x.Name,
                    Description = x.Description,
                    ItemType = "Project",
                    Allow3State = true
                };
                ProjectTree.Add(parProject);
                foreach (var s in x.Scenarios)
                {
                    Models.ReportProjectTreeItem childProject = new Models.ReportProjectTreeItem()
                    {
                        Name = s.Name,
                        Description = s.Description,
                        ID = s.ScenarioID,
                        ItemType = "Scenario",
                        Allow3State = false
                    };
                    parProject.Children.Add(childProject);
                    childProject.Selected = Report.ProjectsOrScenariosToInclude.ContainsKey(s.ScenarioID);
                }
                // A project whose own ID is in the map is fully checked. Otherwise it is
                // indeterminate (null) if any child is checked, else unchecked. This mirrors the
                // encoding that UpdateProjectsInReport reads back.
                parProject.Selected = Report.ProjectsOrScenariosToInclude.ContainsKey(x.ProjectID) ? true : parProject.Children.Any(t => t.Selected == true) ? null : false;
            }
            ProjectTree.ResumeCollectionChangeNotification(true);
        }
        /// <summary>
        /// The first entry is a "None" placeholder; ProcessReportView skips any download when it is
        /// selected.
        /// </summary>
        private void LoadAvailableRptViews()
        {
            AvailableReportViews.SuspendCollectionChangeNotification();
            AvailableReportViews.Clear();
            AvailableReportViews.Add(new Models.ReportViewItem()
            {
                Name = "None"
            });
            Core.Azure.BlobStorage reportViewStorage = new Core.Azure.BlobStorage(Core.Config.Current);
            reportViewStorage.ContainerName = "templates";
            // Lists template file names under the "rpt" prefix in the "templates" container.
            var files = reportViewStorage.GetFileNames("rpt");
            foreach (var f in files)
            {
                Models.ReportViewItem file = new Models.ReportViewItem() { FilePath = f };
                file.Name = Path.GetFileNameWithoutExtension(f);
                // Only a ".twb" extension gives the Tableau type. Every other extension falls
                // through to the PowerBI type, which decides the save-dialog filter later.
                if (Path.GetExtension(f) == ".twb")
                {
                    file.Type = Models.ReportViewItemType.Tableau;
                    file.IconPath = "/Images/Tableau.png";
                }
                else
                {
                    file.Type = Models.ReportViewItemType.PowerBI;
                    file.IconPath = "/Images/PowerBI.png";
                }
                AvailableReportViews.Add(file);
            }
            AvailableReportViews.ResumeCollectionChangeNotification(true);
        }
        /// <summary>
        /// Gathers the distinct report type names from every storage container and places them,
        /// sorted, as children of one "All" root.
        /// </summary>
        private void LoadAvailableReports()
        {
            SmartCollection<string> reportTypes = new SmartCollection<string>();
            Models.ReportProjectTreeItem all = new Models.ReportProjectTreeItem()
            {
                Name = "All",
                ItemType = "All",
                Allow3State = true
            };
            Core.Azure.BlobStorage reportStorage = new Core.Azure.BlobStorage(Core.Config.Current);
            List<string> containers = new List<string>();
            containers.AddRange(reportStorage.GetContainerNames());
            foreach (var v in containers)
            {
                reportStorage.ContainerName = v;
                // Each name comes back with the "Report/" prefix, which is stripped. A type found
                // in several containers is added once, because of the Contains check.
                var files = reportStorage.GetFileNames("Report");
                foreach (var f in files)
                {
                    string typeName = f.Replace("Report/", "");
                    if (!reportTypes.Contains(typeName)) reportTypes.Add(typeName);
                }
            }
            AvailableReports.SuspendCollectionChangeNotification();
            AvailableReports.Clear();
            foreach (var type in reportTypes.OrderBy(t => t))
            {
                all.Children.Add(new Models.ReportProjectTreeItem()
                {
                    Name = type,
                    ItemType = "Report"
                });
            }
            // Checked by default, so a new report includes all report types unless the user
            // narrows the selection.
            all.Selected = true;
            AvailableReports.Add(all);
            AvailableReports.ResumeCollectionChangeNotification(true);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Requires SelectedType to be set. Only the first fully checked project is named. If none
        /// is fully checked, the name ends with "of ", for example "X Export of ".
        /// </summary>
        private void CalculateTitle()
        {
            string title = $"{SelectedType.Name} Export of ";
            var project = ProjectTree.Where(t => t.Selected == true).FirstOrDefault();
            if (project != null)
            {
                title += "Project " + project.Name;
            }
            Report.Name = title;
        }

        private void UpdateNote()
        {
            SelectedType.SetNote(Report);
        }

        /// <summary>
        /// Runs the whole finalize sequence off the calling thread. Report is filled from the UI
        /// selections (projects, name, note, included reports) before the type's FinalizeSetup and
        /// before the view template is processed. SetupComplete is raised last, after the blocking
        /// template step has finished.
        /// </summary>
        public async Task FinalizeReport()
        {
            await Task.Run(() =>
                    {
                        Thread.Sleep(300);
                        UpdateProjectsInReport();
                        CalculateTitle();
                        UpdateNote();
                        UpdateIncludedReports();
                        if (SelectedType != null) SelectedType.FinalizeSetup();
                        ProcessReportView();
                        SetupComplete = true;
                    });


        }

        /// <summary>
        /// Reads only the first AvailableReports item, which is the "All" root built by
        /// LoadAvailableReports. A fully checked root sets IncludeAllReports and leaves the list
        /// empty. For a root that is indeterminate or unchecked, the list holds each checked child
        /// name.
        /// </summary>
        private void UpdateIncludedReports()
        {
            var reports = AvailableReports.FirstOrDefault();

            if (reports != null)
            {
                if (reports.Selected == true)
                {
                    Report.IncludeAllReports = true;
                    Report.ReportsToInclude.Clear();
                }
                else
                {
                    Report.IncludeAllReports = false;
                    Report.ReportsToInclude.Clear();
                    foreach (var r in reports.Children)
                    {
                        if (r.Selected == true)
                        {
                            Report.ReportsToInclude.Add(r.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no report type is selected.
        /// </summary>
        public void ProcessReportData()
        {
            if (SelectedType != null)
            {
                SelectedType.ProcessReport(Report, null);
            }
        }

        /// <summary>
        /// Does nothing when no template is chosen or the "None" placeholder is selected.
        /// </summary>
        private void ProcessReportView()
        {
            if (SelectedRptViewItem != null && SelectedRptViewItem.Name != "None")
            {
                // The save dialog runs on a dedicated thread set to the STA apartment, which
                // Windows Forms dialogs require. Join blocks the finalize task until the dialog
                // and download are done.
                Thread thread = new Thread(() =>
                {
                    bool updateTableauFile = false;
                    using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                    {
                        saveFileDialog.InitialDirectory = ViewModelLocator.SettingsViewModel.ReportTargetDirectory;
                        if (SelectedRptViewItem.Type == Models.ReportViewItemType.Tableau)
                        {
                            saveFileDialog.Filter = "Tableau Files (*.twb)|*.twb|All files (*.*)|*.*";
                        }
                        else
                        {
                            saveFileDialog.Filter = "PowerBI (*.pbix)|*.pbix|All files (*.*)|*.*";
                        }
                        // The template's own file name is offered as the default target name.
                        saveFileDialog.FileName = Path.GetFileName(SelectedRptViewItem.FilePath);
                        saveFileDialog.RestoreDirectory = true;

                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            Report.ReportViewPath = saveFileDialog.FileName;
                            if (SelectedRptViewItem.Type == Models.ReportViewItemType.Tableau)
                            {
                                updateTableauFile = true;
                            }
                        }
                        else
                        {
                            // Cancelling returns from the thread body. Nothing is downloaded, and
                            // Report.ReportViewPath keeps its earlier value.
                            return;
                        }
                    }

                    Core.Azure.BlobStorage reportViewFile = new Core.Azure.BlobStorage(Core.Config.Current);
                    reportViewFile.ContainerName = "templates";
                    // Copies the template from the "templates" container to the path the user
                    // chose.
                    reportViewFile.DownloadFile(SelectedRptViewItem.FilePath, Report.ReportViewPath, false);
                    OnReportFinalizeReceived(this, new Models.ReportFinalizeMessage()
                    {
                        Message = "Download Report Template " + Path.GetFileName(SelectedRptViewItem.FilePath) + " Complete"
                    });
                    // Only a .twb template saved through the dialog triggers the type's file
                    // update, and only when a type is selected.
                    if (updateTableauFile && SelectedType != null)
                    {
                        SelectedType.UpdateTableauFile(Report);
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
        }
        #endregion
    }
}
