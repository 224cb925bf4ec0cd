/*
 * A request to run the optimizer: IDs, account, action, target host, process name, and two lists
 * of OptParamTransport parameters, with JSON conversion helpers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalraTia.Model
{
    public class OptimizerRequest
    {
        public string RunID { get; set; }

        public string UserID { get; set; }
        public string ScenarioID { get; set; }
        public string Account { get; set; }
        public string Action { get; set; }
        public string TargetHost { get; set; }
        /// <summary>
        /// Both lists start empty, so a request built in code serializes without null parameter
        /// lists.
        /// </summary>
        public List<OptParamTransport> ModelParameters { get; set; } = new List<OptParamTransport>();
        public List<OptParamTransport> PEParameters { get; set; } = new List<OptParamTransport>();

        public string ProcessName { get; set; }
    }

    public static class OptimizerRequestExtensions
    {
        public static string Serialize(this OptimizerRequest optReq)
        {

            return JsonConvert.SerializeObject(optReq);
        }

        /// <summary>
        /// Any parse failure is swallowed and returns null, so callers must check the result; the
        /// receiver is not used.
        /// </summary>
        public static OptimizerRequest Deserialize(this OptimizerRequest or, string input)
        {
            try
            {
                return JsonConvert.DeserializeObject<OptimizerRequest>(input);
            }
            catch
            {
                return null;
            }
        }
    }
}
