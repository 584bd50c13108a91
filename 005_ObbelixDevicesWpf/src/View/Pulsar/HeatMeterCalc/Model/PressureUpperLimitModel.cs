/*
 * Holds one numbered upper limit of a pressure range as a selectable leaf, storing a double that
 * is read and written as text. Reading formats the double for the model's unit through the
 * pressure formatter. Writing builds that unit's format and normalizes the text back to a double,
 * so both directions depend on the same unit.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf;
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Модель верхней границы диапазона для преобразования токового выхода в величину, меняющуюся пропорционально давлению
    /// </summary>
    public class PressureUpperLimitModel : SelectableViewModel, ICopyTo<PressureUpperLimitModel>
    {
        private readonly INormalizeService<double, RealValueFormat> normalizeService;
        private readonly IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter;

        public PressureUpperLimitModel(int number, HeatMeterCalcDriver.PressureUnit pressureUnit, INormalizeService<double, RealValueFormat> normalizeService, IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter, ISelectableParent parent = null) : base(parent)
        {
            Number = number;
            PressureUnit = pressureUnit;

            this.normalizeService = normalizeService;
            this.pressureFormatter = pressureFormatter;
        }

        public int Number { get; }

        /// <summary>
        /// The private setter is used only by the constructor, so the unit stays fixed after
        /// construction.
        /// </summary>
        public HeatMeterCalcDriver.PressureUnit PressureUnit { get; private set; }



        public string Unit => PressureUnit.FriendlyName();

        /// <summary>
        /// Starts at 0 until PressureUpperLimit is written.
        /// </summary>
        private double pressureUpperLimit;

        [System.Xml.Serialization.XmlAttribute]
        public string PressureUpperLimit
        {
            // With the default formatter, 1.2 in Bar reads as "1.20".
            get => pressureFormatter.Formatted(pressureUpperLimit, PressureUnit);

            set
            {
                var format = pressureFormatter.CreateFormat(PressureUnit);

                // The bool result is not checked, so pressureUpperLimit takes whatever
                // TryNormalize leaves in realValue.
                normalizeService.TryNormalize(value, format, out double realValue);

                pressureUpperLimit = realValue;

                DoPropertyChanged();
            }
        }


        public void CopyTo(PressureUpperLimitModel target)
        {
            // The value passes through this model's text formatting and is then normalized with
            // the target's own unit and format.
            target.PressureUpperLimit = this.PressureUpperLimit;
        }
    }
}
