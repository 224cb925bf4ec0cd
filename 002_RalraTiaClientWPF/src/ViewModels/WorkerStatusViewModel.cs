/*
 * Holds the worker's on/off state, a debug flag and a last message for a status view. Changing
 * IsWorkerRunning runs the start or stop handler, and the same handlers are exposed as
 * RelayCommands created on first access.
 */
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel.DataAnnotations;

namespace RalraTia.Client.WPF.ViewModels
{
    public class WorkerStatusViewModel : ViewModelBase
    {
        
        #region Constructors
        public WorkerStatusViewModel()
        {
            if (!IsInDesignMode)
            {
                // Taken from the user settings at runtime. In the designer, Debug keeps its
                // initial true.
                Debug = Client.WPF.Properties.Settings.Default.Debug;
            }
        }
        #endregion


        #region Member Variables
        private bool _IsWorkerRunning = false;

        private RelayCommand? _CMDStartWorker;
        private RelayCommand? _CMDStopWorker;
        #endregion


        #region Properties
        public bool IsWorkerRunning
        {
            get => _IsWorkerRunning;
            set
            {
                if (value != _IsWorkerRunning)
                {
                    _IsWorkerRunning = value;
                    this.OnPropertyChanged(b => b.IsWorkerRunning);
                    // Runs after the change is announced. Setting the current value again runs no
                    // handler.
                    if (_IsWorkerRunning) OnCMDStartWorker(); else OnCMDStopWorker();
                }
            }
        }

        private bool _Debug = true;
        public bool Debug
        {
            get => this._Debug;
            set
            {
                if (value != this._Debug)
                {
                    this._Debug = value;
                    this.OnPropertyChanged(b => b.Debug);
                }
            }
        }

        /// <summary>
        /// Starts as "Start". Nothing in this class changes it.
        /// </summary>
        private string _WorkerNextStatus = "Start";
        public string WorkerNextStatus
        {
            get => _WorkerNextStatus;
            set { if (value != _WorkerNextStatus) { _WorkerNextStatus = value; this.OnPropertyChanged(b => b.WorkerNextStatus); } }
        }

        private string _LastMessage = string.Empty;
        public string LastMessage { get => _LastMessage; set { if (value != _LastMessage) { _LastMessage = value; this.OnPropertyChanged(b => b.LastMessage); } } }

        /// <summary>
        /// Created on first access and reused afterwards, so bindings always see the same command.
        /// </summary>
        public RelayCommand CMDStartWorker => _CMDStartWorker ?? (_CMDStartWorker = new RelayCommand(OnCMDStartWorker));

        private void OnCMDStartWorker()
        {
        }

        /// <summary>
        /// Built the same way as CMDStartWorker: created once on first access and reused.
        /// </summary>
        public RelayCommand CMDStopWorker => _CMDStopWorker ?? (_CMDStopWorker = new RelayCommand(OnCMDStopWorker));

        private void OnCMDStopWorker()
        {
        }
        #endregion
    }
}
