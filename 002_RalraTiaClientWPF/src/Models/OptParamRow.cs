/*
 * Shows one parameter in a grid by merging up to three records of it, at Default, Project and
 * Scenario level. ProcessParameter stores each incoming record by its level, then shows the fields
 * of the most specific record present. If no record is left, the row asks its parent to delete it.
 * Editing Value writes the row's fields into the record for the parent's current LoadLevel,
 * creating that record if needed, and upserts it through the parent. The delete command removes
 * the record at the current level, so the row falls back to the next level's values.
 */
using CommunityToolkit.Mvvm.Input;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;

namespace RalraTia.Client.WPF.Models
{
    public class OptParamRow : ViewModelBase
    {
        public OptParamRow(IParametersViewModel Parent)
        {
            parent = Parent;
        }

        private IParametersViewModel parent;
        /// <summary>
        /// Level of the record being shown. AllowDelete is true only when that is the level being
        /// edited; a Default value shown while LoadLevel is Project can't be deleted until it is
        /// saved at Project level.
        /// </summary>
        public OptParameterLevel Level { get => _Level; private set { if (value != _Level) { _Level = value; this.OnPropertyChanged(b => b.Level); } } }
        public bool AllowDelete => Level == parent.LoadLevel;
        public string Name
        {
            get => _Name;
            private set
            {
                if (value != _Name)
                {
                    _Name = value;
                    this.OnPropertyChanged(b => b.Name);
                }
            }
        }
        public string Value
        {
            get => _Value;
            set
            {
                if (value != _Value)
                {
                    _Value = value;
                    this.OnPropertyChanged(b => b.Value);
                    // Every change through this setter is saved at once; UpdateFields writes the
                    // backing field directly, so loading a record doesn't upsert it back.
                    ProcessNewValue(value);
                }
            }
        }

        private void ProcessNewValue(string value)
        {
            // this will be the users "value", if it succeeds, add it to the relevant list.
            switch (parent.LoadLevel)
            {
                case OptParameterLevel.Scenario:
                    // Editing a value that was only inherited creates a new record at the load
                    // level instead of changing the inherited one.
                    Scenario ??= new OptParamRecord();
                    UpdateOptParameter(Scenario);
                    break;

                case OptParameterLevel.Project:
                    Project ??= new OptParamRecord();
                    UpdateOptParameter(Project);
                    break;

                case OptParameterLevel.Default:
                    Default ??= new OptParamRecord();
                    UpdateOptParameter(Default);
                    break;
            }
            // UpdateOptParameter has just set Level to LoadLevel, which can turn AllowDelete on.
            this.OnPropertyChanged(t => t.AllowDelete);
        }

        public string Description
        {
            get => _Description;
            private set
            {
                if (value != _Description)
                {
                    _Description = value;
                    this.OnPropertyChanged(b => b.Description);
                }
            }
        }
        public bool UserEditable
        {
            get => _UserEditable;
            private set
            {
                if (value != _UserEditable)
                {
                    _UserEditable = value;
                    this.OnPropertyChanged(b => b.UserEditable);
                    // Saves the row's current fields, including Value, at the load level.
                    ProcessNewValue(string.Empty);
                }
            }
        }
        public bool QuoteParameter
        {
            get => _QuoteParameter;
            set
            {
                if (value != _QuoteParameter)
                {
                    _QuoteParameter = value;
                    this.OnPropertyChanged(b => b.QuoteParameter);
                }
            }
        }
        public string ParamType { get => _ParamType; private set { if (value != _ParamType) { _ParamType = value; this.OnPropertyChanged(b => b.ParamType); } } }
        public OptParamRecord? Default { get; private set; }
        public OptParamRecord? Scenario { get; private set; }
        public OptParamRecord? Project { get; private set; }

        /// <summary>
        /// Records arrive one level at a time; fields are recalculated after each, so the display
        /// always follows the most specific record received so far.
        /// </summary>
        public void ProcessParameter(OptParamRecord Param)
        {
            switch (Param.Level)
            {
                case OptParameterLevel.Default:
                    Default = Param;
                    break;

                case OptParameterLevel.Scenario:
                    Scenario = Param;
                    break;

                case OptParameterLevel.Project:
                    Project = Param;
                    break;
            }
            CalculateFields();
        }

        /// <summary>
        /// Precedence is Scenario, then Project, then Default; for example, with Default and
        /// Project set and Scenario null, the Project values are shown.
        /// </summary>
        private void CalculateFields()
        {
            bool shouldDelete = true;
            if (Scenario != null)
            {
                UpdateFields(Scenario);
                shouldDelete = false;
            }
            else if (Project != null)
            {
                UpdateFields(Project);
                shouldDelete = false;
            }
            else if (Default != null)
            {
                UpdateFields(Default);
                shouldDelete = false;
            }
            if(shouldDelete)
            {
                // delete this row because it's no longer valid anywhere.
                parent.DeleteRow(this);
            }
        }

        private void UpdateOptParameter(OptParamRecord p)
        {
            p.Name = this.Name;
            p.Description = this.Description;
            // The chained assignment also moves the row to the load level. ScenarioOrProject is
            // set only for Scenario and Project records; Default records keep their existing
            // value.
            p.Level = Level = parent.LoadLevel;
            p.UserEditable = this.UserEditable;
            p.QuoteParameter = this.QuoteParameter;
            p.ParamType = this.ParamType;
            p.Value = this.Value;
            switch (p.Level)
            {
                case OptParameterLevel.Scenario:
                    p.ScenarioOrProject = parent.ScenarioID;
                    break;

                case OptParameterLevel.Project:
                    p.ScenarioOrProject = parent.ProjectID;
                    break;
            }
            parent.UpsertRecord(p);
        }

        /// <summary>
        /// Writes backing fields directly to avoid the setters, whose Value path would upsert
        /// again; it then raises change events for every shown property.
        /// </summary>
        private void UpdateFields(OptParamRecord p)
        {
            _Name = p.Name;
            _Value = p.Value;
            _Description = p.Description;
            _UserEditable = p.UserEditable;
            _QuoteParameter = p.QuoteParameter;
            _Level = p.Level;
            _ParamType = p.ParamType;

            this.OnPropertyChanged(t => t.Name);
            this.OnPropertyChanged(t => t.Value);
            this.OnPropertyChanged(t => t.Description);
            this.OnPropertyChanged(t => t.UserEditable);
            this.OnPropertyChanged(t => t.Level);
            this.OnPropertyChanged(t => t.AllowDelete);
            this.OnPropertyChanged(t => t.ParamType);
            this.OnPropertyChanged(t => t.QuoteParameter);
        }

        #region private variables

        private string _Name = string.Empty;
        private string _Value = string.Empty;
        private string _Description = string.Empty;
        private bool _UserEditable = true;
        private bool _QuoteParameter = true;
        private string _ParamType = string.Empty;
        private OptParameterLevel _Level;
        private RelayCommand? _CMDDeleteParameter;

        #endregion private variables

        #region Commands

        public RelayCommand CMDDeleteParameter => _CMDDeleteParameter ??= new RelayCommand(OnCMDDeleteParameter);

        private void OnCMDDeleteParameter()
        {
            // Only the record at the current load level is removed. CalculateFields then shows the
            // next level down, or removes the row if none is left.
            switch(parent.LoadLevel)
            {
                case OptParameterLevel.Default:
                    parent.DeleteParameter(Default);
                    Default = null;
                    break;

                case OptParameterLevel.Project:
                    parent.DeleteParameter(Project);
                    Project = null;
                    break;

                case OptParameterLevel.Scenario:
                    parent.DeleteParameter(Scenario);
                    Scenario = null;
                    break;
            }
            CalculateFields();
        }

        #endregion Commands
    }
}
