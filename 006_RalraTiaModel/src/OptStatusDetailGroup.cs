/*
 * A sequenced batch of OptStatusDetail messages together with the user, host, scenario and status
 * source they share, converted to and from JSON as one unit.
 */
using Newtonsoft.Json;
using RalraTia.Model.Enums;
using System.Collections.Generic;

namespace RalraTia.Model
{
    public class OptStatusDetailGroup
    {
        public int Sequence { get; set; }
       
        public string UserID { get; set; }
        public StatusTargets StatusSource { get; set; }
        public string Host { get; set; }
        public string ScenarioID { get; set; }

        /// <summary>
        /// Starts as an empty list so messages can be added at once; JSON that omits Messages
        /// leaves it empty.
        /// </summary>
        public List<OptStatusDetail> Messages { get; set; } = new List<OptStatusDetail>();
    }
    public static class OptStatusDetailGroupExtensions
    {
        public static string Serialize(this OptStatusDetailGroup optStatus)
        {
            return JsonConvert.SerializeObject(optStatus);
        }

        /// <summary>
        /// Ignores the receiver and returns a fresh group parsed from input.
        /// </summary>
        public static OptStatusDetailGroup Deserialize(this OptStatusDetailGroup od, string input)
        {
            return JsonConvert.DeserializeObject<OptStatusDetailGroup>(input);
        }
    }
}
