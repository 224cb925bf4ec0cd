/*
 * The main window applies the Windows 11 theme with fixed accent colours and then drives startup
 * from authentication. Once content renders, authentication starts without being awaited, and its
 * result arrives through the Authenticated event. On success, the user goes through the setup
 * wizard when no local working directory is set, and straight to initialisation otherwise.
 * Initialisation loads the user, then starts update checks, then starts navigation when the user
 * holds a valid licence, and closing the window stops the Service Bus listener.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Telerik.Windows.Controls;

using RalraTia.Client.WPF.ViewModels;
using Microsoft.Extensions.Logging;
using RalraTia.Client.WPF.Models;
using RalraTia.Logging;
using RalraTia.Core.Azure;

namespace RalraTia.Client.WPF.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private ILogger _logger;
        /// <summary>
        /// The logger is created on first use from the shared logger factory, with the window's
        /// full type name as its category.
        /// </summary>
        private ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = MyLoggerFactory.LogFactory.CreateLogger(this.GetType().ToString());
                }
                return _logger;
            }
        }

        public MainWindow()
        {

            // The theme and palette are set before InitializeComponent so that the controls
            // created from the markup pick them up.
            StyleManager.ApplicationTheme = new Windows11Theme(Windows11Palette.ColorVariation.System);
            Windows11Palette.Palette.AccentColor = (Color)ColorConverter.ConvertFromString("#205375");
            Windows11Palette.Palette.AccentMouseOverColor = (Color)ColorConverter.ConvertFromString("#E6005FB8");
            Windows11Palette.Palette.AccentSelectedColor = (Color)ColorConverter.ConvertFromString("#205375");

            InitializeComponent();

            ViewModelLocator.MainViewModel.Authenticated += MainViewModel_Authenticated;
            this.mainBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
            this.mainBorder.Padding = new Thickness(0);

        }

        private void MainViewModel_Authenticated(object sender, bool e)
        {
            if (e)
            {
                if (string.IsNullOrEmpty(ViewModelLocator.SettingsViewModel.LocalWorkingDirectory))
                {
                    SetupWizardView swv = new SetupWizardView() { Owner = Application.Current.MainWindow };
                    bool? setupResult = swv.ShowDialog();

                    // A null or false dialog result, which includes closing the wizard without
                    // finishing, ends the application instead of initialising it.
                    if (setupResult == true)
                    {
                        Initialize();
                    }
                    else
                    {
                        // well cannot continue, shut down the app
                        Application.Current.Shutdown();
                    }
                }
                else
                {

                    Logger.LogDebug("MainViewModel_Authenticated - Initializing Navigation");
                    Initialize();

                }

                // Hook up scroll event to center requested navbar item in viewport
                ViewModelLocator.MainViewModel.ScrollTo += MainViewModel_ScrollTo;

            }
            else
            {
                // Failed authentication only shows a message: no initialisation runs and the
                // window stays open.
                MessageBox.Show(Application.Current.MainWindow, "Authentication failed");
            }

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Logger.LogDebug("Window_ContentRendered - Loading Data");
            // DO NOT GET RESULT IT STALLS OUT BUILDING THE VIEW

            Logger.LogDebug("Window_ContentRendered - Authenticating");
            ViewModelLocator.MainViewModel.Authenticate().ConfigureAwait(false);
        }

        private async void Initialize()
        {

            // InitializeUser is awaited on the UI thread, which shows its licence message, so the
            // update service and navigation below always see a loaded user.
            bool licensed = await ViewModelLocator.MainViewModel.InitializeUser();

            // start update checks (must be called after InitializeUser so settings are hydrated)
            ViewModelLocator.MainViewModel.InitializeUpdateService();

            // Without a valid licence the client goes no further than the message.
            if (!licensed) return;

            // Navigation starts without being awaited, so Initialize returns while it is still
            // running.
            ViewModelLocator.MainViewModel.InitializeNavigation().ConfigureAwait(false);

        }

        /// <summary>
        /// Any exception from scrolling is caught and dropped, so a bad navigation target never
        /// raises out of this handler.
        /// </summary>
        private void MainViewModel_ScrollTo(object sender, NavigationViewItemModel e)
        {
            try
            {
                // scroll it into view - for hierarhcical navbar items we can only scroll into view
                // the parent item as the UI child items are not loaded by default
                this.NavigationView.ScrollIntoView(e);
            }
            catch (Exception ex)
            {
                // what can we do....
            }
        }

        /// <summary>
        /// A top-level item's header shows that item's page on every click, also while a sub-item
        /// or footer page, which the list can't select, is shown.
        /// </summary>
        private void NavigationHeader_Click(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.MainViewModel.SelectedNavItem = (NavigationViewItemModel)((FrameworkElement)sender).DataContext;
        }

        private void RadTabControl_SelectionChanged(object sender, RadSelectionChangedEventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stop Azure Service Bus listener on app close
            ServiceBusMessenger.Current?.StopListening();
        }
    }
}
