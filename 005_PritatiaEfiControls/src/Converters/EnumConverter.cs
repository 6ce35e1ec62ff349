/*
 * Maps between enum values and strings or integers, using the enum type passed as the converter
 * parameter.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Pritatia.Efi.Controls.Converters
{
    public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            Enum enumValue = null;
            if (parameter is Type)
            {
                enumValue = (Enum)Enum.Parse((Type)parameter, value.ToString());
            }
            return enumValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int intValue = 0;
            if (parameter is Type)
            {
                // Parses the value's text against the enum type, then unboxes it to int. If the
                // parameter is not a Type, it returns 0.
                intValue = (int)Enum.Parse((Type)parameter, value.ToString());
            }
            return intValue;
        }
    }
}
