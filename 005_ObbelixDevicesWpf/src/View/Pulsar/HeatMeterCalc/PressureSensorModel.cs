/*
 * Holds the pressure part of a heat meter calculator's verification screen. It keeps six measured
 * pressure values and six matching measurement upper limits, each a SensorValueModel numbered 1 to
 * 6. Both lists share one normalize service but use separate formatters, so the two kinds of value
 * can be checked against different ranges. Setting PressureUnit pushes the unit into all twelve
 * entries, and each entry then re-announces its unit text and value for the new unit.
 */
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class PressureSensorModel : BaseViewModel
    {
        public PressureSensorModel(INormalizeService<double, RealValueFormat> normalizeService,
            IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureValueFormatter,
            IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureUpperFormatter)
        {
            PressureValues = new List<SensorValueModel<HeatMeterCalcDriver.PressureUnit,
                IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>>>();
            // Each list gets exactly six entries, and Number holds the 1-based channel index shown
            // next to the Name.
            for (int num = 1; num <= 6; num++)
            {
                var p = new SensorValueModel<HeatMeterCalcDriver.PressureUnit,
                    IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>>(normalizeService,
                    pressureValueFormatter)
                {
                    Name = "Значение давления",
                    Number = num
                };

                PressureValues.Add(p);
            }

            UpperLimitValues = new List<SensorValueModel<HeatMeterCalcDriver.PressureUnit,
                IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>>>();
            for (int num = 1; num <= 6; num++)
            {
                // Each limit starts as the text "0,6", which the Value setter normalizes with the
                // upper-limit formatter. Object initializers run in order, so Unit is still its
                // default here because it is never assigned before Value.
                var p = new SensorValueModel<HeatMeterCalcDriver.PressureUnit,
                    IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>>(normalizeService,
                    pressureUpperFormatter)
                {
                    Name = "Верхний предел измерения",
                    Number = num,
                    Value = "0,6"
                };

                UpperLimitValues.Add(p);
            }
        }

        private HeatMeterCalcDriver.PressureUnit pressureUnit;
        public HeatMeterCalcDriver.PressureUnit PressureUnit
        {
            get
            {
                return pressureUnit;
            }
            set
            {
                pressureUnit = value;
                // Change notification goes out before the entries are updated. Each entry raises
                // its own Unit, UnitText and Value notifications as its Unit is set in the loops
                // below.
                DoPropertyChanged(nameof(PressureUnit));

                foreach (var item in PressureValues)
                {
                    item.Unit = pressureUnit;
                }

                foreach (var item in UpperLimitValues)
                {
                    item.Unit = pressureUnit;
                }
            }
        }

        public IList<SensorValueModel<HeatMeterCalcDriver.PressureUnit,
            IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>>> PressureValues { get; set; }

        public IList<SensorValueModel<HeatMeterCalcDriver.PressureUnit,
            IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>>> UpperLimitValues { get; set; }
    }
}
