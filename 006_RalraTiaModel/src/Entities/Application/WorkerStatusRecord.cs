using System;

namespace RalraTia.Model.Entities.Application
{
    public class WorkerStatusRecord : TableEntityBase
    {
        public override string PartitionKey { get; set; } = "RalraTia.Model.WorkerStatus";

        Guid _RunId;
        DateTime? _endTime;

        /// <summary>
        /// Unique ID representing this run of the Worker executable
        /// </summary>
        public Guid RunID
        {
            get { return _RunId; }
            set
            {
                if (_RunId != value)
                {
                    _RunId = value;
                    CalcKey();
                }
            }
        }
        /// <summary>
        /// Namse of the machine that is running this instance of worker
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// UserID of user whose data is being processed in this instance of worker
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// Scenario being processed in this instance of worker (if applicable)
        /// </summary>
        public string ScenarioID { get; set; }
        /// <summary>
        /// Status of the Worker
        /// </summary>
        /// <remarks>
        /// This is limited to specific values in ServiceStatus enumeration in RalraTia.Model.Constants.ServiceStatus
        /// </remarks>
        string _Status { get; set; }
        public string Status
        {
            get => _Status;
            set
            {
                if (!Constants.ServiceStatus.IsValid(value))
                {
                    throw new ArgumentException($"Status must be one of: {string.Join(", ", Constants.ServiceStatus.ToList())}");
                }
                _Status = value;
            }
        }
        public DateTime LastUpdate { get; set; }
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// Parameters passed to current instance of Worker executable
        /// </summary>
        public string Parameters { get; set; }
        public DateTime? EndTime { 
            get { return _endTime; }
            set { 
                if (_endTime != value)
                {
                    _endTime = value;
                    if (_endTime != null && StartTime != null)
                    {
                        Duration = ((DateTime)_endTime - (DateTime)StartTime).TotalMinutes.ToString();
                    }
                }
            }
        }
        public string Duration { get; set; }
        public string LogID { get; set; }

        void CalcKey() 
        {
            RowKey = RunID.ToString();
        }

    }

}
