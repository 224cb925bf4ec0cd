/*
 * A WPF multi-value converter that returns whether its two bound values are equal under
 * object.Equals; converting back throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RalraTia.Client.WPF.Helpers
{
    public class EqualityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other count of values, or a value its binding has not yet resolved (UnsetValue),
            // gives false instead of a comparison.
            if (values.Length == 2 && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                return Equals(values[0], values[1]);
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
