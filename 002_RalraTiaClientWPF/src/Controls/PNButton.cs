/*
 * Defines a borderless, transparent toolbar button whose content is a single FontAwesome glyph,
 * restyled to show an upload status. Setting Icon or Status goes through a dependency-property
 * callback that forwards the new value to the shared glyph instance: Icon changes its shape, and
 * Status goes to SetStatus, which sets colour, animation, tooltip and clickability together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Meziantou.WpfFontAwesome;
using RalraTia.Model.Enums;

namespace RalraTia.Client.WPF.Controls
{
    public class PNButton : Button
    {
        /// <summary>
        /// The callback runs only when the value changes, so the constructor copies the default
        /// CloudUpload to the glyph.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(FontAwesomeSolidIcon), typeof(PNButton),
                new PropertyMetadata(FontAwesomeSolidIcon.CloudUpload, IconChangedCallback));

        /// <summary>
        /// The default Error also fires no callback, so the constructor applies it; assigning
        /// Error first is then a no-op.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(nameof(Status), typeof(StatusType), typeof(PNButton),
                new PropertyMetadata(StatusType.Error, StatusChangedCallback));

        public PNButton()
        {
            // These font families are static on FontAwesomeIcon, so every button constructed
            // reassigns them for all icons in the application, not just this one.
            FontAwesomeIcon.ProRegularFontFamily = new FontFamily(new Uri("pack://application:,,,/"),
                "./fonts/#Font Awesome 5 Pro Regular");
            FontAwesomeIcon.ProSolidFontFamily =
                new FontFamily(new Uri("pack://application:,,,/"), "./fonts/#Font Awesome 5 Pro Solid");
            FontAwesomeIcon.ProLightFontFamily =
                new FontFamily(new Uri("pack://application:,,,/"), "./fonts/#Font Awesome 5 Pro Light");
            FontAwesomeIcon.ProBrandsFontFamily =
                new FontFamily(new Uri("pack://application:,,,/"), "./fonts/#Font Awesome 5 Pro Brands");

            Background = new SolidColorBrush(Colors.Transparent);
            BorderBrush = new SolidColorBrush(Colors.Transparent);
            // The glyph is already created here because property initializers run before the
            // constructor body.
            Content = faIcon;
            faIcon.SolidIcon = Icon;
            SetStatus(Status);
        }

        private FontAwesomeIcon faIcon { get; set; } = new FontAwesomeIcon();

        public FontAwesomeSolidIcon Icon
        {
            get => (FontAwesomeSolidIcon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static void IconChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PNButton button))
                return;

            if (e.NewValue is FontAwesomeSolidIcon icon) button.faIcon.SolidIcon = icon;
        }

        public StatusType Status
        {
            get => (StatusType)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        private static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PNButton button))
                return;

            // Values that are not StatusType are ignored, leaving the previous appearance in
            // place.
            if (e.NewValue is StatusType statusType) button.SetStatus(statusType);
        }

        private void SetStatus(StatusType statusType)
        {
            switch (statusType)
            {
                case StatusType.None:
                    faIcon.Foreground = new SolidColorBrush(Colors.Gray);
                    faIcon.AnimationType = AnimationType.None;
                    ToolTip = "File has not been uploaded";
                    IsEnabled = true;
                    break;
                case StatusType.Error:
                    faIcon.Foreground = new SolidColorBrush(Colors.IndianRed);
                    faIcon.AnimationType = AnimationType.None;
                    ToolTip = "There was a error uploading or processing your data";
                    IsEnabled = true;
                    break;
                case StatusType.InProgress:
                    faIcon.Foreground = new SolidColorBrush(Colors.Black);
                    faIcon.AnimationType = AnimationType.Spin;
                    ToolTip = "In Progress";
                    // InProgress is the only state that blocks clicks, so a running upload can't
                    // be started again from this button.
                    IsEnabled = false;
                    break;
                case StatusType.Completed:
                    faIcon.Foreground = new SolidColorBrush(Colors.Black);
                    faIcon.AnimationType = AnimationType.None;
                    ToolTip = "Completed";
                    IsEnabled = true;
                    break;
                // Any other StatusType value leaves colour, animation, tooltip and enabled state
                // as they were.
                default:
                    break;
            }
        }
    }
}
