/*
 * Holds the volume part of the verification screen as two lists of six numbered entries that share
 * one normalize service. Volume increments are formatted by the volume formatter, and pulse
 * weights by the pulse formatter.
 */
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class VolumeSensorModel : BaseViewModel
    {
        public VolumeSensorModel(INormalizeService<double, RealValueFormat> normalizeService,
            IValueFormatter<double, RealValueFormat, string> volumeFormatter,
            IValueFormatter<double, RealValueFormat, string> pulseFormatter)
        {
            // Number runs 1 to 6 in both lists, so an entry's position in its list is Number minus
            // one.
            VolumeIncrements = new List<SensorValueModel<string,
                IValueFormatter<double, RealValueFormat, string>>>();
            for (int num = 1; num <= 6; num++)
            {
                // Volume entries get the cubic-metre unit name as a fixed string at construction.
                var p = new SensorValueModel<string, IValueFormatter<double,
                   RealValueFormat, string>>(normalizeService, volumeFormatter)
                {
                    Name = "Приращение объёма",
                    Number = num,
                    Unit = ValueUnit.CubicMeter.ToString()
                };

                VolumeIncrements.Add(p);
            }

            PulseWeights = new List<SensorValueModel<string, IValueFormatter<double,
                RealValueFormat, string>>>();
            for (int num = 1; num <= 6; num++)
            {
                // Pulse weights are given no Unit, so Unit stays null and their UnitText is empty.
                var p = new SensorValueModel<string, IValueFormatter<double,
                   RealValueFormat, string>>(normalizeService, pulseFormatter)
                {
                    Name = "Вес импульса",
                    Number = num
                };

                PulseWeights.Add(p);
            }
        }

        public IList<SensorValueModel<string, IValueFormatter<double, RealValueFormat, string>>>
            VolumeIncrements { get; set; }

        public IList<SensorValueModel<string, IValueFormatter<double, RealValueFormat, string>>>
            PulseWeights { get; set; }
    }
}
