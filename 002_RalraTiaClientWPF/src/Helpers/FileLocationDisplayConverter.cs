/*
 * Formats a path for display from three bound values, a path string and two flags, and writes an
 * edited path back into the first binding only. Convert shows the full path unless the item is a
 * root and full display is off, in which case only the last path segment appears.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace RalraTia.Client.WPF.Helpers
{
    public class FileLocationDisplayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A wrong value count, a non-string path or a non-bool flag gives an empty string
            // rather than an exception.
            if (values.Length == 3)
            {
                string s1 = values[0] as string;
                if (s1 != null)
                {
                    bool showFull = false;
                    bool isRoot = false;

                    object o1 = values[1];
                    if (o1 is bool)
                    {
                        showFull = (bool)o1;
                        o1 = values[2];
                        if (o1 is bool)
                        {
                            isRoot = (bool)o1;

                            if (string.IsNullOrEmpty(s1))
                            {
                                return string.Empty;
                            }

                            // For example, with showFull false and isRoot true, a path ending in
                            // Data\report.csv shows as report.csv. If either flag allows it, the
                            // path is returned unchanged.
                            if (showFull || !isRoot)
                            {
                                return s1;
                            }
                            return Path.GetFileName(s1);
                        }
                    }
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves both flag bindings untouched. A null or blank value leaves
            // the path binding untouched as well.
            var result = new[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
            var s1 = value as string;
            if (s1 != null)
            {
                s1 = s1.Trim();
                if (!string.IsNullOrEmpty(s1))
                {
                    // An existing directory gets a trailing separator, so C:\Data is written back
                    // as C:\Data\.
                    if (Directory.Exists(s1))
                    {
                        if (!s1.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            s1 = s1 + Path.DirectorySeparatorChar;
                        }
                    }

                    result[0] = s1;
                }
            }

            return result;
        }
    }
}
