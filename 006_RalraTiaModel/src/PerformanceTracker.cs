/*
 * Times a block of work with a Stopwatch. When Stop finds the elapsed time at or above a
 * threshold, it writes a PerformanceRecord to a shared PerformanceTable. Static members hold
 * settings common to every tracker: table connection, endpoint, credential, run, user and scenario
 * IDs, host and silent mode. Each instance keeps its own stopwatch, stage, function and message.
 * The threshold is loaded lazily from a setting table under "PT_Threshold" as whole seconds,
 * falling back to 30 seconds.
 */
using Azure.Core;
using RalraTia.Model.Entities.Application;
using RalraTia.Model.Enums;
using System;
using System.Diagnostics;

namespace RalraTia.Model
{
    public class PerformanceTracker
    {
        public static bool SilentMode { get; set; } = false;

        public static string HostID { get; set; } = Environment.MachineName;

        /// <summary>
        /// Null until it is first read or set, then cached for the life of the process.
        /// </summary>
        private static TimeSpan? _durationThreshold;

        private static PerformanceTable table;
        private static string _TableConnection;
        /// <summary>
        /// Forwards to the shared table, creating that table on first use.
        /// </summary>
        public static TokenCredential TokenCredential
        {
            get
            {

                return Table.TokenCredential;
            }
            set
            {
                Table.TokenCredential = value;
            }
        }
        public static Uri URIEndPoint
        {
            get
            {
                return Table.URIEndPoint;
            }
            set
            {
                if (value != Table.URIEndPoint)
                {
                    Table.URIEndPoint = value;
                }
            }
        }



        /// <summary>
        /// The first read loads the threshold from settings; a stored value of "45", for example,
        /// gives 45 seconds. Assigning a value first skips the lookup entirely.
        /// </summary>
        public static TimeSpan DurationThreshold
        {
            get
            {
                if (!_durationThreshold.HasValue)
                    GetDurationThreshold();
                return _durationThreshold ?? TimeSpan.FromSeconds(30);
            }
            set
            {
                if (_durationThreshold != value)
                    _durationThreshold = value;

            }
        }
        internal static PerformanceTable Table
        {
            get
            {
                if (table == null)
                {
                    table = new PerformanceTable();
                }
                return table;

            }
        }

        /// <summary>
        /// A missing record, non-numeric value or unreachable table all fall back to 30 seconds.
        /// Either way the field ends up set, so the lookup is not retried.
        /// </summary>
        private static void GetDurationThreshold()
        {
            try
            {
                SettingTable settingTable = new SettingTable(TableConnection); 
                SettingRecord record = settingTable.GetRecord("PT_Threshold");
                _durationThreshold = TimeSpan.FromSeconds(Convert.ToInt32(record.Value));

            }
            catch (Exception)
            {
                _durationThreshold =  TimeSpan.FromSeconds(30);

            }
        }

        

        /// <summary>
        /// A new value is also pushed into the shared table, creating it if needed; reading returns
        /// only the cached string.
        /// </summary>
        public static String TableConnection
        {
            get
            {
                return _TableConnection;
            }
            set
            {

                if (_TableConnection != value)
                {
                    _TableConnection = value;
                    Table.TableConnectionString = _TableConnection;
                }
            }

        }
        public static String RunID { get; set; }

        public static String UserID { get; set; }
        
        public static String ScenarioID { get; set; }

        /// <summary>
        /// One record per tracker, reused by each logged Stop, which gives it a new PID Guid before
        /// upserting.
        /// </summary>
        internal PerformanceRecord Current
        {
            get
            {
                if (_current == null)
                    _current = new PerformanceRecord();
                return _current;
            }
        }
        public StatusStage Stage { get; set; }

        public String Function { get; set; }
        public String Message { get; set; }
        private Stopwatch sw = new Stopwatch();
        private PerformanceRecord _current;

        public TimeSpan Duration { get; private set; }

        public PerformanceTracker()
        {
           
        }

        /// <summary>
        /// Zeroes the stopwatch and leaves it stopped; a null or empty message keeps the previous
        /// Message.
        /// </summary>
        public void Reset(String message)
        {

            if (!String.IsNullOrEmpty(message))
                Message = message;

            sw.Reset();
        }
        /// <summary>
        /// Zeroes and starts the stopwatch in one step, so earlier time is discarded.
        /// </summary>
        public void Restart(String message=null)
        {
            if (!String.IsNullOrEmpty(message))
                Message = message;
            sw.Restart();
        }
        /// <summary>
        /// Resumes without zeroing, so calling Start after Stop adds to the earlier elapsed time.
        /// </summary>
        public void Start(String message = null)
        {

            if (!String.IsNullOrEmpty(message))
                Message = message;
            sw.Start();
        }
        /// <summary>
        /// Duration is updated even in silent mode; only the table write is skipped. With the
        /// default 30-second threshold, a 29.9-second run is not written but a 30-second run is.
        /// </summary>
        public void Stop(String message=null)
        {
            sw.Stop();

            if (!String.IsNullOrEmpty(message))
                Message = message;

            Duration = sw.Elapsed;

            if (SilentMode) return;

            if (Duration >= DurationThreshold)
            {
                Current.PID = Guid.NewGuid();
                Current.Message = Message;
                Current.Stage = Stage;
                Current.Duration = Duration.ToString();
                Current.Function = Function;
                Current.UserID = UserID;
                Current.ScenarioID = ScenarioID;
                Current.RunID = RunID;
                Current.HostID = HostID;
                Table.Upsert(Current);
            }

        }


    }



}
