using System;
using RalraTia.Model.Enums;

namespace RalraTia.Model.Entities.Account
{
    /// <summary>
    /// Process the distribution for a given user
    /// </summary>
    public class DistributionPrepRecord : TableEntityBase
    {
        public override string PartitionKey { get; set; } = "RalraTia.Model.DistributionPrep";
        Guid _RunID ;
        /// <summary>
        /// Unique ID representing this run of the application
        /// </summary>
        public Guid RunID
        {
            get
            {
                return _RunID;
            }
            set
            {
                if (_RunID != value)
                {
                    _RunID = value;
                    CalcKey();
                }
            }
        }
      
        /// <summary>
        /// Status value representing actions by DistributionPrep.exe when updating the distribution
        /// </summary>
        public StatusType UploadStatus { get; set; }  = StatusType.None;
        /// <summary>
        /// Status value representing processing via the model using sqlite and the options in the Options table
        /// </summary>
        public StatusType ProcessingStatus { get; set; } = StatusType.None;
        /// <summary>
        /// Status value representing writing of the Excel file
        /// </summary>
        public StatusType ReportStatus { get; set; } = StatusType.None;
        /// <summary>
        /// List of information for each file in the distribution being written
        /// </summary>
        /// <remarks>
        /// This information will be used to write the update log
        /// and to check for file checksum changes as we validate pre-existing files and write new or updated files 
        /// </remarks>
        public string FilesJson { get; set; }
        /// <summary>
        /// Path to report file for this run - not a local path but a path to a storage account if using Azure
        /// </summary>
        /// <remarks>
        /// Should be similar to https://{storageaccount}.blob.core.windows.net/{user container}/reports/{filename} if using Azure
        /// </remarks>
        public string ReportPath { get; set; }
        public string Author { get; set; }
        public string UserID { get; set; }
        public AlertLevel? AlertSeverity { get; set; }
        public int AlertCount { get; set; }

        private void CalcKey()
        {
            RowKey = RunID.ToString();
        }



    }
}
