/*
 * A page that lists a project's scenarios: it builds its own ScenarioViewModel from the given
 * project and turns files dropped on the tile list into new scenarios. Each dropped .xlsm file
 * becomes a Scenario named after the file and authored by the current settings user name. The
 * scenario is linked back to the view model and project, added to the view model's list, and
 * followed by a project update.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;

using RalraTia.Client.WPF.Models;
using Microsoft.Extensions.Logging;
using Telerik.Windows.Controls;
using RalraTia.Client.WPF.ViewModels;


namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for ScenarioView.xaml
    /// </summary>
    public partial class ScenarioView : Page
    {


        public ScenarioViewModel ViewModel { get; set; }

        public ScenarioView(Project project)
        {
            InitializeComponent();

            ViewModel = new ScenarioViewModel(project);
            this.DataContext = ViewModel;

        }

        private void RadTileList_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var droppedfiles = e.Data.GetData(DataFormats.FileDrop) as string[];

                if (droppedfiles != null)
                {
                    foreach (var filename in droppedfiles)
                    {
                        if (!string.IsNullOrEmpty(filename))
                        {
                            // The comparison is exact and case-sensitive, so "Book.xlsm" is added
                            // but "Book.XLSM" and ".xlsx" files are skipped.
                            if (Path.GetExtension(filename) == ".xlsm")
                            {
                                Scenario s = new Scenario() { ParentViewModel = ViewModel };
                                s.Author = ViewModelLocator.SettingsViewModel.UserName;
                                s.Name = Path.GetFileNameWithoutExtension(filename);
                                s.ExcelFile = filename;
                                //Set Project in Scenario for recovery
                                s.ParentProject = ViewModel.Project;
                                ViewModel.Scenarios.Add(s);
                                // This runs once per added file, so dropping three workbooks
                                // updates the project three times.
                                ViewModel.Project.UpdateProject(false);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void RadTileList_DragEnter(object sender, DragEventArgs e)
        {

        }

        private void RadTileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
