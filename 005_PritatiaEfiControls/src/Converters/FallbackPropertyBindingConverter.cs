/*
 * Reads a string property from the bound object by reflection, naming it with PropertyName, and
 * falls back to a second property named by FallBackPropertyName. Both names are dependency
 * properties, so XAML can set or bind them. If no usable string is found, the result is null. The
 * converter is one-way, and CreateInstanceCore lets Freezable clone it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Reflection;

namespace Pritatia.Efi.Controls.Converters
{
    public class FallbackPropertyBindingConverter : Freezable, IValueConverter
    {
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            "PropertyName", typeof(string), typeof(FallbackPropertyBindingConverter), new PropertyMetadata(null));

        public string PropertyName
        {
            get => (string) GetValue(PropertyNameProperty);
            set => SetValue(PropertyNameProperty, value);
        }

        public static readonly DependencyProperty FallBackPropertyNameProperty = DependencyProperty.Register(
            "FallBackPropertyName", typeof(string), typeof(FallbackPropertyBindingConverter), new PropertyMetadata(null));

        public string FallBackPropertyName
        {
            get => (string) GetValue(FallBackPropertyNameProperty);
            set => SetValue(FallBackPropertyNameProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
           string result = null;
            if (value != null)
            {
                var typeValue = value.GetType();

                // Without a primary property name, or if the object's type has no such public
                // property, the result is null and the fallback is never consulted.
                if (!string.IsNullOrEmpty(PropertyName))
                {
                    var propValue = typeValue.GetProperty(PropertyName);
                    if (propValue != null)
                    {
                        result = propValue.GetValue(value) as string;
                        // The fallback is read only when the primary value is null, empty or not a
                        // string, since "as string" turns a non-string into null. For example,
                        // Title = "" and Name = "Probe" yields "Probe".
                        if (string.IsNullOrEmpty(result))
                        {
                            if (!string.IsNullOrEmpty(FallBackPropertyName))
                            {
                                var propFallBackValue = typeValue.GetProperty(FallBackPropertyName);
                                if (propFallBackValue != null)
                                {
                                    result = propFallBackValue.GetValue(value) as string;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Freezable needs this factory to create copies. It returns a fresh instance, and
        /// Freezable's cloning copies the property values onto it.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new FallbackPropertyBindingConverter();
        }
    }
}
