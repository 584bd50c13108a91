/*
 * A value model with a fixed format, used to normalize typed text, and a delegate that turns the
 * stored value into display text.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class SimpleValueModelBase<TValue, TFormat> : ValueModelBase<TValue, TFormat> where TFormat : NumericValueFormat
	{
		private readonly Func<TValue, string> formatter;

		public SimpleValueModelBase(INormalizeService<TValue, TFormat> normalizeService, TFormat format, Func<TValue, string> formatter, ISelectableParent parent = null)
			: base(normalizeService, parent)
		{
			Format = format;
			this.formatter = formatter;
		}

		public TFormat Format { get; }

		protected override string GetFormattedValue()
		{
			return FormatValue(ValueInternal);
		}

		protected override TFormat GetNormalizationFormat()
		{
			return Format;
		}

		/// <summary>
		/// Used by GetFormattedValue and available to derived classes that need the same text for
		/// other values.
		/// </summary>
		protected string FormatValue(TValue value)
		{
			return formatter.Invoke(value);
		}
	}
}
