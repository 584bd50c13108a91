/*
 * A XAML markup extension that turns an enum type into an array of its values, for use as an items
 * source.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.MarkupExtensions
{
	internal class EnumBindingSourceExtension : MarkupExtension
	{
		public Type EnumType { get; private set; }

		public EnumBindingSourceExtension(Type enumType)
		{
			if (enumType is null || !enumType.IsEnum)
			{
				throw new ArgumentException("Тип перечисления должен быть не равен null", nameof(enumType));
			}

			EnumType = enumType;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Distinct removes aliases, so two names that share the value 1 give a single item.
			return Enum.GetValues(EnumType).Cast<object>().Distinct().ToArray();
		}
	}
}
