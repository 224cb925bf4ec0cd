/*
 * Runs the optimizer for the current scenario. The scenario arrives through ScenarioChanged
 * messages and is handed to a lazily created OptimizerManager. Changing the scenario starts
 * parameter loading, and a run first ensures the parameters are loaded and then sends the request.
 * OptRunning gates the run command, which stays disabled while it is true.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RalraTia.Client.WPF.Messages;
using RalraTia.Core.Azure;
using System.Threading.Tasks;
using System.Windows;

namespace RalraTia.Client.WPF.ViewModels
{
    public class SolveViewModel : ViewModelBase
    {
        private OptimizerManager optManager;

        #region Constructors

        public SolveViewModel()
        {
            WeakReferenceMessenger.Default.Register<ScenarioChanged>(this, (r, m) =>
            {
                this.Scenario = m.Scenario;
            });
        }

        #endregion

        #region Fields

        private bool _OptRunning = false;

        private string scenario;
        #endregion

        #region Properties
        public bool OptRunning
        {
            get { return _OptRunning; }
            set
            {
                if (value != _OptRunning)
                {
                    _OptRunning = value;
                    this.OnPropertyChanged(b => b.OptRunning);
                    // Can-execute is re-raised on the UI dispatcher, so OptRunning may be set from
                    // a background thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (this._CMDRunOptimizer != null) this._CMDRunOptimizer.NotifyCanExecuteChanged();
                    });
                }
            }
        }

        internal OptimizerManager OptManager
        {
            get
            {
                if (optManager == null)
                {
                    // Created from the current config on first access; the setter can replace it.
                    optManager = new OptimizerManager(RalraTia.Core.Config.Current);
                }

                return optManager;
            }
            set
            {
                this.optManager = value;
            }
        }

        public string Scenario
        {
            // The LoadParameters task is not awaited, so the setter returns before the parameters
            // finish loading.
            get => scenario; set
            {
                if (scenario != value)
                {
                    scenario = value;
                    // The manager gets the new scenario before loading, because LoadParameters
                    // works on the manager.
                    OptManager.Scenario = scenario;
                    LoadParameters();
                }
            }
        }

        #endregion

        #region Commands

        private AsyncRelayCommand _CMDRunOptimizer;

        public AsyncRelayCommand CMDRunOptimizer
        {
            get
            {
                return _CMDRunOptimizer ?? (
                    _CMDRunOptimizer = new AsyncRelayCommand(
                        OnCMDRunOptimizer, AllowCMDRunOptimizer));
            }
        }
        private async Task OnCMDRunOptimizer()
        {
            // Set before loading, so a second run is blocked while parameters load and the request
            // is sent.
            OptRunning = true;
            await LoadParameters();
            OptManager.SendOptRequest();
        }

        public bool AllowCMDRunOptimizer()
        {
            return !OptRunning;
        }


        #endregion

        #region Methods

        private async Task LoadParameters()
        {
            // Skips the load once the manager reports its parameters as loaded, so runs do not
            // reload them each time.
            if (OptManager.ParametersLoaded)
            {
                return;
            }

            await OptManager.LoadParameters();
        }

        #endregion
    }
}
