/*
 * Holds two connection strings, a scenario name and two string-to-string parameter dictionaries;
 * the three load methods have empty bodies and change none of this state.
 */
using System.Collections.Generic;
using System.Data.Common;
namespace RalraTia.Optimizer
{
    public class OptParamManger
    {
        public string DefaultConnString { get; set; }
        public string TableConnString { get; set; }
        public string Scenario { get; set; }
        /// <summary>
        /// Both dictionaries start empty rather than null, so entries can be added without a null
        /// check.
        /// </summary>
        public Dictionary<string, string> ModelParams { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> PEParams { get; set; } = new Dictionary<string, string>();
        public void LoadParameters() { }
        internal void LoadDefaultParams() { }
        internal void LoadScenarioParams() { }
    }
}
