/*
 * Groups six pressure upper limits, numbered 1 to 6, all built with the same unit, normalizer and
 * formatter, and with this sensor as their selection parent. Children hands them to the base class
 * as selectable items.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
	public class PressureSensorModel : SelectableParentViewModel, ICopyTo<PressureSensorModel>
	{
		public PressureSensorModel
			(HeatMeterCalcDriver.PressureUnit pressureUnit,
			INormalizeService<double, RealValueFormat> normalizeService,
			IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter,
			ISelectableParent parent = null)
			: base(parent)
		{
			PressureUnit = pressureUnit;
			PressureUpperLimits = new List<PressureUpperLimitModel>();

			for (int i = 0; i < 6; i++)
			{
				PressureUpperLimits.Add(new PressureUpperLimitModel(i + 1, pressureUnit, normalizeService, pressureFormatter, this));
			}

			// OfType is deferred, so Children reads the live list each time it is enumerated.
			Children = PressureUpperLimits.OfType<ISelectable>();
		}

		public override IEnumerable<ISelectable> Children { get; }

		public HeatMeterCalcDriver.PressureUnit PressureUnit { get; private set; }

		public string Unit => EnumHelper.FriendlyName(PressureUnit);

		public List<PressureUpperLimitModel> PressureUpperLimits { get; }

		public void CopyTo(PressureSensorModel target)
		{
			// Only the limits are copied, by index; PressureUnit stays as the target was
			// constructed.
			for (int i = 0; i < PressureUpperLimits.Count; i++)
			{
				PressureUpperLimits[i].CopyTo(target.PressureUpperLimits[i]);
			}
		}
	}
}
