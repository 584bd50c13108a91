/*
 * A selection node for a temperature sensor whose only selectable child is its sensor-type enum
 * model, created with this sensor as its parent.
 */
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class TemperatureSensorModel : SelectableParentViewModel, ICopyTo<TemperatureSensorModel>
	{
		public TemperatureSensorModel(ISelectableParent parent = null) : base(parent)
		{
			TypeTemperatureSensor = ValueModelFactory.CreateTypeTemperatureSensor(this);
			Children = new List<ISelectable> { TypeTemperatureSensor };
		}

		public EnumValueModel<HeatMeterCalcDriver.TypeTemperatureSensor> TypeTemperatureSensor { get; set; }

		public override IEnumerable<ISelectable> Children { get; }

		/// <summary>
		/// Only the enum value is copied, so the target keeps its own model instance and its parent
		/// link.
		/// </summary>
		public void CopyTo(TemperatureSensorModel target) => TypeTemperatureSensor.CopyTo(target.TypeTemperatureSensor);
	}
}
