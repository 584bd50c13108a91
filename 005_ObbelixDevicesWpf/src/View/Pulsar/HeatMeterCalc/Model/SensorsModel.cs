/*
 * Root of the sensor settings, with no parent of its own, grouping the pressure, temperature and
 * volume sensor models. Each sensor gets this object as parent, so its selection rolls up here.
 * Copying delegates to each sensor's own CopyTo.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class SensorsModel : SelectableParentViewModel, ICopyTo<SensorsModel>
    {
        public SensorsModel(HeatMeterCalcDriver.PressureUnit pressureUnit, INormalizeService<double, RealValueFormat> normalizeService, IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter) : base(null)
        {
            PressureUnit = pressureUnit;

            // Only the pressure sensor gets the unit and the pressure formatter; the volume sensor
            // uses just the normalize service.
            PressureSensor = new PressureSensorModel(pressureUnit, normalizeService, pressureFormatter, this);

            TemperatureSensor = new TemperatureSensorModel(this);

            VolumeSensor = new VolumeSensorModel(normalizeService, this);

            // Captures the three instances at construction, so assigning a new sensor to one of
            // the settable properties later does not change this list.
            Children = new List<ISelectable>()
            {
                PressureSensor, 
                TemperatureSensor, 
                VolumeSensor
            };
        }

        public HeatMeterCalcDriver.PressureUnit PressureUnit { get; private set; }


        public PressureSensorModel PressureSensor { get; set; }

        public TemperatureSensorModel TemperatureSensor { get; set; }

        public VolumeSensorModel VolumeSensor { get; set; }

        public override IEnumerable<ISelectable> Children { get; }

        /// <summary>
        /// The target's PressureUnit is not copied.
        /// </summary>
        public void CopyTo(SensorsModel target)
        {
            PressureSensor.CopyTo(target.PressureSensor);
            TemperatureSensor.CopyTo(target.TemperatureSensor);
            VolumeSensor.CopyTo(target.VolumeSensor);
        }
    }
}
