/*
 * Turns a list or a count into Visibility. An empty list or a zero count collapses the element and
 * anything else shows it, unless the parameter parses as true, which swaps the two results. The
 * converter is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Collections;

namespace Pritatia.Efi.Controls.Converters
{
    public class NegatableEmptyListToVisibilityConverter : IValueConverter
    {
        public object Convert(  object value, 
                                Type targetType, 
                                object parameter,
                                CultureInfo culture)
        {
            bool inverted = false;
            bool invertedParamater;
            // Any parameter whose text is not "true" or "false" (case-insensitive) leaves the
            // result uninverted.
            if (parameter != null && bool.TryParse(parameter.ToString(), out invertedParamater))
            {
                inverted = invertedParamater;
            }

            // A value that is neither an IList nor an int, null included, counts as empty. For
            // example, a list of 3 items with parameter "true" gives Collapsed.
            var listEmpty = true;

            var parameterList = value as IList;
            if (parameterList != null)
            {
                listEmpty = parameterList.Count == 0;
            }
            else if (value is int)
            {
                var valueInt = (int)value;
                listEmpty = (valueInt == 0);
            }

            if (inverted)
            {
                return listEmpty ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return listEmpty ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public object ConvertBack(  object value,
                                    Type targetType,
                                    object parameter,
                                    CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
