using System.Linq;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
	public class AccountRecord : TableEntityBase
	{
        private string _accountID;
        /// <summary>
        /// The unique name of the user account.
        /// </summary>
        public string AccountID {
            get { return _accountID; }
            set
            {
                if (_accountID != value)
                {
                    _accountID = value;
                    CalcKey();
                }
            }
        }

        public override string PartitionKey { get; set; } = "RalraTia.Model.AccountRecord"; 

        /// <summary>
        /// Email address of the owner for this account
        /// </summary>
        public string Owner { get; set; }

        /// <summary>
        /// Use this field for display purposes, this would be the name of the company as opposed to the key which is the account name.
        /// This is set from the OPS account used to create these accounts for the organization in the UI.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// The concurrency limit for this account.
        /// </summary>
        public int? ConcurrentOptLimit { get; set; }

		/// <summary>
		/// The currently active running optimizer processes for an account.
		/// </summary>
		public int? CurrentActiveWorkers { get; set; }

		public string OptimizerQueue { get; set; }
        void CalcKey()
        {
            RowKey = AccountID;
        }
	}
}
