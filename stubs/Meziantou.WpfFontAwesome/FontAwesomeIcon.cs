// Stand-in for the Meziantou.WpfFontAwesome package (not served by any registry here). A
// FontAwesomeIcon shows its icon's Font Awesome code point in the solid or regular font family set
// on the class (the application brings the font files), and spins while AnimationType is Spin.
// The enums hold the icons the client uses, each valued at its Font Awesome code point.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Meziantou.WpfFontAwesome
{
    public enum AnimationType { None, Spin }

    public enum FontAwesomeSolidIcon
    {
        ExclamationCircle = 0xf06a,
        CloudUpload = 0xf0ee,
        Spinner = 0xf110,
        Map = 0xf279,
    }

    /// <summary>
    /// Only the icons the client uses are listed in this stub's enums, whereas the package's enums
    /// cover the whole Font Awesome set, so an icon name that the package knows may not compile
    /// here.
    /// </summary>
    public enum FontAwesomeRegularIcon
    {
        Check = 0xf00c,
        Gear = 0xf013,
        Inbox = 0xf01c,
        Book = 0xf02d,
        Database = 0xf1c0,
        Route = 0xf4d7,
        FileCsv = 0xf6dd,
    }

    public class FontAwesomeIcon : TextBlock
    {
        public static FontFamily ProSolidFontFamily { get; set; } = new FontFamily("Font Awesome 5 Pro Solid");
        public static FontFamily ProRegularFontFamily { get; set; } = new FontFamily("Font Awesome 5 Pro Regular");
        public static FontFamily ProLightFontFamily { get; set; } = new FontFamily("Font Awesome 5 Pro Light");
        public static FontFamily ProBrandsFontFamily { get; set; } = new FontFamily("Font Awesome 5 Pro Brands");

        public static readonly DependencyProperty SolidIconProperty = DependencyProperty.Register(nameof(SolidIcon),
            typeof(FontAwesomeSolidIcon), typeof(FontAwesomeIcon),
            new PropertyMetadata(default(FontAwesomeSolidIcon), (d, e) => ((FontAwesomeIcon)d).ShowGlyph((int)e.NewValue, ProSolidFontFamily)));

        public static readonly DependencyProperty RegularIconProperty = DependencyProperty.Register(nameof(RegularIcon),
            typeof(FontAwesomeRegularIcon), typeof(FontAwesomeIcon),
            new PropertyMetadata(default(FontAwesomeRegularIcon), (d, e) => ((FontAwesomeIcon)d).ShowGlyph((int)e.NewValue, ProRegularFontFamily)));

        public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register(nameof(AnimationType),
            typeof(AnimationType), typeof(FontAwesomeIcon),
            new PropertyMetadata(AnimationType.None, (d, e) => ((FontAwesomeIcon)d).Animate((AnimationType)e.NewValue)));

        public FontAwesomeSolidIcon SolidIcon
        {
            get => (FontAwesomeSolidIcon)GetValue(SolidIconProperty);
            set => SetValue(SolidIconProperty, value);
        }

        public FontAwesomeRegularIcon RegularIcon
        {
            get => (FontAwesomeRegularIcon)GetValue(RegularIconProperty);
            set => SetValue(RegularIconProperty, value);
        }

        public AnimationType AnimationType
        {
            get => (AnimationType)GetValue(AnimationTypeProperty);
            set => SetValue(AnimationTypeProperty, value);
        }

        private void ShowGlyph(int codePoint, FontFamily family)
        {
            FontFamily = family;
            Text = codePoint == 0 ? string.Empty : char.ConvertFromUtf32(codePoint);
        }

        private void Animate(AnimationType type)
        {
            if (type != AnimationType.Spin)
            {
                RenderTransform = Transform.Identity;
                return;
            }
            var rotation = new RotateTransform();
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = rotation;
            rotation.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(2)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
