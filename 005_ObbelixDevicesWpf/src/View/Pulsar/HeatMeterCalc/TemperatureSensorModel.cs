/*
 * Holds the temperature part of the verification screen: six temperature values numbered 1 to 6
 * and the selected temperature sensor type. All six values share one normalize service and the
 * temperature formatter. Each entry's Unit is set once at construction to the Celsius unit name,
 * and this class never changes it afterwards.
 */
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class TemperatureSensorModel : BaseViewModel
    {
        public TemperatureSensorModel(INormalizeService<double, RealValueFormat> normalizeService,
            IValueFormatter<double, RealValueFormat, string> temperatureFormatter)
        {
            TemperatureValues = new List<SensorValueModel<string, 
                IValueFormatter<double, RealValueFormat, string>>>();

            for (int num = 1; num <= 6; num++)
            {
                var p = new SensorValueModel<string, IValueFormatter<double,
                    RealValueFormat, string>>(normalizeService,
                    temperatureFormatter)
                {
                    Name = "Значение температуры",
                    Number = num,
                    Unit = ValueUnit.Celsius.ToString()
                };

                TemperatureValues.Add(p);
            }
        }


        /// <summary>
        /// Starts at sensor type E rather than the enum's default, so TypeTemperatureSensorIndex
        /// reports E's underlying value until the type is set.
        /// </summary>
        private
            HeatMeterCalcDriver.TypeTemperatureSensor typeTemperatureSensor = HeatMeterCalcDriver.TypeTemperatureSensor.E;

        public HeatMeterCalcDriver.TypeTemperatureSensor TypeTemperatureSensor
        {
            get
            {
                return typeTemperatureSensor;
            }
            set
            {
                typeTemperatureSensor = value;
                DoPropertyChanged(nameof(TypeTemperatureSensor));
                // The index is derived from the type, so it must be announced whenever the type
                // changes, or an index-bound control would keep its old selection.
                DoPropertyChanged(nameof(TypeTemperatureSensorIndex));
            }
        }

        public int TypeTemperatureSensorIndex
        {
            get
            {
                return (int)TypeTemperatureSensor;
            }
        }

        public IList<SensorValueModel<string, IValueFormatter<double, RealValueFormat, string>>>
            TemperatureValues { get; set; }
    }
}
