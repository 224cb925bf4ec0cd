/*
 * Defines the worker request messages: a base with host, user and action fields, plus scenario and
 * distribution-prep variants that add an identifier and a start stage. JSON helpers serialize and
 * deserialize the scenario variant with Json.NET default settings.
 */
using RalraTia.Model.Enums;
using Newtonsoft.Json;

using System;
using System.Reflection;

namespace RalraTia.Model
{
    public class WorkerRequest
    {
        public string Host { get; set; }
        public string UserID { get; set; }
        public bool Debug { get; set; }
        public int? Port { get; set; }
        public WorkerActionType Action { get; set; }
        public WorkerType WorkerType { get; set; }
        public string MessageVersion
        {
            get
            {
                // Json.NET writes this get-only property into the JSON output but cannot set it
                // when reading, so a deserialized object always reports the local assembly
                // version.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        } //track the message version to ensure structure matches
        public bool Routed { get; set; } = false;
    }

    public class WorkerRequestScenario : WorkerRequest
    {
        public string ScenarioID { get; set; }
        /// <summary>
        /// Unless set otherwise, a new scenario request runs the optimizer and starts at the DBIn
        /// stage.
        /// </summary>
        public bool RunOptimizer { get; set; } = true;
        public WorkerScenarioStartStage StartStage { get; set; } = WorkerScenarioStartStage.DBIn;
    }

    public class WorkerRequestDistributionPrep : WorkerRequest
    {
        public string RunID { get; set; }
        public WorkerDistributionPrepStartStage StartStage { get; set; } = WorkerDistributionPrepStartStage.FileImport;
    }

    public static class WorkerRequestExtensions
    {

        public static string Serialize(this WorkerRequestScenario request)
        {
            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// The instance this method extends is ignored; the result is a new object built entirely
        /// from the input JSON.
        /// </summary>
        public static WorkerRequestScenario Deserialize(this WorkerRequestScenario or, string input)
        {
            return JsonConvert.DeserializeObject<WorkerRequestScenario>(input);
        }

    }
}
