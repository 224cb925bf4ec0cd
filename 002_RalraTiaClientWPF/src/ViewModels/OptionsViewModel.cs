/*
 * Backs an options view. It collects status and log events from Moderator into bound collections
 * on the UI thread. It exposes a log-level picker whose changes are saved to settings and followed
 * by a restart prompt. It also has commands that clear the histories, open the log location and
 * upload the current log4net file to blob storage. The first-load flag keeps the constructor's
 * initial selection from being saved or prompting.
 */
using CommunityToolkit.Mvvm.Input;
using log4net.Appender;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using RalraTia.Core.Azure;
using RalraTia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

namespace RalraTia.Client.WPF.ViewModels
{
    public class OptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as the collection returned by StatusBarManager.Current.History at construction
        /// time, instead of a new one.
        /// </summary>
        private SmartCollection<StatusMessageHistory> _StatusBarHistory = StatusBarManager.Current.History;
        private SmartCollection<StatusUpdateMessage> _StatusUpdateMessageHistory = new SmartCollection<StatusUpdateMessage>();
        private SmartCollection<LogItem> _Log = new SmartCollection<LogItem>();
        public ObservableCollection<string> LogLevels { get; set; } = new ObservableCollection<string>();
        private string _SelectedLogLevel;
        /// <summary>
        /// Stays true while LoadLogLevels sets the initial selection, so the SelectedLogLevel
        /// setter does not write settings or prompt for a restart.
        /// </summary>
        private bool _firstLogLevelLoad = true;

        public OptionsViewModel()
        {
            if (!IsInDesignMode)
            {
                // The handlers are attached only outside design mode. LoadLogLevels below runs in
                // both modes.
                Moderator.Current.StatusUpdateMessage += Current_StatusUpdateMessage;
                Moderator.Current.LogUpdate += Current_LogUpdate;
            }
            LoadLogLevels();
        }

        #region " Properties "

        private void LoadLogLevels()
        {
            // Only Debug, Information, Warning and Error are offered. They are added in the enum's
            // declaration order, so Trace, Critical and None never appear in LogLevels.
            int[] LevelPicks = new int[] { 
                (int)LogLevel.Debug,
                (int)LogLevel.Information,
                (int)LogLevel.Warning,
                (int)LogLevel.Error
            };
            foreach (LogLevel l in Enum.GetValues(typeof(LogLevel)))
            {
                if (LevelPicks.Contains((int)l)){
                    LogLevels.Add(l.ToString());
                }
            }

            int i = 2;
            // On a parse failure nothing is selected. A stored "3" selects "Warning", because the
            // number is cast to LogLevel and its name is used.
            if (int.TryParse(ViewModelLocator.SettingsViewModel.LogLevel, out i))
            {
                var level = (LogLevel)i;
                SelectedLogLevel = level.ToString();
            }
            // This also clears the flag when the parse failed and the setter was never called.
            _firstLogLevelLoad = false;
        }

        private void Current_LogUpdate(object sender, LogItem e)
        {
            // does calling thread have access to the UI thread?
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                // this function was called from an external thread
                // dispatch to the UI thread
                if (App.Current != null)
                {
                    // Invoke blocks the calling thread until the item is added. If App.Current is
                    // null, the item is dropped.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        Log.Add(e);
                    });
                }
            }
            else
            {
                Log.Add(e);
            }
        }

        private void Current_StatusUpdateMessage(object sender, Model.StatusUpdateMessage e)
        {
            // The dispatch happens even when the event is raised on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The receive time is stamped in local time on the UI thread just before the
                // message is stored.
                e.RecievedOn = DateTime.Now;
                StatusUpdateMessageHistory.Add(e);
            });
        }

        /// <summary>
        /// Property StatusBarHistory. A collection of all the status messages that have been sent.
        /// </summary>
        public SmartCollection<StatusMessageHistory> StatusBarHistory
        {
            get { return _StatusBarHistory; }
            set
            {
                if (value != _StatusBarHistory)
                {
                    _StatusBarHistory = value;
                    this.OnPropertyChanged(b => b.StatusBarHistory);
                }
            }
        }

        /// <summary>
        /// Property StatusUpdateMessageHistory. The collection of status update messages since last time this collection was cleared.
        /// </summary>
        public SmartCollection<StatusUpdateMessage> StatusUpdateMessageHistory
        {
            get { return _StatusUpdateMessageHistory; }
            set
            {
                if (value != _StatusUpdateMessageHistory)
                {
                    _StatusUpdateMessageHistory = value;
                    this.OnPropertyChanged(b => b.StatusUpdateMessageHistory);
                }
            }
        }

        /// <summary>
        /// Property Log. A log of all messages that came in.
        /// </summary>
        public SmartCollection<LogItem> Log
        {
            get { return _Log; }
            set
            {
                if (value != _Log)
                {
                    _Log = value;
                    this.OnPropertyChanged(b => b.Log);
                }
            }
        }

        /// <summary>
        /// Property SelectedLogLevel. The Log levle currently selected.
        /// </summary>
        public string SelectedLogLevel
        {
            get { return _SelectedLogLevel; }
            set
            {
                // There is no equality guard, so re-selecting the same level after the first load
                // still saves it and prompts again.
                _SelectedLogLevel = value;
                this.OnPropertyChanged(b => b.SelectedLogLevel);
                if (!_firstLogLevelLoad)
                {
                    //do not kick off this routine when the view model is first created.
                    var i = (int)Enum.Parse(typeof(LogLevel), SelectedLogLevel);
                    // The level is stored as its numeric value, e.g. "Error" is stored as "4".
                    // LoadLogLevels reads it back in that form.
                    ViewModelLocator.SettingsViewModel.LogLevel = i.ToString();
                    PromptUserForRestart();
                }
                // The first assignment, made from LoadLogLevels, clears the flag, so every later
                // selection saves the level and prompts.
                _firstLogLevelLoad = false;
            }
        }

        private void PromptUserForRestart()
        {
            // The new level is already saved before this prompt, so it takes effect on the next
            // start whether or not the user restarts now.
            DialogParameters p = new DialogParameters
            {
                Header = "Action Requires Restart",
                Content = "Changing the log level requires you restart you application.",
                Closed = PromptUserForRestartConfirmed
            };
            RadWindow.Alert(p);
        }

        private void PromptUserForRestartConfirmed(object sender, WindowClosedEventArgs e)
        {
            // A null DialogResult counts as not confirmed.
            if (e.DialogResult.GetValueOrDefault() == true)
            {
                // A new instance of the current executable starts before this one shuts down.
                System.Diagnostics.Process.Start(Environment.ProcessPath);
                System.Windows.Application.Current.Shutdown();
            }
        }




        #endregion " Properties "

        #region " Functions/Methods "

        private RelayCommand _CMDClearUpdateMessageHistory;
        public RelayCommand CMDClearUpdateMessageHistory
        {
            get
            {
                return _CMDClearUpdateMessageHistory ?? (_CMDClearUpdateMessageHistory = new RelayCommand(OnCMDClearUpdateMessageHistory));
            }
        }

        private void OnCMDClearUpdateMessageHistory()
        {
            StatusUpdateMessageHistory.Clear();
        }

        private RelayCommand _CMDClearLogMessages;
        public RelayCommand CMDClearLogMessages
        {
            get
            {
                return _CMDClearLogMessages ?? (_CMDClearLogMessages = new RelayCommand(OnCMDClearLogMessages));
            }
        }

        private void OnCMDClearLogMessages()
        {
            Log.Clear();
        }

        private RelayCommand _CMDViewLogFiles;
        public RelayCommand CMDViewLogFiles
        {
            get
            {
                return _CMDViewLogFiles ?? (_CMDViewLogFiles = new RelayCommand(OnCMDViewLogs));
            }
        }

        private void OnCMDViewLogs()
        {
            // UseShellExecute lets the operating system open the configured location with its
            // default handler.
            Process.Start(new ProcessStartInfo(ViewModelLocator.SettingsViewModel.LogFileLocation) { UseShellExecute = true });
        }

        private RelayCommand _CMDPushLogFilesToCloud;
        public RelayCommand CMDPushLogFilesToCloud
        {
            get
            {
                return _CMDPushLogFilesToCloud ?? (_CMDPushLogFilesToCloud = new RelayCommand(OnCMDPushLogFilesToCloud));
            }
        }

        private void OnCMDPushLogFilesToCloud()
        {
            // The upload runs on a thread-pool task, so the UI thread is not blocked.
            Task.Run(() =>
            {


                // Takes the file path of the first FileAppender attached to the root logger. If
                // there is none, the path is an empty string.
                var log4netFileName = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders.OfType<FileAppender>().FirstOrDefault() is FileAppender appender ? appender.File : string.Empty;
                string d = Path.GetDirectoryName(log4netFileName);
                string f = Path.GetFileName(log4netFileName);
                // The temporary copy sits beside the log, e.g. "C:\logs\app.log" becomes
                // "C:\logs\tmp_app.log". An existing copy is overwritten.
                string tmpFilePath = Path.Combine(d, "tmp_" + f);

                File.Copy(log4netFileName, tmpFilePath, true);
                var blobStorage = new BlobStorage(RalraTia.Core.Config.Current, RalraTia.Core.Config.Current.UserBlobEndPoint);
                blobStorage.ContainerName = "logs";
                // The blob is named by user ID and the original file name, e.g. "u1/app.log", so
                // the "tmp_" prefix is not uploaded.
                string destPath = RalraTia.Core.Config.Current.UserID + "/" + f;
                bool uploaded = blobStorage.UploadFile(destPath, tmpFilePath, true);
                // The temporary copy is deleted whether or not the upload succeeded.
                File.Delete(tmpFilePath);
                // The outcome is reported only through the main view model's logger, as an
                // Information entry in both cases.
                if (uploaded)
                {
                    ViewModelLocator
                       .MainViewModel
                       .Logger
                       .LogInformation($"Uploaded log file \"{log4netFileName}\"");
                }
                else
                {
                    ViewModelLocator
                       .MainViewModel
                       .Logger
                       .LogInformation($"Unable to uploaded log file \"{log4netFileName}\"");
                }

            });
        }



        #endregion " Functions/Methods "

    }
}
