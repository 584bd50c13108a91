/*
 * Wraps one numeric sensor reading for data binding: the number is stored as a double, while the
 * view reads and writes it as text through Value. Each conversion asks the injected formatter for
 * a RealValueFormat for the current Unit and passes the text through the normalize service with
 * that format. The formatter then turns the stored double back into display text. Changing Unit
 * announces Unit, UnitText and Value, so a bound view re-reads Value under the new unit's format.
 */
using System;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class SensorValueModel<TUnit, TValueFormatter>
        : BaseViewModel
        where TValueFormatter
        : IValueFormatter<double, RealValueFormat, TUnit>
    {
        private readonly INormalizeService<double, RealValueFormat>
            normalizeService;
        private readonly TValueFormatter
            formatter;


        public SensorValueModel(INormalizeService<double, RealValueFormat>
                                 normalizeService,
                                 TValueFormatter
                                 formatter)
        {
            this.normalizeService = normalizeService;
            this.formatter = formatter;
        }

        private TUnit
             unit;

        public TUnit Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
                DoPropertyChanged(nameof(Unit));
                DoPropertyChanged(nameof(UnitText));
                DoPropertyChanged(nameof(Value));
            }
        }

        public int Number { get; set; }

        public string Name { get; set; }

        public string UnitText
        {
            get
            {
                // For a string unit left unassigned this returns empty text. For enum units the
                // null check never matches, and EnumHelper supplies a display name instead.
                if (Unit is null)
                {
                    return string.Empty;
                }
                else if (typeof(TUnit).IsEnum)
                {
                    return EnumHelper.FriendlyName(Unit);
                }
                else
                {
                    return Unit.ToString();
                }

            }
        }

        private double value;

        public string Value
        {
            get
            {
                RealValueFormat format;
                format = formatter.CreateFormat(Unit);

                // In this getter value is the field. The stored number is turned back into text,
                // normalized against the current unit's format and written back to the field, so a
                // read after a unit change brings the stored number into that unit's format before
                // display.
                normalizeService.TryNormalize(value.ToString(), format, out value);
                return formatter.Formatted(value, Unit);
            }
            set
            {

                RealValueFormat format;

                format = formatter.CreateFormat(Unit);

                // Here value is the incoming text, and the normalize service writes its result
                // directly into the field.
                normalizeService.TryNormalize(value, format, out this.value);
                DoPropertyChanged(nameof(Value));
            }
        }
    }
}
