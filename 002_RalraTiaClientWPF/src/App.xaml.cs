/*
 * Starts the client in a fixed order: the single-instance check, LoadConfig, the log file path and
 * level, log4net's global properties and Configure, then the logger factory and the
 * unhandled-exception handlers. The Logger property builds its logger from
 * MyLoggerFactory.LogFactory on first read. Crash reports bypass that logger and are appended
 * straight to the log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Log4Net.AspNetCore;

using RalraTia.Client.WPF.ViewModels;
using RalraTia.Logging;
using RalraTia.Client.WPF.Logging;
using RalraTia.Core;
using RalraTia.Model;

using System.Threading;

using RalraTia.Client.WPF.Models;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RalraTia.Client.WPF
{
    public partial class App : Application
    {

        #region fields
        private ILogger _logger = null;
        public ILogger Logger
        {
            get
            {
                // Cached after the first read, so later changes to MyLoggerFactory.LogFactory do
                // not reach this logger.
                if (_logger == null)
                {
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(this.GetType().ToString());
                }

                return _logger;
            }
        }

        private static Mutex mutex = new Mutex(true, "JalteTraPN5Client");
        #endregion

        #region Constructor

        public App()
        {
            // A zero timeout makes this a non-blocking test that fails at once when another
            // process holds the named mutex; the earlier window is then raised and this process
            // shuts down.
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
               BringExistingInstanceToFront();
               Shutdown();
               return;
            }
            else
            {
                mutex.ReleaseMutex();
            }

            LoadConfig();
            string logFileLocation = GetLogFileLocation();
            // A backslash is appended and the folder and file name go to log4net separately;
            // C:\Temp\RalraTia5Client.log gives C:\Temp\ and RalraTia5Client.log.
            string logPath = Path.GetDirectoryName(logFileLocation) + "\\";
            string logFileName = Path.GetFileName(logFileLocation);

            // Stores the file name actually in use, which is the default name when the configured
            // file was locked.
            ViewModelLocator.SettingsViewModel.LogFileName = logFileName;

            if (!string.IsNullOrEmpty(logFileLocation))
            {
                var logLevel = GetLogLevelFromSettings();

                // set up the logger
                log4net.GlobalContext.Properties["LogPath"] = logPath;
                // These properties are set before Configure because the XML configuration is read
                // during that call.
                log4net.GlobalContext.Properties["LogFileName"] = logFileName;
                log4net.GlobalContext.Properties["LogLevel"] = GetLog4NetLogLevel(logLevel);

                log4net.Config.XmlConfigurator.Configure();

                InitializeComponent();

                // Loggers from this factory write to debug output, the UI logger and log4net at
                // one minimum level, which also applies to System categories.
                MyLoggerFactory.LogFactory = LoggerFactory.Create(builder =>
                {
                    builder
                        .SetMinimumLevel(logLevel)
                        .AddDebug()
                        .AddFilter("System", logLevel)
                        .AddUILogger()
                        .AddLog4Net();
                });
            }

            SetupExceptionHandling();

            StatusManager.Current.Environment = "jaltetra.example";
            Logger.LogInformation("Application Starting");
        }

        /// <summary>
        /// Parses the saved level as the integer value of LogLevel, loading settings first if
        /// absent: "3" gives Warning, "0" gives Trace. An empty or non-numeric value, or any
        /// exception, gives Information.
        /// </summary>
        private LogLevel GetLogLevelFromSettings()
        {
            LogLevel logLevel = LogLevel.Information;
            try
            {
                if (ViewModelLocator.SettingsViewModel.LogLevel == null)
                {
                    ViewModelLocator.SettingsViewModel.LoadData();
                }
                if (!String.IsNullOrEmpty(ViewModelLocator.SettingsViewModel.LogLevel))
                {
                    int level = (int)logLevel;
                    if (int.TryParse(ViewModelLocator.SettingsViewModel.LogLevel, out level))
                    { 
                        logLevel = (LogLevel)level; 
                    }
                }
                return logLevel;
            }
            catch
            {
                return logLevel;
            }
        }
        /// <summary>
        /// Dispatcher exceptions are marked handled so the UI thread keeps running, and task
        /// exceptions are marked observed; the AppDomain handler can only record the error.
        /// </summary>
        private void SetupExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");

            DispatcherUnhandledException += (s, e) =>
            {
                LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");
                e.Handled = true;
            };

            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");
                e.SetObserved();
            };
        }
        /// <summary>
        /// Appends a separator, the local time, the assembly name, version and source handler, then
        /// type, message and stack for the exception and each inner exception, outermost first. If
        /// this write fails, the failure goes to Logger instead.
        /// </summary>
        private void LogUnhandledException(Exception exception, string source)
        {
            string message = "Unhandled exception (" + source + ")";
            try
            {
                string logFileLocation = GetLogFileLocation();

                System.Reflection.AssemblyName assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                message = string.Format("Unhandled exception in {0} v{1} ({2})", assemblyName.Name, assemblyName.Version, source);

                using (StreamWriter writer = new StreamWriter(logFileLocation, true))
                {
                    writer.WriteLine("---------------------------");
                    writer.WriteLine(DateTime.Now.ToString());
                    writer.WriteLine(message);
                    writer.WriteLine("Details:");
                    for (Exception ex = exception; ex != null; ex = ex.InnerException)
                    {
                        writer.WriteLine("Type: " + ex.GetType().ToString());
                        writer.WriteLine("Message: " + ex.Message);
                        writer.WriteLine("Stack: " + ex.StackTrace);
                    }
                    writer.Flush();
                    writer.Close();
                };

            }
            catch (Exception exp)
            {
                Logger.LogError(exp, "Exception in LogUnhandledException");
            }            
        }

        /// <summary>
        /// Critical and None reach the default and become INFO.
        /// </summary>
        private string GetLog4NetLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace: return "TRACE";
                case LogLevel.Debug: return "DEBUG";
                case LogLevel.Information: return "INFO";
                case LogLevel.Warning: return "WARN";
                case LogLevel.Error: return "ERROR";
                default: return "INFO";
            }
        }

        /// <summary>
        /// Joins the saved folder with the saved name, or RalraTia5Client.log when no name is
        /// saved. With no folder, or when the file exists but cannot be opened for writing, the
        /// fixed C:\Temp path is returned, so the result is never empty.
        /// </summary>
        private string GetLogFileLocation()
        {
            string defaultFileName = "RalraTia5Client.log";
            string defaultLocation = Path.Combine("C:\\Temp\\", defaultFileName);
            if (!string.IsNullOrEmpty(ViewModelLocator.SettingsViewModel.LogFileLocation))
            {
                string logFile = Path.Combine(ViewModelLocator.SettingsViewModel.LogFileLocation, ViewModelLocator.SettingsViewModel.LogFileName ?? defaultFileName);

                if (File.Exists(logFile) && IsFileLocked(logFile))
                {
                    return defaultLocation;
                }

                return logFile;
            }
            return defaultLocation;
        }

        /// <summary>
        /// Any exception while opening for writing, including denied access, counts as locked.
        /// </summary>
        public static bool IsFileLocked(String file)
        {
            try
            {
                File.OpenWrite(new FileInfo(file).FullName).Close();
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Load the application settings into the core configuration
        /// </summary>
        private void LoadConfig()
        {
            RalraTia.Core.Config.Current.AADInstance = "https://login.microsoftonline.com/{0}/v2.0";
            RalraTia.Core.Config.Current.EndpointSuffix = "core.windows.net/";
            RalraTia.Core.Config.Current.Environment = "prod";
            RalraTia.Core.Config.Current.TenantID = "YOUR_TENANT_ID";
            RalraTia.Core.Config.Current.ClientID = "YOUR_CLIENT_ID";
            RalraTia.Core.Config.Current.AdminContainerName = "prodralratia5";
            RalraTia.Core.Config.Current.ServiceBusEndPoint = "servicebus-namespace.example";
            RalraTia.Core.Config.Current.KeyVaultUri = "https://keyvault-name.vault.example/";
            RalraTia.Core.Config.Current.RedirectUri = "http://localhost:55129";
        }


        /// <summary>
        /// Runs on the Startup event, after the constructor, to set up every view model through
        /// ViewModelLocator.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ViewModelLocator.InitializeAll();
        }

        /// <summary>
        /// Only the first other process with the same name is raised, even when several are
        /// running.
        /// </summary>
        private void BringExistingInstanceToFront()
        {
            Process current = Process.GetCurrentProcess();
            foreach (Process process in Process.GetProcessesByName(current.ProcessName))
            {
                if (process.Id != current.Id)
                {
                    SetForegroundWindow(process.MainWindowHandle);
                    break;
                }
            }
        }
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion
    }
}
