/*
 * One status entry for a scenario, with its update type, time, message, numeric value, host and
 * status source. Newtonsoft.Json extension methods convert the entry to and from JSON text.
 */
using Newtonsoft.Json;
using RalraTia.Model.Enums;
using System;

namespace RalraTia.Model
{
    public class OptStatusDetail
    {
        public OptStatusDetailType UpdateType { get; set; }
        public DateTimeOffset UpdatedOn { get; set; }
        public String Message { get; set; }
        public Double Value { get; set; }
        public String MemType { get; set; }
        public String ScenarioID { get; set; }

        public String Host { get; set; }

        public String ObjectiveType { get; set; }
        public StatusTargets StatusSource { get; set; }
    }
    public static class OptStatusDetailExtensions
    {
        public static string Serialize(this OptStatusDetail optStatus)
        {
            return JsonConvert.SerializeObject(optStatus);
        }

        /// <summary>
        /// The receiver is not read; a new entry is parsed from input, and invalid JSON is not
        /// caught here, unlike OptimizerRequest's Deserialize.
        /// </summary>
        public static OptStatusDetail Deserialize(this OptStatusDetail od, string input)
        {
            return JsonConvert.DeserializeObject<OptStatusDetail>(input);
        }
    }


}
