/*
 * A selectable view-model that holds one enum value. The value is serialized as an XML attribute,
 * and its number is also exposed for bindings that work by index.
 */
using System;
using System.Xml.Serialization;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class EnumValueModel<TEnum> : SelectableViewModel, ICopyTo<EnumValueModel<TEnum>> where TEnum : struct, Enum
	{
		private TEnum value;

		public EnumValueModel(ISelectableParent parent = null) : base(parent) { }

		[XmlAttribute]
		public TEnum Value
		{
			get => value;
			set
			{
				this.value = value;
				DoPropertyChanged();
				// ValueIndex is derived from value, so it is announced on every set of Value, even
				// when the value has not changed.
				DoPropertyChanged(nameof(ValueIndex));
			}
		}

		public int ValueIndex => Convert.ToInt32(value);

		public void CopyTo(EnumValueModel<TEnum> target)
		{
			if (target == null) throw new ArgumentNullException(nameof(target));

			target.Value = Value;
		}
	}

}
