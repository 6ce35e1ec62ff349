/*
 * Builds a tooltip such as "Max: 5.5 V" from a bound limit value, a numeric format string, units
 * and an optional description. The Label dependency property takes precedence over the
 * description. Fewer than three values, or a limit that does not parse as a float, gives "Unknown
 * Limit".
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Pritatia.Efi.Controls.Converters
{
	public class ScalarLimitTooltipConverter : DependencyObject, IMultiValueConverter
	{
		private const int LimitValueIndex = 0;
		private const int PrecisionIndex = 1;
		private const int UnitsIndex = 2;
		private const int OptionalDescriptionIndex = 3; // Optional -- not all widgets will have a description
		private const string UnknownLimitDescription = "Unknown Limit";

		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
			"Label", typeof(string), typeof(ScalarLimitTooltipConverter), new PropertyMetadata(null));

		public string Label
		{
			get => (string)GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if ((values == null) || (values.Length < 3))
				return UnknownLimitDescription;

			float limitValue;
			if (!float.TryParse($"{values[LimitValueIndex]}", out limitValue))
				return UnknownLimitDescription;

			var limitLabel = Label;
			// The description is consulted only when Label is empty and exactly four values are
			// bound. With three values and no Label, the text starts with ": ".
			if ((string.IsNullOrEmpty(limitLabel)) &&
				(values.Length == 4))
			{
				limitLabel = values[OptionalDescriptionIndex]?.ToString();
				if (string.IsNullOrEmpty(limitLabel))
				{
					limitLabel = "Bound";
				}
			}

			var precision = values[PrecisionIndex]?.ToString();
			var units = values[UnitsIndex]?.ToString();
			// The precision is a standard numeric format, so values {5.5, "F1", "V"} with Label
			// "Max" yield "Max: 5.5 V". A null precision uses the default float formatting.
			return string.Format("{0}: {1} {2}", limitLabel, limitValue.ToString(precision), units);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
