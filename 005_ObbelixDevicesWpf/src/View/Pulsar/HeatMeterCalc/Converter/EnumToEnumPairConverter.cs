/*
 * Wraps an enum value together with its display name so it can be bound, and unwraps it again on
 * the way back. Instance is one shared converter that keeps no state.
 */
using System;
using System.Windows.Data;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Converter
{
	/// <summary>
	/// Конвертер из значения перечисления в пару вида "значение перечисления"-"строковое представление"
	/// </summary>
	[ValueConversion(typeof(Enum), typeof(EnumPair))]
	public class EnumToEnumPairConverter : IValueConverter
	{
		public static readonly EnumToEnumPairConverter Instance = new EnumToEnumPairConverter();

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return new EnumPair(value, EnumHelper.FriendlyName(value));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var input = value as EnumPair;

			// Anything that is not an EnumPair, including null, converts back to null.
			return input?.Value;
		}
	}
}
