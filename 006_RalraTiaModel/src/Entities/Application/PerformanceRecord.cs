using RalraTia.Model.Enums;
using System;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
	public class PerformanceRecord : TableEntityBase
	{
		private Guid _Pid;
        /// <summary>
        /// Each program will create a unique PID at start.
        /// </summary>
        public Guid PID
        {
            get { return _Pid; }
            set
            {
                if (_Pid != value)
                {
                    _Pid = value;
                    CalcKey();
                }
            }
        }
        public override string PartitionKey { get; set; } = "RalraTia.Model.PerformanceItem";
        [EntityEnumPropertyConverter]
        public StatusStage Stage { get; set; }
        public string Message { get; set; }
        public string Function { get; set; } // name of the function or method being called
        public string Duration { get; set; } // comprised of Start/End when user generates data for the work in-between these two stages
        public string UserID { get; set; }
        public string ScenarioID { get; set; }
        /// <summary>
        /// For Opt Runs only
        /// </summary>
        public string RunID { get; set; }
        public string HostID { get; set; }

        void CalcKey()
        {
            RowKey = PID.ToString();
        }
	}
}
