using System;
using Azure;
using System.Net;
using System.Net.Sockets;

namespace RalraTia.Model.Entities.Application
{
    public class StatusRecord : TableEntityBase
    {
        public override string PartitionKey { get; set; } = "RalraTia.Model.Status";
        Guid _processID;
        /// <summary>
        /// Unique ID representing this run of the runner executable
        /// </summary>
        public Guid ProcessID
        {
            get { return _processID; }
            set
            {
                if (_processID != value)
                {
                    _processID = value;
                    CalcKey();
                }
            }
        }
        /// <summary>
        /// DEV/TEST/PROD
        /// </summary>
        public string Environment { get; set; }
        /// <summary>
        /// Name of the machine on which the runner is running
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// Ip Address of the machine on which the runner is running
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// NameAndVersion of the runner executable
        /// </summary>
        public string ProcessName { get; set; }
        /// <summary>
        /// Date and time of the most recent status message
        /// </summary>
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// Status of the step within the given distribution process
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// userId if available of the user who initiated the runner process
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// Version of the application in which the runner process executed
        /// </summary>
        public string Version { get; set; }

        void CalcKey()
        {
            RowKey = ProcessID.ToString();
        }

    }
}
