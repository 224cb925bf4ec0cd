/*
 * Stores the default for one optimizer parameter at a given level as a table row keyed by level
 * and name, with its value, type text and flags for editing, visibility and quoting.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
    public class DefaultAccountOptParamRecord : TableEntityBase
    {
        private string _level;
        private string _name;
        /// <summary>
        /// Can be: "DEFAULT", &lt;account&gt;, &lt;organization&gt;, "HOST"
        /// </summary>
        public string Level
        {
            get { return _level; }
            set
            {
                // Level and Name each rebuild the key when they change, so the final key is right
                // whichever of them is set first.
                if (_level != value)
                {
                    _level = value;
                    CalcKey();
                }
            }
        }
        public override string PartitionKey { get; set; } = "RalraTia.Model.OptParameter";
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    CalcKey();
                }
            }
        }
        public string Value { get; set; }
        public bool UserEditable { get; set; } = true;
        public string ParamType { get; set; } // enum ValueType
        public string Description { get; set; }
        public bool QuoteParameter { get; set; } = false;
        /// <summary>
        /// Should the value for this parameter be available to the user?
        /// </summary>
        public bool VisibleToUser { get; set; } = true;

        void CalcKey()
        {
            // Example: Level "DEFAULT" and Name "MaxTime" give RowKey "DEFAULT_MaxTime"; while
            // Name is still null it drops out, giving "DEFAULT_".
            this.RowKey = $"{Level}_{Name}";
        }
    }

}
