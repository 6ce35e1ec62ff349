/*
 * Formats a long tick count with Time.Then and a date format. Zero is shown as "Original", and
 * values that are not a long are returned unchanged. The multi-binding form takes the ticks, an
 * optional format, and an optional substitute tick value for zero, then delegates to the
 * single-value Convert.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Pritatia.Efi.Controls.Converters
{
	public class PritatiaTimeConverter : IValueConverter, IMultiValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string format = parameter as string;
			if (format == null)
			{
				format = "MMM dd, yyyy (HH:mm)";
			}

			if (value is long)
			{
				// Check for Original
				var ticks = (long)value;
				if (ticks == 0)
				{
					return "Original";
				}

				return Time.Then(ticks).ToString(format);
			}

			// Missing value
			return value;
		}
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var format = "MMM dd, yyyy (HH:mm)";
			if (values == null || values.Length == 0) return null;

			if (values.Length > 1)
			{
				// If the second value is not a string, format becomes null, and the single-value
				// Convert then falls back to the default format.
				format = values[1] as string;
			}

			// Convert.ToInt64 turns null into 0, so a null first value takes the zero path. The
			// third value replaces it only when exactly three values are bound.
			var ticks = System.Convert.ToInt64(values[0]);
			if (values.Length == 3 && ticks == 0)
			{
                ticks = System.Convert.ToInt64(values[2]);
			}
			return Convert(ticks, targetType, format, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
