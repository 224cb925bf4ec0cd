/*
 * Holds one shared instance of each main view model in static fields, each created on first read.
 * Code uses the static properties, while bindings can use the instance properties of a locator
 * object, which forward to the same shared instances. InitializeAll creates the main, settings and
 * debug view models up front, and ReportViewModel stays lazy.
 */
namespace RalraTia.Client.WPF.ViewModels
{
    public class ViewModelLocator
    {

        static MainViewModel? _mainViewModel;
        static SettingsViewModel? _settingsViewModel;
        static ReportViewModel? _reportViewModel;
        static OptionsViewModel? _debugViewModel;

        public static void InitializeAll()
        {
            // Discarding the value still runs the getter, which creates the instance.
            _ = MainViewModel; //calls getter
            _ = SettingsViewModel;
            _ = DebugViewModel;
        }
        public static MainViewModel MainViewModel
        {
            get
            {
                if (_mainViewModel == null)
                {
                    _mainViewModel = new MainViewModel();
                }

                return _mainViewModel;
            }
            set
            {
                // Replaces the shared instance for every later reader. No change notification is
                // raised.
                _mainViewModel = value;
            }
        }

        public static SettingsViewModel SettingsViewModel
        {
            get
            {
                if (_settingsViewModel == null)
                {
                    // Created with a null argument.
                    _settingsViewModel = new SettingsViewModel(null);
                }
                return _settingsViewModel;
            }
        }

        public static ReportViewModel ReportViewModel
        {
            get
            {
                if (_reportViewModel == null)
                {
                    _reportViewModel = new ReportViewModel();
                }
                return _reportViewModel;
            }
        }

        public static OptionsViewModel DebugViewModel
        {
            get
            {
                if (_debugViewModel == null)
                {
                    _debugViewModel = new OptionsViewModel();
                }
                return _debugViewModel;
            }
        }

        /// <summary>
        /// Every locator instance returns the same static view models.
        /// </summary>
        public SettingsViewModel MySettingsViewModel => SettingsViewModel;

        public MainViewModel MyMainViewModel => MainViewModel;

        public ReportViewModel MyReportViewModel => ReportViewModel;

        public OptionsViewModel MyDebugViewModel => DebugViewModel;
    }
}
