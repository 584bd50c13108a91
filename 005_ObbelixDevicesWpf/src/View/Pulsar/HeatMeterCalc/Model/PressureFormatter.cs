/*
 * Supplies pressure display rules per unit: a decimal count (rank) and a valid range for each of
 * three units. CreateFormat packs them into a RealValueFormat used for normalizing input, while
 * Formatted uses the same rank to turn a double into text. Input and output therefore agree on
 * decimals as long as the properties are not changed between the two calls.
 */
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class PressureFormatter : IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>
	{
		public PressureFormatter()
		{
            // Defaults are three decimals for MegaPascal and two for Bar and
            // KilogramForcePerSquareCentimetre, and every range starts at zero.
            MegaPascalRank = 3;
            BarRank = 2;
            KilogramForcePerSquareCentimetreRank = 2;
            MegaPascalRange = new ValueRange(ValueData.FromReal(0), ValueData.FromReal(2.5));
            BarRange = new ValueRange(ValueData.FromReal(0), ValueData.FromReal(25));
            KilogramForcePerSquareCentimetreRange = new ValueRange(ValueData.FromReal(0), ValueData.FromReal(25.49));
        }

        /// <summary>
        /// Settable, and both methods read these properties on each call, so a change applies to
        /// the next format or text produced.
        /// </summary>
        public int MegaPascalRank { get; set; }

        public int BarRank { get; set; }

        public int KilogramForcePerSquareCentimetreRank { get; set; }

        public ValueRange MegaPascalRange { get; set; }

        public ValueRange BarRange { get; set; }

        public ValueRange KilogramForcePerSquareCentimetreRange { get; set; }

        /// <summary>
        /// A unit not listed falls to the default case and gets a RealValueFormat built without a
        /// rank or range.
        /// </summary>
        public RealValueFormat CreateFormat(HeatMeterCalcDriver.PressureUnit unit)
		{
			switch (unit)
			{
				case HeatMeterCalcDriver.PressureUnit.MegaPascal:
					return new RealValueFormat(MegaPascalRank, MegaPascalRange);

				case HeatMeterCalcDriver.PressureUnit.Bar:
					return new RealValueFormat(BarRank, BarRange);

				case HeatMeterCalcDriver.PressureUnit.KilogramForcePerSquareCentimetre:
					return new RealValueFormat(KilogramForcePerSquareCentimetreRank, KilogramForcePerSquareCentimetreRange);

				default:
					return new RealValueFormat();
			}

		}


		/// <summary>
		/// Возвращает строку, содержащую значение давления, отформатированного в соответствии с указанной единицей измерения.
		/// </summary>
		/// <param name="value">Значение давления для форматирования.</param>
		/// <param name="unit">Единица измерения давления, определяющая формат.</param>
		/// <returns>Строка, представляющая отформатированное значение давления.</returns>
		public string Formatted(double value, HeatMeterCalcDriver.PressureUnit unit)
		{
			// The rank becomes a fixed-point format string: Bar with rank 2 turns 1.5 into "1.50",
			// and MegaPascal turns 0.25 into "0.250". The decimal separator follows the current
			// culture.
			switch (unit)
			{
				case HeatMeterCalcDriver.PressureUnit.MegaPascal:
					return value.ToString($"F{MegaPascalRank}");

				case HeatMeterCalcDriver.PressureUnit.Bar:
					return value.ToString($"F{BarRank}");

				case HeatMeterCalcDriver.PressureUnit.KilogramForcePerSquareCentimetre:
					return value.ToString($"F{KilogramForcePerSquareCentimetreRank}");

				default:
					// Any other unit gets the general double format with no fixed decimals.
					return value.ToString();
			}

		}
	}
}
