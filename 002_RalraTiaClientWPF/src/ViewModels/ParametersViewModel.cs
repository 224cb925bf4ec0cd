/*
 * Builds the editable parameter list for one level (default, project or scenario) from the records
 * in ParameterCache. LoadParameters records the level and IDs first, because both the title and
 * the IgnoreRecord filter read them, and then rebuilds the rows. ProcessParam merges the records
 * that pass the filter into one OptParamRow per name and type. The add command creates a new
 * record at the current level, shows it through the same merge path and then writes it to the
 * cache. Deleting a record in the cache and removing a row from the grid are two separate calls.
 */
namespace RalraTia.Client.WPF.ViewModels
{
    using RalraTia.Client.WPF.Models;
    using RalraTia.Client.WPF.Views;
    using RalraTia.Core;
    using RalraTia.Model.Entities.Account;
    using RalraTia.Model.Enums;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Defines the <see cref="ParametersViewModel" />.
    /// </summary>
    public class ParametersViewModel : ViewModelBase, IParametersViewModel
    {
        /// <summary>
        /// Defines the _LoadLevel.
        /// </summary>
        private OptParameterLevel _LoadLevel;

        /// <summary>
        /// Defines the _Parameters.
        /// </summary>
        private SmartCollection<OptParamRow> _Parameters = new SmartCollection<OptParamRow>();

        /// <summary>
        /// Defines the _IsBusy.
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// Defines the _Title.
        /// </summary>
        private string _Title = string.Empty;

        /// <summary>
        /// Defines the parameterTable.
        /// </summary>
        private OptParamTable parameterTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersViewModel"/> class.
        /// </summary>
        public ParametersViewModel()
        {
            // The credential is cast with "as", so it is null when the configured credential is
            // not an Azure TokenCredential.
            parameterTable = new OptParamTable(Config.Current.UserTableEndpoint, Config.Current.TokenCredential as Azure.Core.TokenCredential);

            // In the designer only, one sample row is added so the layout has something to show.
            if (IsInDesignMode)
            {
                OptParamRecord r = new OptParamRecord
                {
                    Level = OptParameterLevel.Default,
                    Name = "Test Parameter",
                    Value = "Some Value",
                    UserEditable = true,
                    Description = "Test parameter for design layout."
                };
                OptParamRow row = new OptParamRow(this);
                row.ProcessParameter(r);
                Parameters.Add(row);
            }
        }

        /// <summary>
        /// Gets or sets the Parameters.
        /// </summary>
        public SmartCollection<OptParamRow> Parameters
        {
            get => _Parameters;
            set
            {
                // Notification is raised only when a different collection instance is assigned;
                // changes inside the collection do not pass through here.
                if (value != _Parameters)
                {
                    _Parameters = value;
                    this.OnPropertyChanged(b => b.Parameters);
                }
            }
        }

        /// <summary>
        /// Gets or sets the LoadLevel.
        /// </summary>
        public OptParameterLevel LoadLevel
        {
            // LoadLevel decides which records IgnoreRecord admits and which level the add command
            // gives new records; its setter raises no change notification.
            get => _LoadLevel; set
            {
                if (value != _LoadLevel)
                {
                    _LoadLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the ScenarioID.
        /// </summary>
        public string ScenarioID { get; set; }

        /// <summary>
        /// Gets or sets the ProjectID.
        /// </summary>
        public string ProjectID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get => _IsBusy; set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    this.OnPropertyChanged(b => b.IsBusy);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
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
        /// The LoadParameters.
        /// </summary>
        /// <param name="level">The level<see cref="OptParameterLevel"/>.</param>
        /// <param name="scenarioID">The scenarioID<see cref="string"/>.</param>
        /// <param name="projectID">The projectID<see cref="string"/>.</param>
        public void LoadParameters(OptParameterLevel level, string scenarioID, string projectID)
        {
            // The level and both IDs must be set before GetTitle and the loop, since both read
            // these properties.
            LoadLevel = level;
            ScenarioID = scenarioID;
            ProjectID = projectID;
            GetTitle();

            // The same collection instance is cleared and refilled rather than replaced, so the
            // grid keeps its binding.
            Parameters.Clear();

            foreach (OptParamRecord param in ParameterCache.GetParameters())
            {
                ProcessParam(param);
            }
        }

        /// <summary>
        /// The ProcessParam.
        /// </summary>
        /// <param name="p">The p<see cref="OptParamRecord"/>.</param>
        private void ProcessParam(OptParamRecord p)
        {
            if (IgnoreRecord(p))
            {
                return;
            }

            // Rows are keyed by Name plus ParamType, so the default, project and scenario records
            // for the same parameter all feed one row in cache order, through ProcessParameter.
            OptParamRow row = Parameters.Where(t => t.Name == p.Name && t.ParamType == p.ParamType).FirstOrDefault();
            if (row == null)
            {
                row = new OptParamRow(this);
                row.ProcessParameter(p);
                Parameters.Add(row);

            }
            else
            {
                row.ProcessParameter(p);
            }
        }

        /// <summary>
        /// The IgnoreRecord.
        /// </summary>
        /// <param name="p">The p<see cref="OptParamRecord"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool IgnoreRecord(OptParamRecord p)
        {
            // Hidden records are dropped before any level check, whatever the level.
            if (!p.VisibleToUser)
            {
                return true;
            }
            // Default records always pass, so every view shows them beneath any overrides.
            if (p.Level == OptParameterLevel.Default)
            {
                return false;
            }

            // A project record passes only for the current project; for example, with ProjectID
            // "P1", a record for "P2" is ignored.
            if (p.Level == OptParameterLevel.Project)
            {
                return p.ScenarioOrProject != ProjectID;
            }

            // Any remaining level, such as Scenario, is dropped when editing at project level;
            // otherwise it passes only when its ID equals ScenarioID.
            if (LoadLevel == OptParameterLevel.Project)
            {
                return true;
            }

            return p.ScenarioOrProject != ScenarioID;
        }

        /// <summary>
        /// The UpsertRecord.
        /// </summary>
        /// <param name="param">The param<see cref="OptParamRecord"/>.</param>
        public void UpsertRecord(OptParamRecord param)
        {
            // This only forwards to the cache; the row list is left unchanged.
            ParameterCache.UpsertRecord(param);
        }

        /// <summary>
        /// The DeleteParameter.
        /// </summary>
        /// <param name="param">The param<see cref="OptParamRecord"/>.</param>
        public void DeleteParameter(OptParamRecord param)
        {
            ParameterCache.DeleteParameter(param);
        }

        /// <summary>
        /// Defines the _CMDAddParameter.
        /// </summary>
        private CommunityToolkit.Mvvm.Input.RelayCommand _CMDAddParameter;

        /// <summary>
        /// Gets the CMDAddParameter.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand CMDAddParameter =>
            _CMDAddParameter ?? (_CMDAddParameter = new CommunityToolkit.Mvvm.Input.RelayCommand(() => OnCMDAddParameter()));

        /// <summary>
        /// The OnCMDAddParameter.
        /// </summary>
        private void OnCMDAddParameter()
        {
            AddNewParameterView popup = new AddNewParameterView();

            popup.Owner = Application.Current.MainWindow;

            // A null dialog result, like false, counts as cancelled, and nothing is created.
            if (popup.ShowDialog().GetValueOrDefault())
            {
                OptParamRecord param = new OptParamRecord();
                param.Name = popup.ParamName;
                param.Value = popup.ParamValue;
                param.Description = popup.Description;
                param.Level = LoadLevel;
                param.ParamType = popup.SelectedParameterType;

                // Default-level records get no ScenarioOrProject value; the others are tied to the
                // ID that is currently loaded.
                switch (param.Level)
                {
                    case OptParameterLevel.Scenario:
                        param.ScenarioOrProject = ScenarioID;
                        break;
                    case OptParameterLevel.Project:
                        param.ScenarioOrProject = ProjectID;
                        break;
                }

                // The record goes through the same filter and merge as loaded records, so an
                // existing name and type updates its row instead of adding a second one, and then
                // it is persisted.
                ProcessParam(param);
                UpsertRecord(param);
            }
        }

        /// <summary>
        /// The GetTitle.
        /// </summary>
        private void GetTitle()
        {
            switch (LoadLevel)
            {
                case OptParameterLevel.Scenario:
                    // For example, at scenario level this gives "Edit Scenario Parameters - "
                    // followed by the scenario name that MainViewModel looks up.
                    Title = "Edit " + LoadLevel.ToString() + " Parameters - " + ViewModelLocator.MainViewModel.GetScenarioName(ScenarioID);
                    break;
                case OptParameterLevel.Project:
                    Title = "Edit " + LoadLevel.ToString() + " Parameters - " + ViewModelLocator.MainViewModel.GetProjectName(ProjectID);
                    break;
                default:
                    Title = "Edit Default Parameters";
                    break;
            }
        }

        /// <summary>
        /// The DeleteRow.
        /// </summary>
        /// <param name="row">The row<see cref="OptParamRow"/>.</param>
        public void DeleteRow(OptParamRow row)
        {
            // This removes only the displayed row; to remove the stored record, call
            // DeleteParameter.
            Parameters.Remove(row);
        }
    }
}
