/*
 * Reads UI settings from an admin settings table into the settings view model. The table client is
 * created only when configuration holds a token credential and an admin table endpoint;
 * construction tries this, and each LoadSettings call retries it. During loading a flag makes
 * SaveSettings return immediately.
 */
using Azure.Core;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using RalraTia.Client.WPF.ViewModels;
using RalraTia.Core;
using RalraTia.Logging;
using RalraTia.Model.Entities.Application;
using System.Linq;
using System.Windows;

namespace RalraTia.Client.WPF.Models
{
    /// <summary>
    /// A class that provides settings from the applicationdb
    /// </summary>
    public class ApplicationDbSettingsManager : ISettingsManager
    {
        private bool IgnoreSaveRequests = false;
        /// <summary>
        /// Initialization depends only on whether the table client exists, so a failed attempt is
        /// retried on the next load.
        /// </summary>
        private bool IsInitialized => SettingsTable != null;
        SettingTable SettingsTable = null;

        ILogger _logger;

        /// <summary>
        /// Logger for output
        /// </summary>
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
            set
            {
                _logger = value;
            }
        }

        public ApplicationDbSettingsManager()
        {
            InitializeConnection();
        }

        private void InitializeConnection()
        {
            if (!IsInitialized)
            {
                // If either value is missing, SettingsTable stays null and the URL loads as empty.
                if (Config.Current.TokenCredential is TokenCredential && Config.Current.AdminTableEndPoint != null)
                {
                    SettingsTable = new SettingTable(Config.Current.AdminTableEndPoint, Config.Current.TokenCredential as TokenCredential);
                }
            }
        }

        public void LoadSettings(SettingsViewModel viewModel)
        {
            // The finally block clears this flag even when reading throws.
            IgnoreSaveRequests = true;

            try
            {
                InitializeConnection();

                // A missing table or record yields an empty string rather than null.
                viewModel.UserGuideUrl = SettingsTable?.GetRecord("UserGuideUrl")?.Value ?? string.Empty;
            }
            catch
            {
                // do nothing, this is non-essential UI configuration options
            }
            finally
            {
                IgnoreSaveRequests = false;
            }
        }

        public void SaveSettings(SettingsViewModel viewModel)
        {
            if (IgnoreSaveRequests)
            {
                return;
            }
        }
    }
}
