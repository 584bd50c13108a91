/*
 * A value model that passes both the display text and the input normalization format to an
 * injected formatter. Both always use the unit fixed at construction, and UnitText shows that
 * unit's friendly name.
 */
using System;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class FormattedValueModelBase<TValue, TFormat, TUnit> : ValueModelBase<TValue, TFormat>
		where TFormat : NumericValueFormat
	{
		private readonly IValueFormatter<TValue, TFormat, TUnit> formatter;
		private readonly TUnit unit;

		public FormattedValueModelBase(INormalizeService<TValue, TFormat> normalizeService, IValueFormatter<TValue, TFormat, TUnit> formatter, TUnit unit, ISelectableParent parent = null) : base(normalizeService, parent)
		{
			// A null formatter fails here, at construction, rather than at the first read of
			// Value.
			this.formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
			this.unit = unit;
		}

		public string UnitText => EnumHelper.FriendlyName(unit);

		protected override string GetFormattedValue()
		{
			return formatter.Formatted(ValueInternal, unit);
		}

		protected override TFormat GetNormalizationFormat()
		{
			return formatter.CreateFormat(unit);
		}
	}
}
