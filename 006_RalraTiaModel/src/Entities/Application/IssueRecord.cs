/*
 * Records an issue raised for one run as a table row keyed by its run ID, with service type,
 * scenario, account and description.
 */
using RalraTia.Model.Entities;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
	public class IssueRecord : TableEntityBase
	{
        private string _RunID;
        public string RunID
        {
            get { return _RunID; }
            set
            {
                if (_RunID != value)
                {
                    _RunID = value;
                    CalcKey();
                }
            }
        }

        public override string PartitionKey { get; set; } = "RalraTia.Model.IssueRecord"; 
        public IssueServiceType ServiceType { get; set; }
        public string ScenarioID { get; set; }
		public string AccountID { get; set; }
		public string Description { get; set; }

        void CalcKey()
        {
            // A second record with the same RunID gets the same key, so Add rejects it while
            // Upsert writes into the first.
            RowKey = this.RunID.ToString();
        }
	}

}
