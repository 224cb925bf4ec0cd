/*
 * Maps an AlertLevel value to a new SolidColorBrush in one of three colors for one-way bindings.
 * Any other value, including null or an unlisted level, gives null.
 */
using RalraTia.Model.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RalraTia.Client.WPF.Helpers
{
	[Localizability(LocalizationCategory.NeverLocalize)]
	public sealed class AlertLevelToBrushConverter : IValueConverter
	{
		/// <summary>
		/// The three colors can be set where the converter is declared. Each Convert call builds a
		/// new brush from the current color.
		/// </summary>
		public Color ErrorColor { get; set; } = Colors.Firebrick;
		public Color WarningColor { get; set; } = Colors.Gold;
        public Color InformationColor { get; set; } = Colors.Green;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is AlertLevel)
			{
				switch ((AlertLevel)value)
				{
					case AlertLevel.Error:
						return new SolidColorBrush(ErrorColor);
					case AlertLevel.Warning:
						return new SolidColorBrush(WarningColor);
                    case AlertLevel.Information:
                        return new SolidColorBrush(InformationColor);
                }
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
