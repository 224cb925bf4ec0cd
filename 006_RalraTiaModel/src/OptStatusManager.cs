/*
 * Keeps one OptStatusRecord for this host and writes it to an OptStatusTable, both on demand
 * through UpdateStatus and once a minute from a heartbeat timer. Connection settings (a connection
 * string, or an endpoint plus a token credential) are not held here; they pass straight through to
 * the table. AttachOptimizerRequest stores a request's run ID, scenario ID and JSON on the record,
 * so GetOptimizerRequest can rebuild the request later. statusLock makes the timer's writes and
 * UpdateStatus take turns on the shared record, and UpdateStatus also pauses the timer around its
 * own write. A lazily created static Current instance serves as a shared default.
 */
using Azure.Core;
using RalraTia.Model.Entities.Application;
using RalraTia.Model.Enums;
using System;
using System.Timers;

namespace RalraTia.Model
{
    public class OptStatusManager
    {

        /// <summary>
        /// Ticks every 60,000 ms once started; it is built in Initialize, which every constructor
        /// calls before anything can touch EnableHeartBeat.
        /// </summary>
        private Timer hbTimer;
        private readonly object statusLock = new object();

        private static OptStatusManager _current;


        /// <summary>
        /// The single record all writes send; Host is stamped from the machine name in Initialize,
        /// and the remaining fields are filled by AttachOptimizerRequest, UpdateStatus and the
        /// heartbeat.
        /// </summary>
        public OptStatusRecord StatusRecord { get; private set; } = new OptStatusRecord();
        public OptStatusTable OptStatusTable = new OptStatusTable();

        private bool _enableHeartBeat = false;

        public OptStatusManager()
        {
            Initialize();
        }

        /// <summary>
        /// The connection string reaches the table before Initialize starts the timer, so the first
        /// tick already has a target.
        /// </summary>
        public OptStatusManager(string TableConnectionString)
        {
            this.TableConnectionString = TableConnectionString;
            Initialize();
        }

        public OptStatusManager(Uri UriEndpoint, TokenCredential tokenCredential)
        {
            URIEndPoint = UriEndpoint;
            TokenCredential = tokenCredential;
            Initialize();
        }

        /// <summary>
        /// Shared tail of all three constructors: stamps the host, builds the one-minute timer and
        /// starts it by moving EnableHeartBeat from false to true.
        /// </summary>
        private void Initialize()
        {

            StatusRecord.Host = Environment.MachineName;
            hbTimer = new Timer(1000 * 60);
            hbTimer.Elapsed += HbTimer_Elapsed;
            EnableHeartBeat = true;
        }

        /// <summary>
        /// Reads and writes go straight to OptStatusTable; the setter assigns only when the value
        /// differs.
        /// </summary>
        public String TableConnectionString
        {
            get
            {
                return OptStatusTable.TableConnectionString;
            }
            set
            {
                if (OptStatusTable.TableConnectionString != value)
                {
                    OptStatusTable.TableConnectionString = value;
                }
            }
        }

        public Uri URIEndPoint
        {
            get
            {
                return OptStatusTable.URIEndPoint;
            }
            set
            {
                if (OptStatusTable.URIEndPoint != value)
                {
                    OptStatusTable.URIEndPoint = value;
                }
            }
        }

        public TokenCredential TokenCredential
        {
            get
            {
                return OptStatusTable.TokenCredential;
            }
            set
            {
                if (OptStatusTable.TokenCredential != value)
                {
                    OptStatusTable.TokenCredential = value;
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread each minute. LastUpdate is refreshed in every case, but the
        /// upsert is skipped while RowKey is null or empty, so the heartbeat does not send an
        /// unkeyed record.
        /// </summary>
        private void HbTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            lock (statusLock)
            {
                StatusRecord.LastUpdate = DateTime.UtcNow;

                // Don'e do anyting if rowkey does not have a value
                if(!String.IsNullOrEmpty(StatusRecord.RowKey)) OptStatusTable.Upsert(StatusRecord);
            }
            return;
        }

        /// <summary>
        /// The timer is started or stopped only on an actual change, so setting the current value
        /// again does nothing.
        /// </summary>
        public bool EnableHeartBeat
        {
            get
            {
                return _enableHeartBeat;
            }
            set
            {
                if (_enableHeartBeat != value)
                {
                    _enableHeartBeat = value;
                    if (_enableHeartBeat)
                        hbTimer.Start();
                    else
                        hbTimer.Stop();
                }
            }
        }

        /// <summary>
        /// The first read creates an instance with no connection settings, which UpdateStatus
        /// rejects; the setter lets a configured instance be installed instead.
        /// </summary>
        public static OptStatusManager Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new OptStatusManager();
                }

                return _current;



            }
            set
            {
                _current = value;
            }
        }

        public void AttachOptimizerRequest(OptimizerRequest request)
        {
            // Guid.Parse throws on a RunID that is null or not a GUID, and since it runs first,
            // the record is left unchanged in that case.
            StatusRecord.OptRunID = Guid.Parse(request.RunID);
            StatusRecord.ScenarioID = request.ScenarioID;

            StatusRecord.OptimizerRequest = request.Serialize();
        }

        /// <summary>
        /// Returns null when no request has been attached; otherwise it parses the stored JSON,
        /// which also yields null on bad JSON because OptimizerRequest's Deserialize catches
        /// errors.
        /// </summary>
        public OptimizerRequest GetOptimizerRequest()
        {

            if (String.IsNullOrEmpty(StatusRecord.OptimizerRequest))
            {
                return null;
            }
            return new OptimizerRequest().Deserialize(StatusRecord.OptimizerRequest);

        }

        public void UpdateStatus(String optStatus)
        {

            // Verify configuration

            if (String.IsNullOrEmpty(TableConnectionString) && (URIEndPoint == null || TokenCredential == null))
            {
                throw new Exception("StatusManager has not been configured before calling UpdateStatus please provide a connection string or Endpoint URL and Token");
            }

            // The timer is paused during the write so no new tick is raised while it runs. The
            // finally block restarts it even if Upsert throws, and a timer that was already
            // stopped stays stopped.
            Boolean resumeHeartBeat = false;

            if (hbTimer.Enabled)
            {
                resumeHeartBeat = true;
                hbTimer.Stop();
            }

            lock (statusLock)
            {
                StatusRecord.Status = optStatus;
                StatusRecord.LastUpdate = DateTime.UtcNow;

                // ToLower makes the match case-insensitive, so "Optimal" and "optimal" both set
                // EndTime. Any other text changes only Status and LastUpdate.
                switch (optStatus.ToLower())
                {
                    // Set Processing Start Time when the status is Starting
                    case "starting":
                        {
                            StatusRecord.StartTime = DateTime.UtcNow;
                            break;
                        }

                    // Set End time on one of the following statuses. Those indicate the optimization run is over.
                    case "optimal":
                    case "infeasible":
                    case "unfinished":
                    case "failed":
                        {
                            StatusRecord.EndTime = DateTime.UtcNow;
                            break;
                        }
                    default:
                        break;
                }

                try
                {
                    this.OptStatusTable.Upsert(StatusRecord);
                }
                finally
                {
                    if (resumeHeartBeat)
                    {
                        hbTimer.Start();
                    }
                }
            }
        }

    }
}
