/*
 * A WPF value converter that yields true when the bound value equals the converter parameter under
 * object.Equals, so two nulls match; converting back always throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RalraTia.Client.WPF.Helpers
{
    public class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
