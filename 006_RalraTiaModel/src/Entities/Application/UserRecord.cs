/*
 * Holds one user's contact, storage and version settings as a table entity whose RowKey is not
 * stored separately but derived from the Guid ID in both directions.
 */
using System;

namespace RalraTia.Model.Entities.Application
{
    public class UserRecord : TableEntityBase
    {
        public override string PartitionKey { get; set; } = "RalraTia.Model.UserSetting";
        public override string RowKey { 
            get => ID.ToString();
            set
            {
                // Setting RowKey parses the text into ID, so non-GUID text makes Guid.Parse throw
                // FormatException and null makes it throw ArgumentNullException; the comparison
                // skips parsing when the text already matches the current ID.
                if (ID.ToString() != value) ID = Guid.Parse(value); 
            }
        }
        /// <summary>
        /// Changing ID changes RowKey immediately, since the RowKey getter reads it on each call.
        /// </summary>
        public Guid  ID { get; set; }
        public string AccountID { get; set; }
        public string CustomerName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        public string UserStorageAccount { get; set; }
        public string AdminKeyVault { get; set; }

        public bool AutoUpdate { get; set; } = false;
        public bool AutoUpdateVisible { get; set; } = true;
        public string DBVersion { get; set; }
        /// <summary>
        /// Engine: RalraTiaCmd.zip
        /// </summary>
        public string MoselVersion { get; set; }
        /// <summary>
        /// Engine: Worker.zip
        /// </summary>
        public string WorkerVersion { get; set; }
        public string PostgresWorkerTemplate { get; set; }
        public string PostgresWorkerDebugTemplate { get; set; }
        /// <summary>
        /// Engine: DistributionPrepCmd.zip
        /// </summary>
        public string WorkerDistributionPrepVersion { get; set; }
        public string WorkerDistributionPrepTemplate { get; set; }
        public string WorkerDistributionPrepDebugTemplate { get; set; }
        public bool AutoUploadDataTemplate { get; set; } = true;
        public bool AutoUploadDataTemplateVisible { get; set; } = true;
    }

}
