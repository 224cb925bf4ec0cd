/*
 * A worker type together with lists of scenario and distribution-prep records; both lists start as
 * null rather than empty.
 */
using Newtonsoft.Json;
using RalraTia.Model.Entities.Account;
using RalraTia.Model.Enums;
using System.Collections.Generic;

namespace RalraTia.Model
{
    public class ProcessStatusRequest
    {
        public WorkerType ProcessType { get; set; }
        public List<ScenarioRecord> Scenarios { get; set; }
        public List<DistributionPrepRecord> DistributionPreps { get; set; }
        public ProcessStatusRequest()
        {
        }
    }
}
