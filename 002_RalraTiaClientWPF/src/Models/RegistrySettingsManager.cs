/*
 * Reads and writes the client's settings as named values under one key in the current user's
 * registry hive, copying them into and out of a SettingsViewModel. LoadSettings fills the view
 * model through GetValueFromRegistry, which first checks a lower-cased list of value names built
 * once by KeyExists. It sets ignoreSave while loading, so SaveSettings does nothing during that
 * time. SaveSettings opens or creates the key for writing on every call, writes the boolean
 * settings unconditionally and writes most string settings only when non-empty.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RalraTia.Client.WPF.Models
{
    public class RegistrySettingsManager : ISettingsManager
    {
        /// <summary>
        /// Lower-cased value names, filled once by KeyExists so that lookups ignore case; the list
        /// is not rebuilt after later writes.
        /// </summary>
        private List<string> existingKeys = new();
        private const string KEY_LOCATION = @"SOFTWARE\RalraTia5\supplychainplan";
        /// <summary>
        /// Opened read-only when the instance is created; null if the key does not exist yet, in
        /// which case LoadSettings leaves the view model unchanged.
        /// </summary>
        private RegistryKey? reg = Registry.CurrentUser.OpenSubKey(KEY_LOCATION);
        private const string USER_ID = "UserID";
        private const string LOCAL_WORK_DIR = "LocalWorkingDirectory";
        private const string REPORT_DIR = "ReportTargetDirectory";
        private const string AUTO_REPORTS = "AutoDownloadReports";
        private const string SCAN_FOR_CHANGES = "ScanForTemplateChanges";
        private const string DEBUG = "Enable Debug";
        private const string WORKER_HOST = "Debug worker host";
        private const string CLIENT_ID = "Client ID";
        private const string CACHE_DIR = "Cache Directory";
        private const string LOG_LEVEL = "LogLevel";

        /// <summary>
        /// Set for the duration of LoadSettings; SaveSettings returns at once while it is true.
        /// </summary>
        private bool ignoreSave = false;
        private bool keysLoaded = false;

        private ILogger? _logger = null;
        public ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = MyLoggerFactory.CreateLogger(this.GetType().ToString());
                }
                return _logger;
            }
            set { _logger = value; }
        }

        /// <summary>
        /// Load a value from the registry, if it doesn't exist return a default value
        /// </summary>
        /// <param name="keyName">key who's value to find</param>
        /// <param name="defaultValue">value to return if the key doesn't exist</param>
        private string? GetValueFromRegistry(string keyName, string? defaultValue = null)
        {
            try
            {
                if (KeyExists(keyName))
                {
                    // GetValue returns an object; ToString gives its text, e.g. a bool written by
                    // SaveSettings reads back as "True".
                    string? val = reg.GetValue(keyName).ToString();
                    return val;
                }
                else
                {
                    return defaultValue;
                }
            }
            catch
            {
                // Any read error is logged and treated as a missing value, returning the default.
                Logger.LogWarning("Failed to read a setting from the registry keyname {0}", keyName);
                return defaultValue;
            }
        }

        /// <summary>
        /// Load the settings from registry and update the settings view model
        /// </summary>
        public void LoadSettings(SettingsViewModel viewModel)
        {
            //Disable updating the registry as we load settings
            ignoreSave = true;
            try
            {
                //Settings are now stored with the current user (64 bit safe)
                if (reg != null)
                {
                    // Load Client ID from Registry
                    try
                    {
                        viewModel.ClientID = GetValueFromRegistry(CLIENT_ID);
                    }
                    catch
                    {
                        Logger.LogWarning("Failed to load ClientID from registry.");
                    }
                    // Load local working directory from registry
                    try
                    {
                        viewModel.LocalWorkingDirectory = GetValueFromRegistry(LOCAL_WORK_DIR);
                    }
                    catch
                    {
                        Logger.LogWarning("Failed to load LocalWorkingDirectory from registry.");
                    }
                    // Download reports after optimization
                    try
                    {
                        // Bools are stored as "True" or "False" text, so the value is lower-cased
                        // before comparing. A missing value yields null, ToLower then throws, and
                        // the empty catch leaves the property as it was.
                        viewModel.AutoDownloadReports = GetValueFromRegistry(AUTO_REPORTS).ToLower() == "true";
                    }
                    catch { }
                    // Target directory for saving reports after optimization
                    try
                    {
                        // The empty-string default means a missing value sets an empty directory
                        // rather than null.
                        viewModel.ReportTargetDirectory = GetValueFromRegistry(REPORT_DIR, string.Empty);
                    }
                    catch { }
                    // Vigilance for changes to template files
                    try
                    {
                        viewModel.ScanForTemplateChanges = GetValueFromRegistry(SCAN_FOR_CHANGES).ToLower() == "true";
                    }
                    catch { }
                    // Debug flag
                    try
                    {
                        viewModel.Debug = GetValueFromRegistry(DEBUG).ToLower() == "true";
                    }
                    catch { }
                    // Debug Worker Host
                    try
                    {
                        viewModel.WorkerHost = GetValueFromRegistry(WORKER_HOST, string.Empty);
                    }
                    catch { }
                    // Cache directory for local files
                    try
                    {
                        viewModel.CacheDirectory = GetValueFromRegistry(CACHE_DIR);
                    }
                    catch { }
                    //Logging Level
                    try
                    {
                        // A missing log level gets the default "2".
                        viewModel.LogLevel = GetValueFromRegistry(LOG_LEVEL, "2").ToLower();
                    }
                    catch { }
                }
            }
            catch
            { }
            finally
            {
                // Closes the key opened at construction and re-enables saving, whether or not the
                // reads above succeeded.
                if (reg != null)
                {
                    reg.Close();
                }
                ignoreSave = false;
            }
        }

        public void SaveSettings(SettingsViewModel viewModel)
        {
            if (ignoreSave)
            {
                return;
            }
            // A separate key opened writable, created if absent, and closed at the end of each
            // call.
            RegistryKey? reg = Registry.CurrentUser.CreateSubKey(KEY_LOCATION, true);
            try
            {
                // Write the settings to the registry
                if (!string.IsNullOrEmpty(viewModel.UserID))
                {
                    reg.SetValue(USER_ID, viewModel.UserID);
                }
                if (!string.IsNullOrEmpty(viewModel.LocalWorkingDirectory))
                {
                    reg.SetValue(LOCAL_WORK_DIR, viewModel.LocalWorkingDirectory);
                }
                // Booleans are written on every save; SetValue stores them as their text form.
                reg.SetValue(AUTO_REPORTS, viewModel.AutoDownloadReports);
                if (!string.IsNullOrEmpty(viewModel.ReportTargetDirectory))
                {
                    reg.SetValue(REPORT_DIR, viewModel.ReportTargetDirectory);
                }
                reg.SetValue(SCAN_FOR_CHANGES, viewModel.ScanForTemplateChanges);
                if (!string.IsNullOrEmpty(viewModel.WorkerHost))
                {
                    reg.SetValue(WORKER_HOST, viewModel.WorkerHost);
                }
                reg.SetValue(DEBUG, viewModel.Debug);
                // ClientID is written whenever it is non-null, so an empty string is stored,
                // unlike the other string settings.
                if (viewModel.ClientID != null)
                {
                    reg.SetValue(CLIENT_ID, viewModel.ClientID);
                }
                if (!string.IsNullOrEmpty(viewModel.CacheDirectory))
                {
                    reg.SetValue(CACHE_DIR, viewModel.CacheDirectory);
                }
                if (!string.IsNullOrEmpty(viewModel.LogLevel))
                {
                    reg.SetValue(LOG_LEVEL, viewModel.LogLevel);
                }
            }
            catch { }
            finally
            {
                reg.Close();
            }
        }

        private bool KeyExists(string keyName)
        {
            if (!keysLoaded)
            {
                // Builds the cache on the first call only; the query is lower-cased too, e.g.
                // "loglevel" matches a value named "LogLevel".
                existingKeys.Clear();
                existingKeys.AddRange(reg.GetValueNames().Select(t => t.ToLower()));
                keysLoaded = true;
            }
            return existingKeys.Contains(keyName.ToLower());
        }
    }
}
