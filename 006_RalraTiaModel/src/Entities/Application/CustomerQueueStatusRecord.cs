/*
 * Describes one queued optimizer run as a table row in a fixed partition, keyed by its run ID,
 * with the owning user, scenario, account, company, status and timestamps.
 */
using RalraTia.Model.Enums;
using System;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
    public class CustomerQueueStatusRecord : TableEntityBase
    {
		
		private string _runID;
        public string RunID
        {
            get { return this._runID; }
            set
            {
                // The key is recomputed only when RunID changes, which keeps RowKey in step with
                // it; a record whose RunID was never set has no row key unless RowKey is assigned
                // directly.
                if (_runID != value)
                {
                    _runID = value;
                    CalcKey();
                }
            }
        }
		public override string PartitionKey { get; set; } = "RalraTia.Model.CustomerQueueStatusRecord"; 
        public string UserID { get; set; }
        public string ScenarioID { get; set; }
        public string Account { get; set; }
        public string Company { get; set; }
        public OptimizerRequestStatus Status { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// This can be a guestimate combined with current service bus status.
        /// </summary>
        public string CurrentQueue { get; set; }

        void CalcKey()
        {
            RowKey = this._runID.ToString();
        }
    }
}
