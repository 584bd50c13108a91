/*
 * Builds the leaf value models used by the channel, sensor and pressure models, fixing each one's
 * range, number of decimals and display format.
 */
using System.Globalization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public static class ValueModelFactory
	{
		public static SimpleValueModelBase<double, RealValueFormat> CreateWeight(INormalizeService<double, RealValueFormat> service, ISelectableParent parent = null)
		{
			// Weight has six decimals from 0 to 9.999999, and is always shown and parsed with a
			// dot, for example 0.010000.
			return new SimpleValueModelBase<double, RealValueFormat>(
				service,
				new RealValueFormat
				(
					6,
					new ValueRange
					(
						ValueData.FromReal(0),
						ValueData.FromReal(9.999999),
						null
					)
				) { Culture = CultureInfo.InvariantCulture },
				(v) => v.ToString("F6", CultureInfo.InvariantCulture),
				parent);
		}

		public static SimpleValueModelBase<ulong, UnsignedValueFormat> CreateTime(INormalizeService<ulong, UnsignedValueFormat> service, ISelectableParent parent = null)
		{
			// Time accepts whole numbers from 2 to 10 and starts at the minimum.
			ulong minimumValue = 2;

			// The object initializer at the end runs after the constructor, so the starting text
			// "2" goes through the Value setter and is normalized with the format already stored.
			// The delegate displays the value with invariant digits.
			return new SimpleValueModelBase<ulong, UnsignedValueFormat>(
				service,
				new UnsignedValueFormat
				(
					null,
					new ValueRange
					(
						ValueData.FromUnsigned(minimumValue),
						ValueData.FromUnsigned(10),
						null
					),
					format: "D"
				),
				(v) => v.ToString(CultureInfo.InvariantCulture),
				parent)
			{ Value = minimumValue.ToString() };
		}

		/// <summary>
		/// The mode starts at default, which is numeric zero, until a value is assigned or copied
		/// in.
		/// </summary>
		public static EnumValueModel<HeatMeterCalcDriver.PulseInputMode> CreateMode(ISelectableParent parent = null)
		{
			return new EnumValueModel<HeatMeterCalcDriver.PulseInputMode>(parent);
		}

		/// <summary>
		/// The sensor type likewise starts at numeric zero.
		/// </summary>
		public static EnumValueModel<HeatMeterCalcDriver.TypeTemperatureSensor> CreateTypeTemperatureSensor(ISelectableParent parent = null)
		{
			return new EnumValueModel<HeatMeterCalcDriver.TypeTemperatureSensor>(parent);
		}

		/// <summary>
		/// Unlike the other factory methods, this one sets no range here; the decimals and range
		/// come from the formatter for the given unit.
		/// </summary>
		public static FormattedValueModelBase<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> CreateContractualColdWaterPressure(
			INormalizeService<double, RealValueFormat> service,
			IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> formatter,
			HeatMeterCalcDriver.PressureUnit unit,
			ISelectableParent parent = null)
		{

			return new FormattedValueModelBase<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>(service, formatter, unit, parent);
		}
	}
}
