/*
 * Holds the run settings shared across the program, with one process-wide instance that Current
 * creates on first read. OS and OSDirectoryRoot are worked out from the running platform. The
 * storage endpoint URIs are built from DefaultEndpointsProtocol, a container name and
 * EndpointSuffix. The user endpoints are rebuilt on every read and fall back to null with a logged
 * warning, while the admin endpoints are built once and then kept. ConfigEnvironments seeds its
 * list with Current, ConsoleLogger writes log calls to standard output, and Global_Settings keeps
 * shared names and the field separator.
 */
using Microsoft.Extensions.Logging;
using RalraTia.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace RalraTia.Core
{
    public class Config :  IConfig
    {
        private static Config _current = null;
        /// <summary>
        /// Shared instance that ConfigEnvironments reads. The getter creates a default Config on
        /// first read, and assigning null makes the next read create a fresh one, so the getter
        /// never returns null.
        /// </summary>
        public static Config Current
        {
            get
            {
                if (_current == null) { _current = new Config(); }
                    
                return _current;
            }
            set
            {
                _current = value;
            }
        }

        private string _os;
        private string _osDirectoryRoot;
        /// <summary>
        /// Every platform other than Windows, macOS included, reports "linux". The value is worked
        /// out once and then kept in _os.
        /// </summary>
        public string OS
        {
            get
            {
                if (_os == null)
                {
                    _os = "linux";
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) 
                        _os = "windows";
                }

                return _os;
            }
        }

        /// <summary>
        /// On Windows this is the root of the system folder's path, e.g. "C:\" when the system
        /// folder is on drive C. It is worked out again on each read because that branch returns
        /// without storing it. On other platforms an empty string is cached.
        /// </summary>
        public string OSDirectoryRoot
        {
            get
            {
                if (_osDirectoryRoot == null)
                {
                    if (OS == "windows")
                        return Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));
                    else
                        _osDirectoryRoot = string.Empty;
                }

                return _osDirectoryRoot;
            }
        }

        public string Host { get; set; }
        public string QueueUrl { get; set;  }
        public string ContainerName { get; set; }
        public string SqlConnectionString { get; set; }
        public string UserConnectionString { get; set; }

        /// <summary>
        /// Directory for Current Users Email, Output, Solutions
        /// </summary>
        public string WorkingDirectory { get; set; }
        public string LogFile { get; set; }
        public string UserID { get; set; }
        public string RunID { get; set; }
        public string ScenarioName { get; set; }

        /// <summary>
        /// Connection string for admin trans tables
        /// </summary>
        public string AdminConnectionString { get; set; }
        public string SBConnectionString { get; set; }
        public string Project { get; set; }
        public string Environment { get; set; }
        public string ClientID { get; set; }
        public string TenantID { get; set; }
        /// <summary>
        /// Microsoft.Azure.KeyVault.KeyVaultClient
        /// </summary>
        public object TokenCredential { get; set; }
        public string AADInstance { get; set; }

        public Uri UserTableEndpoint
        {
            get
            {
                try
                {
                    _userTableEndPoint = new Uri($"{DefaultEndpointsProtocol}://{UserContainerName}.table.{EndpointSuffix}");
                }
                catch (Exception ex)
                {
                    _userTableEndPoint = null;
                    MyLoggerFactory.CreateLogger(nameof(Config)).LogWarning(ex, "No user table endpoint for container '{0}'", UserContainerName);
                }

                return _userTableEndPoint;
            }
        }
        /// <summary>
        /// Holds only the result of the latest read and is overwritten each time.
        /// </summary>
        private Uri _userTableEndPoint;

        /// <summary>
        /// A failed build logs a warning and yields null rather than throwing, so callers must
        /// handle a null URI.
        /// </summary>
        public Uri UserBlobEndPoint
        {
            get
            {
                // Built on every read, like UserTableEndpoint, so it follows UserContainerName.
                try
                {
                    _userBlobEndPoint = new Uri($"{DefaultEndpointsProtocol}://{UserContainerName}.blob.{EndpointSuffix}");
                }
                catch (Exception ex)
                {
                    _userBlobEndPoint = null;
                    MyLoggerFactory.CreateLogger(nameof(Config)).LogWarning(ex, "No user blob endpoint for container '{0}'", UserContainerName);
                }

                return _userBlobEndPoint;
            }
        }
        private Uri _userBlobEndPoint;

        /// <summary>
        /// Built on the first read and kept afterwards, so later changes to AdminContainerName,
        /// DefaultEndpointsProtocol or EndpointSuffix are not reflected. Unlike the user endpoints,
        /// a failure here is not caught and a UriFormatException reaches the caller.
        /// </summary>
        public Uri AdminTableEndPoint
        {
            get
            {
                if (_adminTableEndPoint == null) _adminTableEndPoint = new Uri($"{DefaultEndpointsProtocol}://{AdminContainerName}.table.{EndpointSuffix}");
                return _adminTableEndPoint;
            }
        }
        private Uri _adminTableEndPoint;

        public Uri AdminBlobEndPoint
        {
            get
            {
                // Same caching as AdminTableEndPoint: the first read fixes the value for the life
                // of the instance.
                if (_adminBlobEndPoint == null) _adminBlobEndPoint = new Uri($"{DefaultEndpointsProtocol}://{AdminContainerName}.blob.{EndpointSuffix}");
                return _adminBlobEndPoint;
            }
        }
        private Uri _adminBlobEndPoint;
        public string UserContainerName { get; set; }

        /// <summary>
        /// Builds a blob endpoint for any container name on each call, with no caching and no
        /// catch. The parameter hides the ContainerName property, so that property plays no part
        /// here.
        /// </summary>
        public Uri GetBlobEndPoint(string ContainerName)
        {
            return new Uri($"{DefaultEndpointsProtocol}://{ContainerName}.blob.{EndpointSuffix}");
        }

        /// <summary>
        /// Defaults that hold until a caller sets them: batches of 500, Postgres as the database
        /// type, optimizer on.
        /// </summary>
        public int BatchSize { get; set; } = 500;
        public DBConnectionTypes DBType { get; set; } = DBConnectionTypes.Postgres;
        public bool RunOptimizer { get; set; } = true;

        public bool Debug { get; set; } = false;

        /// <summary>
        /// Where does the data live. (core.windows.net)
        /// </summary>
        public string EndpointSuffix { get; set; } = "core.windows.net/";
        public string DefaultEndpointsProtocol { get; set; } = "https";
        public string AdminContainerName { get; set; } = "examplestorage";
        public string ServiceBusEndPoint { get; set; } = "examplebus.servicebus.example";
        public string KeyVaultUri { get; set; } 
        public string KeyVaultServiceBusConnectionStringName { get; set; } 
        public string KeyVaultAdminStorageConnectionStringName { get; set; } 
        public string KeyVaultWorkerManagerClientSecretName { get; set; }
        public string RedirectUri { get; set; }
        public string UserName { get; set; }
        public string WorkerStartStage { get; set; }
        /// <summary>
        /// For Production secrets come from keyvault. This is For Qa where secrets do not come from keyvault
        /// </summary>
        public string ClientSecret { get; set; }
        public string DefaultOptimizerQueue { get; set; }
        private string _branch = "default";
        /// <summary>
        /// The setter stores the value lower-cased, so reads always return lower case, starting
        /// from "default". A null value throws NullReferenceException from ToLower.
        /// </summary>
        public string Branch
        {
            get
            {
                return _branch;
            }
            set
            {
                if (_branch != value.ToLower())
                {
                    _branch = value.ToLower();
                }

            }
        }
        /// <summary>
        /// For Production Postgres secret comes from keyvault. This is For Qa where Postgres secret does not come from keyvault
        /// </summary>
        public string PostgresClientSecret { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check unless it is
        /// replaced with null.
        /// </summary>
        public List<ConfigListenOn> ListenOn { get; set; } = new List<ConfigListenOn>();
    }

    /// <summary>
    /// The first read creates the list holding the instance Config.Current returns at that moment,
    /// so replacing Config.Current later does not change the list. Assigning null makes the next
    /// read rebuild it the same way.
    /// </summary>
    public static class ConfigEnvironments
    {
        private static List<IConfig> _environments;

        public static List<IConfig> Environments 
        { 
            get
            {
                if (_environments == null)
                {
                    _environments = new List<IConfig>();
                    if (Config.Current != null)
                        _environments.Add(Config.Current);
                }

                return _environments;
            }
            set
            {
                _environments = value;
            }

        }
        

    }

    public class ConfigListenOn
    {
        public string Name { get; set; }
        public string Endpoint { get; set; }
        public string Type { get; set; }
        public bool NotifyCustQueue { get; set; }
    }

    /// <summary>
    /// Writes every log call to standard output. IsEnabled accepts every level, BeginScope returns
    /// null, and the exception and formatter arguments are ignored.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        public bool HasMessages { get; private set; } = false;
        /// <summary>
        /// Counts calls to Log, one per call. BigInteger means the count cannot overflow however
        /// many messages arrive.
        /// </summary>
        public System.Numerics.BigInteger MessageLineCount { get; private set; } = 0;

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Writes the level name, the state's ToString and a trailing space, e.g. "Warning disk
            // low ". A null state throws NullReferenceException here.
            Console.WriteLine(string.Format("{0} {1} ", logLevel, state.ToString()));
            HasMessages = true;
            MessageLineCount++;
        }
    }

    /// <summary>
    /// Shared constant names plus one settable separator. FieldSeparatorChar defaults to '|', and a
    /// change affects every reader in the process.
    /// </summary>
    public static class Global_Settings
    {
        public const string LAST_SOLUTION_FILE = "lastsol.slx";
        public static char FieldSeparatorChar { get; set; } = '|';
        public const string PROJECT_TYPE = "Project";
        public const string SCENARIO_TYPE = "Scenario";

    }
}
