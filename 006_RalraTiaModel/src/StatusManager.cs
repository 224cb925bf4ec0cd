/*
 * Maintains a StatusRecord describing this process and writes it to a StatusTable. The record
 * holds a persistent process ID, host name, entry-assembly version, IPv4 addresses, user, process
 * name, environment and message. Writes happen on UpdateStatus and every minute from a heartbeat
 * timer, but the timer writes only once the table is configured. The process ID is read from a
 * file in user-and-assembly isolated storage, or generated and saved there, so later runs by the
 * same user see the same ID. Connection properties forward to StatusTable, and a lazily created
 * static Current provides a shared default.
 */
using Azure.Core;
using RalraTia.Model.Entities.Application;
using RalraTia.Model.Enums;
using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Timers;

namespace RalraTia.Model
{
    public class StatusManager
    {
        /// <summary>
        /// Isolated-storage file holding the GUID text between runs.
        /// </summary>
        private const string PROC_ID_FILE_NAME = "ProcessID.txt";

        private Timer _hbTimer;

        private static StatusManager _current;

        #region Public Properties

        /// <summary>
        /// Target of every write; it also holds the connection settings that the properties below
        /// forward to.
        /// </summary>
        public StatusTable StatusTable { get; private set; } = new StatusTable();
        /// <summary>
        /// One mutable record, updated in place by the property setters and resent whole on each
        /// write.
        /// </summary>
        public StatusRecord StatusRecord { get; private set; } =  new StatusRecord();


        private bool _enableHeartBeat = false;
        #endregion Public Properties

        #region  Constructors
        public StatusManager()
        {
            Initialize();
        }

        /// <summary>
        /// The table settings are assigned before Initialize starts the timer, so the first tick
        /// can already write.
        /// </summary>
        public StatusManager(string tableConnectionString)
        {
            TableConnectionString = tableConnectionString;
            Initialize();
        }

        public StatusManager(Uri uriEndPoint, TokenCredential tokenCredential)
        {
            URIEndPoint = uriEndPoint;
            TokenCredential = tokenCredential;
            Initialize();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Reads and writes pass straight to StatusTable; the setter assigns only when the value
        /// differs.
        /// </summary>
        public string TableConnectionString
        {
            get
            {
                return StatusTable.TableConnectionString;
            }
            set
            {
                if (StatusTable.TableConnectionString != value)
                {
                    StatusTable.TableConnectionString = value;
                }
            }
        }

        public Uri URIEndPoint
        {
            get
            {
                return StatusTable.URIEndPoint;
            }
            set
            {
                if (StatusTable.URIEndPoint != value)
                {
                    StatusTable.URIEndPoint = value;
                }
            }
        }

        public TokenCredential TokenCredential
        {
            get
            {
                return StatusTable.TokenCredential;
            }
            set
            {
                if (StatusTable.TokenCredential != value)
                {
                    StatusTable.TokenCredential = value;
                }
            }
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Order matters here. HostName must be set before GetIpAddress, which resolves it through
        /// DNS, and the timer starts last, after the record fields are filled. A DNS failure
        /// propagates out of the constructor.
        /// </summary>
        private void Initialize()
        {
            GetProcessID();
            HostName = System.Environment.MachineName;

            Version = GetVersion();

            GetIpAddress();

            _hbTimer = new Timer(1000 * 60);
            _hbTimer.Elapsed += HbTimer_Elapsed;
            EnableHeartBeat = true;
        }

        /// <summary>
        /// Returns null when there is no entry assembly or any step in the chain fails, so Version
        /// may be empty in the record.
        /// </summary>
        private string GetVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Unlike UpdateStatus, this does not throw when the table is unconfigured; it simply skips
        /// the write.
        /// </summary>
        private void HbTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (StatusTable.IsConfigured)
            {
                StatusRecord.LastUpdate = DateTime.UtcNow;
                StatusTable.Upsert(StatusRecord);
            }
        }

        /// <summary>
        /// Keeps IPv4 addresses only, drops any whose text ends in ".1" and joins the rest with
        /// semicolons. For example, three IPv4 addresses where one ends in ".1" give the other two
        /// as "a;b". If none qualify, IPAddress is not assigned.
        /// </summary>
        private void GetIpAddress()
        {
            IPHostEntry host = Dns.GetHostEntry(HostName);
            IPAddress[] ipaddresses = host.AddressList;

            Boolean firstIpAddress = true;

            for (int i = 0; i < ipaddresses.Length; i++)
            {

                if (ipaddresses[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    if (!ipaddresses[i].ToString().EndsWith(".1"))
                    {
                        if (firstIpAddress)
                        {
                            firstIpAddress = false;
                            IPAddress = ipaddresses[i].ToString();
                        }
                        else
                        {
                            IPAddress = IPAddress + ";" + ipaddresses[i].ToString();
                        }
                    }

                }


            }
        }


        public void UpdateStatus(string statusMessage)
        {

            // Verify configuration

            if (string.IsNullOrEmpty(TableConnectionString) && (URIEndPoint == null || TokenCredential == null))
            {
                throw new Exception("StatusManager has not been configured before calling UpdateStatus please provide a connection string or Endpoint URL and Token");
            }

            // The heartbeat is paused during the write and restarted in the finally block even if
            // Upsert throws; a timer that was already stopped stays stopped.
            bool resumeHeartBeat = false;

            if (_hbTimer.Enabled)
            {
                resumeHeartBeat = true;
                _hbTimer.Stop();
            }

            // Only Message and LastUpdate change here; the other record fields come from the
            // properties below.
            StatusRecord.Message = statusMessage;
            StatusRecord.LastUpdate = DateTime.UtcNow;

            try
            {
                StatusTable.Upsert(StatusRecord);
            }
            finally
            {
                if (resumeHeartBeat)
                {
                    _hbTimer.Start();
                }
            }
        }



        #endregion

        #region Public Method - Singleton

        /// <summary>
        /// The first read creates an instance with no table settings, so UpdateStatus throws until
        /// a configured instance is assigned or settings are supplied.
        /// </summary>
        public static StatusManager Current
        {
            get
            {
                if (_current == null)
                    _current = new StatusManager();
                return _current;
            }
            set
            {
                _current = value;
            }
        }

        #endregion

        #region Public Properties - Access to status record Properties



        /// <summary>
        /// Gets or sets the Process ID code.
        /// </summary>
        /// <remarks>
        /// Process ID code is generated once and serialized for a given node in the isolated store. 
        /// Meauning the very first run of the DTS creates  a process id and aall scenario that will 
        /// be executed on the same node should share the same process id
        /// </remarks>
        public Guid ProcessID
        {
            get
            {
                return StatusRecord.ProcessID;
            }
            // Only GetProcessID assigns this. Each real change is saved to isolated storage at
            // once, and a write error propagates to the caller.
            private set
            {
                if (StatusRecord.ProcessID != value)
                {
                    StatusRecord.ProcessID = value;
                    SaveProcessID();
                }

            }
        }

        public string UserID
        {
            get
            {
                return StatusRecord.UserID;
            }
            set
            {
                StatusRecord.UserID = value;
            }
        }

        public string ProcessName
        {
            get
            {
                return StatusRecord.ProcessName;
            }
            set
            {
                StatusRecord.ProcessName = value;
            }
        }

        /// <summary>
        /// The timer is started or stopped only on an actual change, so repeating the current value
        /// does nothing.
        /// </summary>
        public Boolean EnableHeartBeat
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
                        _hbTimer.Start();
                    else
                        _hbTimer.Stop();
                }
            }
        }



        /// <summary>
        /// Set from the machine name in Initialize before the IP lookup uses it.
        /// </summary>
        public String HostName
        {
            get
            {
                return StatusRecord.HostName;
            }
            set
            {
                StatusRecord.HostName = value;
            }
        }

        /// <summary>
        /// Gets or sets the DSMCA application version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version
        {
            get
            {
                return StatusRecord.Version;
            }
            set
            {
                StatusRecord.Version = value;
            }
        }

        /// <summary>
        /// Filled by GetIpAddress as a semicolon-joined list.
        /// </summary>
        public String IPAddress
        {
            get
            {
                return StatusRecord.IPAddress;
            }
            set
            {
                StatusRecord.IPAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        /// <value>
        /// The environment.
        /// </value>
        public string Environment
        {
            get
            {
                return StatusRecord.Environment;
            }
            set
            {
                StatusRecord.Environment = value;
            }
        }



        #endregion

        #region Private Methods - Helper methods
        /// <summary>
        /// A file that exists and parses has its GUID assigned directly to the record, bypassing
        /// the setter, so nothing is rewritten. A missing file, read error or invalid GUID leaves
        /// useNew false, and the finally block then generates a new GUID through ProcessID, which
        /// saves it.
        /// </summary>
        private void GetProcessID()
        {
            bool useNew = false;
            try
            {

                IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

                if (isoStore.FileExists(PROC_ID_FILE_NAME))
                {
                    using (var isoStream = new IsolatedStorageFileStream(PROC_ID_FILE_NAME, System.IO.FileMode.Open, isoStore))
                    {

                        using (System.IO.StreamReader reader = new System.IO.StreamReader(isoStream))
                        {
                            string pid = reader.ReadToEnd();
                            StatusRecord.ProcessID = System.Guid.Parse(pid);

                            useNew = true;
                        }
                    }
                }
                else
                    useNew = false;

            }
            catch
            {
                // So we can't read the Proc id from the isolated storage file
                // In this situation we are fine, there should be protection
                // in place to handle this condition and genrate a process id
                // The normal situation when DTS run for the first thime, there is 
                // no isolated storage file with process id written in it
            }
            finally
            {
                if (!useNew)
                {
                    ProcessID = System.Guid.NewGuid();
                }
            }

        }

        /// <summary>
        /// FileMode.Create overwrites any earlier file, so only the latest ID is kept.
        /// </summary>
        private void SaveProcessID()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            using (var isoStream = new IsolatedStorageFileStream(PROC_ID_FILE_NAME, System.IO.FileMode.Create, isoStore))
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(isoStream))
                {
                    writer.Write(ProcessID.ToString());
                }
            }

        }

        #endregion

    }

}
