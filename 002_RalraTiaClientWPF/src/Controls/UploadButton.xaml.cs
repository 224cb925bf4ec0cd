/*
 * An icon button whose look follows a StatusType: a spinner overlay for InProgress, a red
 * exclamation badge for Error, and a grey or black icon for None and Completed. Setting Status
 * fires StatusChangedCallback, which calls UpdateControl to switch the three stacked FontAwesome
 * icons. Clicking the button runs the bound Command. Icon picks the main glyph, and the
 * constructor applies the first status because a default value raises no change callback.
 */
using RalraTia.Model.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Meziantou.WpfFontAwesome;
using System.Windows.Media.Animation;

namespace RalraTia.Client.WPF.Controls
{
    /// <summary>
    /// Interaction logic for UploadButton.xaml
    /// </summary>
    public partial class UploadButton : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(UploadButton),
            new PropertyMetadata(null)
        );

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Defaults to the Map glyph; the callback writes each new value straight to faIcon,
        /// alongside the XAML binding.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon",
            typeof(FontAwesomeSolidIcon),
            typeof(UploadButton),
            new PropertyMetadata(FontAwesomeSolidIcon.Map, new PropertyChangedCallback(IconChangedCallback)));

        // Property so we can easily GET/SET
        public FontAwesomeSolidIcon Icon
        {
            get => (FontAwesomeSolidIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// Defaults to Error, so a button whose Status is never set shows the red icon with the
        /// exclamation badge.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            "Status",
            typeof(StatusType),
            typeof(UploadButton),
            new PropertyMetadata(StatusType.Error, new PropertyChangedCallback(StatusChangedCallback)));

        // Property so we can easily GET/SET
        public StatusType Status
        {
            get => (StatusType)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        private static void IconChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadButton control = d as UploadButton;
            if (d == null) return;

            if (e.NewValue is FontAwesomeSolidIcon val)
            {
                control.faIcon.SolidIcon = val;
            }
        }

        private static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UploadButton control = d as UploadButton;
            if (d == null) return;

            control.UpdateControl((StatusType)e.NewValue);
        }

        public UploadButton()
        {
            InitializeComponent();
            // Applies the default Error look, since StatusChangedCallback only fires when the
            // value changes away from that default.
            UpdateControl(Status);
        }

        /// <summary>
        /// Each handled case sets the badge visibility, icon colour, spinner visibility and icon
        /// opacity together, so the look never mixes two states; InProgress dims the icon to half
        /// opacity under the spinner.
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
                    break;

                case StatusType.Error:
                    faError.Visibility = Visibility.Visible;
                    faIcon.Foreground = new SolidColorBrush(Colors.IndianRed);
                    faInProgress.Visibility = Visibility.Hidden;
                    faIcon.Opacity = 1;
                    break;

                // call in progress statuses
                case StatusType.InProgress:
                    faError.Visibility = Visibility.Hidden;
                    faIcon.Foreground = new SolidColorBrush(Colors.Gray);
                    faInProgress.Visibility = Visibility.Visible;
                    faIcon.Opacity = 0.5;
                    break;

                // valid, can operate solution statuses
                case StatusType.Completed:
                    faError.Visibility = Visibility.Hidden;
                    faIcon.Foreground = new SolidColorBrush(Colors.Black);
                    faInProgress.Visibility = Visibility.Hidden;
                    faIcon.Opacity = 1;
                    break;

                // Any other StatusType, such as PotentialIssue, leaves the current look unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs Command with the clicked RadButton as its parameter; CanExecute is not checked, and
        /// a null Command makes the click do nothing.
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
