/*
 * Holds the state for a form that creates a new scenario in a project, and offers cloud templates
 * or existing project scenarios as the new scenario's source. Outside design mode, the constructor
 * lists the template file names from blob storage. The name setters keep proposing a target path
 * under the local working directory. The file-picker commands let the user override the source and
 * target paths. Changes to ProjectName or Name overwrite TargetFile, so a target chosen earlier
 * through a dialog is replaced whenever either of them changes afterwards.
 */
using CommunityToolkit.Mvvm.Input;
using RalraTia.Client.WPF.Models;
using RalraTia.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RalraTia.Client.WPF.ViewModels
{
    public class AddScenarioViewModel : ViewModelBase
    {
        /// <summary>
        /// Created in the constructor and pointed at the "templates" container. It stays null in
        /// design mode.
        /// </summary>
        public Core.Azure.BlobStorage blobStorage;
        private string _ProjectName = string.Empty;
        private string _SourceType = string.Empty;
        private string _Name = string.Empty;
        private string _Description = string.Empty;
        private string _TargetFile = string.Empty;
        private string _SourceFile = string.Empty;
        private SmartCollection<string> _CloudTemplates = new SmartCollection<string>();
        private string _SelectedCloudTemplate;
        private SmartCollection<Scenario> _AvailableScenarios = new SmartCollection<Scenario>();
        private Scenario _SelectedScenario;

        public AddScenarioViewModel()
        {
            // In design mode, blob storage is never contacted and CloudTemplates stays empty.
            if (!IsInDesignMode)
            {
                // get list of sceario templates
                blobStorage = new Core.Azure.BlobStorage(RalraTia.Core.Config.Current, Core.Config.Current.UserBlobEndPoint);
                blobStorage.ContainerName = "templates";
                // Only bare file names are kept, because Path.GetFileName strips any folder prefix
                // from each listed blob. For example, "a/b/plan.xlsm" becomes "plan.xlsm".
                CloudTemplates.Repopulate(
                    blobStorage.GetFileNames("xls")
                    .Select(t => Path.GetFileName(t))
                    );
            }
        }

        #region " Properties "



        /// <summary>
        /// Property ProjectName. The name of hte project the new scenario will belong to.
        /// </summary>
        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                // The equality guard means that assigning the current value again raises no
                // notification and leaves TargetFile untouched.
                if (value != _ProjectName)
                {
                    _ProjectName = value;
                    this.OnPropertyChanged(b => b.ProjectName);
                    // This runs after the field is updated, so the suggested path uses the new
                    // project name.
                    SuggestTargetName();
                }
            }
        }

        /// <summary>
        /// Property SourceType. The value of the drop down selector used to determine what to use as the new Scenario's source.
        /// </summary>
        public string SourceType
        {
            get { return _SourceType; }
            set
            {
                if (value != _SourceType)
                {
                    _SourceType = value;
                    this.OnPropertyChanged(b => b.SourceType);
                }
            }
        }

        /// <summary>
        /// Property Name. The name of the scenario.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    // The comparison is ordinal and case-sensitive, so "Base" and "base" count as
                    // different names. The check covers only what AvailableScenarios holds when
                    // the value is set.
                    if (AvailableScenarios.Any(t => t.Name == value))
                    {
                        throw new Exception("ScenarioID name is already used in this project");
                    }
                    // This check runs after the duplicate check. A name of 256 characters that is
                    // also a duplicate reports the duplicate error.
                    if(value.Length >255)
                    {
                        throw new Exception("Scenario Name cannot be longer than 255 characters");
                    }
                    _Name = value;
                    this.OnPropertyChanged(b => b.Name);
                    // The target suggestion is rebuilt from the new name, e.g. Name "Base" gives
                    // "...\Alpha\Base.xlsm".
                    SuggestTargetName();
                }
            }
        }

        /// <summary>
        /// Property Description. The description of the Scenario
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.OnPropertyChanged(b => b.Description);
                }
            }
        }

        /// <summary>
        /// Property TargetFile. The file path to the new file.
        /// </summary>
        public string TargetFile
        {
            get { return _TargetFile; }
            set
            {
                if (value != _TargetFile)
                {
                    _TargetFile = value;
                    this.OnPropertyChanged(b => b.TargetFile);
                }
            }
        }

        /// <summary>
        /// Property SourceFile. The path to the source of the file to clone.
        /// </summary>
        public string SourceFile
        {
            get { return _SourceFile; }
            set
            {
                if (value != _SourceFile)
                {
                    _SourceFile = value;
                    this.OnPropertyChanged(b => b.SourceFile);
                }
            }
        }

        /// <summary>
        /// Property CloudTemplates. the File paths for the cloud templates.
        /// </summary>
        public SmartCollection<string> CloudTemplates
        {
            get { return _CloudTemplates; }
            set
            {
                if (value != _CloudTemplates)
                {
                    _CloudTemplates = value;
                    this.OnPropertyChanged(b => b.CloudTemplates);
                }
            }
        }
        /// <summary>
        /// Property SelectedCloudTemplate. The file path to the selected cloud template.
        /// </summary>
        public string SelectedCloudTemplate
        {
            get { return _SelectedCloudTemplate; }
            set
            {
                if (value != _SelectedCloudTemplate)
                {
                    _SelectedCloudTemplate = value;
                    this.OnPropertyChanged(b => b.SelectedCloudTemplate);
                }
            }
        }

        /// <summary>
        /// Property AvailableScenarios. List of scenarios in the project to clone.
        /// </summary>
        public SmartCollection<Scenario> AvailableScenarios
        {
            get { return _AvailableScenarios; }
            set
            {
                if (value != _AvailableScenarios)
                {
                    _AvailableScenarios = value;
                    this.OnPropertyChanged(b => b.AvailableScenarios);
                }
            }
        }

        /// <summary>
        /// Property SelectedScenario. The scenario selected by the user.
        /// </summary>
        public Scenario SelectedScenario
        {
            get { return _SelectedScenario; }
            set
            {
                if (value != _SelectedScenario)
                {
                    _SelectedScenario = value;
                    this.OnPropertyChanged(b => b.SelectedScenario);
                    // Clearing the selection leaves SourceFile at its last value. Selecting a
                    // scenario copies that scenario's ExcelFile into it.
                    if (_SelectedScenario != null)
                    {
                        SourceFile = _SelectedScenario.ExcelFile;
                    }
                }
            }
        }

        /// <summary>
        /// The value is read from the settings view model on every access, and no change
        /// notification is raised for it.
        /// </summary>
        public string BaseDir
        {
            get
            {
                return ViewModelLocator.SettingsViewModel.LocalWorkingDirectory;
            }
        }

        #endregion " Properties "

        #region " Functions/Methods "

        /// <summary>
        /// Builds BaseDir\ProjectName\Name.xlsm. For example, BaseDir "C:\Work", ProjectName
        /// "Alpha" and Name "Base" give "C:\Work\Alpha\Base.xlsm". An empty Name gives
        /// "C:\Work\Alpha\.xlsm".
        /// </summary>
        private void SuggestTargetName()
        {
            // The comparison ignores case, so "Select" and "SELECT" also suppress the suggestion.
            // The initial empty SourceType does not suppress it.
            if (SourceType.ToLower() != "select")
            {
                TargetFile = Path.Combine(BaseDir, ProjectName, Name + ".xlsm");
            }
        }

        private RelayCommand _CMDSelectFile;
        public RelayCommand CMDSelectFile
        {
            get
            {
                // The command is created on first access and the same instance is returned after
                // that.
                return _CMDSelectFile ?? (_CMDSelectFile = new RelayCommand(OnCMDSelectFile));
            }
        }

        private void OnCMDSelectFile()
        {
            using (OpenFileDialog d = new OpenFileDialog())
            {
                // The dialog opens in the project's folder under the working directory.
                d.InitialDirectory = Path.Combine(BaseDir, ProjectName);
                d.Filter = "Excel Files (*.xlsm)|*.xlsm|All files (*.*)|*.*";
                // RestoreDirectory makes the dialog put the process's current directory back after
                // it closes.
                d.RestoreDirectory = true;

                // Cancelling leaves both paths unchanged.
                if (d.ShowDialog() == DialogResult.OK)
                {
                    SourceFile = d.FileName;
                    // Picking a file makes it both the source and the target until one of them is
                    // changed again.
                    TargetFile = d.FileName;
                }
            }
        }

        private RelayCommand _CMDSelectTargetFile;
        public RelayCommand CMDSelectTargetFile
        {
            get
            {
                return _CMDSelectTargetFile ?? (_CMDSelectTargetFile = new RelayCommand(OnCMDSelectTargetFile));
            }
        }

        /// <summary>
        /// Unlike OnCMDSelectFile, this sets only TargetFile and leaves SourceFile as it was.
        /// </summary>
        private void OnCMDSelectTargetFile()
        {
            using (SaveFileDialog d = new SaveFileDialog())
            {
                d.InitialDirectory = Path.Combine(BaseDir, ProjectName);
                d.Filter = "Excel Files (*.xlsm)|*.xlsm|All files (*.*)|*.*";
                d.RestoreDirectory = true;

                if (d.ShowDialog() == DialogResult.OK)
                {
                    TargetFile = d.FileName;
                }
            }
        }



        #endregion " Functions/Methods "
    }
}
