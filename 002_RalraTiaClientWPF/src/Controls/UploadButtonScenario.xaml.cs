/*
 * The same status-driven icon button as UploadButton, with a fifth state: PotentialIssue shows a gold
 * badge on a black icon and replaces the button tooltip with a warning text. OverrideToolTip saves
 * the tooltip before the first override and puts it back when a state without its own text is
 * applied. The two fields below always change together. Every UpdateControl case calls
 * OverrideToolTip, so leaving PotentialIssue restores the tooltip.
 */
using RalraTia.Model.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Meziantou.WpfFontAwesome;
using System.Windows.Media.Animation;

namespace RalraTia.Client.WPF.Controls
{
    /// <summary>
    /// Interaction logic for UploadButtonScenario.xaml
    /// </summary>
    public partial class UploadButtonScenario : UserControl
    {
        /// <summary>
        /// Tooltip saved before the first override; it only has meaning while _isToolTipOverridden
        /// is true.
        /// </summary>
        private string _originalToolTip = string.Empty;
        /// <summary>
        /// True from the first non-empty override until the next empty one, so repeated warnings
        /// never overwrite the saved tooltip with the warning text.
        /// </summary>
        private bool _isToolTipOverridden = false;

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(UploadButtonScenario),
            new PropertyMetadata(null)
        );

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon",
            typeof(FontAwesomeSolidIcon),
            typeof(UploadButtonScenario),
            new PropertyMetadata(FontAwesomeSolidIcon.Map, new PropertyChangedCallback(IconChangedCallback)));

        // Property so we can easily GET/SET
        public FontAwesomeSolidIcon Icon
        {
            get => (FontAwesomeSolidIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            "Status",
            typeof(StatusType),
            typeof(UploadButtonScenario),
            new PropertyMetadata(StatusType.Error, new PropertyChangedCallback(StatusChangedCallback)));

        // Property so we can easily GET/SET
        public StatusType Status
        {
            get => (StatusType)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        private static void IconChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadButtonScenario control = d as UploadButtonScenario;
            if (d == null) return;

            if (e.NewValue is FontAwesomeSolidIcon val)
            {
                control.faIcon.SolidIcon = val;
            }
        }

        private static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadButtonScenario control = d as UploadButtonScenario;
            if (d == null) return;

            control.UpdateControl((StatusType)e.NewValue);
        }

        public UploadButtonScenario()
        {
            InitializeComponent();
            // Applies the default Error look; with no override active, its OverrideToolTip call
            // changes nothing.
            UpdateControl(Status);
        }

        /// <summary>
        /// A non-empty text replaces the tooltip, and an empty or null one restores it. Example:
        /// with tooltip "Upload", PotentialIssue saves "Upload" and shows the warning; a second one
        /// keeps "Upload" saved; Completed then puts "Upload" back and clears the state.
        /// </summary>
        private void OverrideToolTip(string newTip)
        {
            if (string.IsNullOrEmpty(newTip))
            {
                if (_isToolTipOverridden)
                {
                    button.ToolTip = _originalToolTip;
                    _isToolTipOverridden = false;
                    _originalToolTip = string.Empty;
                }
            }
            else
            {
                if (!_isToolTipOverridden)
                {
                    // A tooltip that is not a string is saved as null.
                    _originalToolTip = button.ToolTip as string;
                    _isToolTipOverridden = true;
                }

                // Writing button.ToolTip sets a local value that replaces the one-time XAML
                // binding.
                button.ToolTip = newTip;
            }
        }

        /// <summary>
        /// Every case sets the badge, icon colour, spinner and opacity and calls OverrideToolTip,
        /// so each state fully replaces the last one; only PotentialIssue passes a text.
        /// </summary>
        public void UpdateControl(StatusType status)
        {
            switch (status)
            {
                // invalid solution statuses
                case StatusType.None:
                    faError.Visibility = Visibility.Hidden;
                    faIcon.Foreground = new SolidColorBrush(Colors.Gray);
                    faInProgress.Visibility = Visibility.Hidden;
                    faIcon.Opacity = 1;
                    OverrideToolTip(String.Empty);
                    break;

                case StatusType.Error:
                    faError.Visibility = Visibility.Visible;
                    faError.Foreground = new SolidColorBrush(Colors.IndianRed);
                    faIcon.Foreground = new SolidColorBrush(Colors.IndianRed);
                    faInProgress.Visibility = Visibility.Hidden;
                    faIcon.Opacity = 1;
                    OverrideToolTip(String.Empty);
                    break;

                // call in progress statuses
                case StatusType.InProgress:
                    faError.Visibility = Visibility.Hidden;
                    faIcon.Foreground = new SolidColorBrush(Colors.Gray);
                    faInProgress.Visibility = Visibility.Visible;
                    faIcon.Opacity = 0.5;
                    OverrideToolTip(String.Empty);
                    break;

                // valid, can operate solution statuses
                case StatusType.Completed:
                    faError.Visibility = Visibility.Hidden;
                    faIcon.Foreground = new SolidColorBrush(Colors.Black);
                    faInProgress.Visibility = Visibility.Hidden;
                    faIcon.Opacity = 1;
                    OverrideToolTip(String.Empty);
                    break;

                // The badge shows in gold while the icon stays black as for Completed, marking a
                // solution that can still be used but should be reviewed.
                case StatusType.PotentialIssue:
                    // Warning, but can operate.
                    faError.Visibility = Visibility.Visible;
                    faIcon.Foreground = new SolidColorBrush(Colors.Black);
                    faError.Foreground = new SolidColorBrush(Colors.Gold);
                    faInProgress.Visibility = Visibility.Hidden;
                    faIcon.Opacity = 1;
                    OverrideToolTip("Warning:  solution contains potential issues.  Please review");
                    break;

                // Values outside the five handled states leave both the look and the tooltip
                // unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs Command with the RadButton as its parameter, without checking CanExecute; nothing
        /// happens when Command is null.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Command != null)
            {
                Command.Execute(sender);
            }
        }
    }
}
