using System;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
    public class OptStatusRecord : TableEntityBase
    {
		
		private Guid _OptRunID;
        public Guid OptRunID
        {
            get { return this._OptRunID; }
            set
            {
                if (_OptRunID != value)
                {
                    _OptRunID = value;
                    CalcKey();
                }
            }
        }

        public override string PartitionKey { get; set; } = "RalraTia.Model.OptStatus"; 
        /// <summary>
        /// The RalraTia user who requested the optimization.
        /// </summary>
        public string UserID { get; set; }
        public string ScenarioID { get; set; }
        public string Account { get; set; }
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// Start time of probe service.
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// Endtime of probe service.
        /// </summary>
        public DateTime? EndTime { get; set; }
        public string Host { get; set; }
        public string Status { get; set; }
        public string Log { get; set; }
        /// <summary>
        /// OptimizerRequest object serialized into JSON.
        /// </summary>
        public string OptimizerRequest { get; set; }

        void CalcKey()
        {
            this.RowKey = this.OptRunID.ToString();
        }
	}
}
