/*
 * Wraps a unit string in parentheses for display, and gives null for null, empty or non-string
 * values.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Pritatia.Efi.Controls.Converters
{
	public class ScalarUnitLabelConverter : IValueConverter
	{
		internal static string Convert(string value)
		{
			if (!string.IsNullOrEmpty(value)) 
				return "(" + value + ")";

            return null;
		}

	    /// <summary>
	    /// The object overload delegates to the static string overload, which other code in the
	    /// assembly can also call.
	    /// </summary>
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		    var s = value as string;
            if (s != null)
                return Convert(s);

		    return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
