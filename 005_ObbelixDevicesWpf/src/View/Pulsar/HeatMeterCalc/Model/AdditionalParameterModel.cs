/*
 * Builds the selectable group of additional heat-calculator settings, with four numeric values and
 * six enum options. Each numeric value has fixed decimal places and a range. Every child gets this
 * object as parent, so their tri-state selection rolls up into it. The numeric values share the
 * injected normalize service, and only the contractual cold-water pressure also uses the pressure
 * formatter, whose format depends on the unit passed in. CopyTo moves the ten child values onto
 * another instance built the same way.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class AdditionalParameterModel : SelectableParentViewModel, ICopyTo<AdditionalParameterModel>
    {
        /// <summary>
        /// Backing field for PressureUnit, written only through the property so that the unit-text
        /// notification fires too.
        /// </summary>
        private HeatMeterCalcDriver.PressureUnit pressureUnit;

        private readonly INormalizeService<double, RealValueFormat> normalizeService;
        private readonly IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter;

        public AdditionalParameterModel(HeatMeterCalcDriver.PressureUnit pressureUnit, INormalizeService<double, RealValueFormat> normalizeService,
            IValueFormatter<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> pressureFormatter, ISelectableParent parent = null) : base(parent)
        {
            // The services are stored before any child is built, and the children receive the same
            // instances through the constructor arguments.
            this.normalizeService = normalizeService;
            this.pressureFormatter = pressureFormatter;

            PressureUnit = pressureUnit;

            // Uses the constructor's pressureUnit, so its format comes from the pressure formatter
            // for that unit; with the default formatter and MegaPascal that is three decimals and
            // 0 to 2.5.
            ContractualColdWaterPressure = new FormattedValueModelBase<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit>(normalizeService, pressureFormatter, pressureUnit, this);

            // Two decimals within 0 to 99.99, and the display lambda matches with "F2", so 5 shows
            // as "5.00".
            ContractualColdWaterTemperature = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, new RealValueFormat(2, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(99.99))), v => v.ToString("F2"), this);

            // Serves as both the lower bound of the range and the start value, so the field starts
            // at its minimum rather than at zero.
            double defaultMinimumTemperatureDifference = 1;

            // One decimal within 1 to 3, shown with "F1", so 2 shows as "2.0".
            MinimumTemperatureDifference = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, new RealValueFormat(1, new ValueRange(ValueData.FromReal(defaultMinimumTemperatureDifference), ValueData.FromReal(3))), v => v.ToString("F1"), this);

            // The start value is assigned as text, the same way user input arrives; 1 becomes "1".
            MinimumTemperatureDifference.Value = defaultMinimumTemperatureDifference.ToString();

            // Two decimals within 0 to 0.1, so the largest accepted value shows as "0.10".
            MaximumMassDifference = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, new RealValueFormat(2, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(0.1))), v => v.ToString("F2"), this);

            // The six enum options carry no format or range, and they take this object as parent
            // only for selection roll-up.
            VolumeControlOption = new EnumValueModel<HeatMeterCalcDriver.VolumeControlOption>(this);

            TemperatureControlOption = new EnumValueModel<HeatMeterCalcDriver.TemperatureControlOption>(this);

            TemperatureDifferenceControlOption = new EnumValueModel<HeatMeterCalcDriver.TemperatureDifferenceControlOption>(this);

            MassDifferenceControlOption = new EnumValueModel<HeatMeterCalcDriver.MassDifferenceControlOption>(this);

            ThermalEnergyMonitoringOption = new EnumValueModel<HeatMeterCalcDriver.ThermalEnergyMonitoringOption>(this);

            ValueArchivedTemperature = new EnumValueModel<HeatMeterCalcDriver.ValueArchivedTemperature>(this);

            // Children are visited in this order when selection is pushed down and counted. A
            // child left out of this list would neither follow the group's selection nor affect
            // its state.
            Children = new List<ISelectable>()
            {
                ContractualColdWaterPressure,
                ContractualColdWaterTemperature,
                MinimumTemperatureDifference,
                MaximumMassDifference,
                VolumeControlOption,
                TemperatureControlOption,
                TemperatureDifferenceControlOption,
                MassDifferenceControlOption,
                ThermalEnergyMonitoringOption,
                ValueArchivedTemperature
            };

        }

        /// <summary>
        /// Get-only and filled in the constructor, so the list exists before anything sets
        /// IsSelected, which iterates it.
        /// </summary>
        public override IEnumerable<ISelectable> Children { get; }

        /// <summary>
        /// Raises notifications for itself and for PressureUnitText but does not rebuild
        /// ContractualColdWaterPressure, which keeps the unit it was given at construction.
        /// </summary>
        public HeatMeterCalcDriver.PressureUnit PressureUnit
        {
            get => pressureUnit;
            set
            {
                pressureUnit = value;

                DoPropertyChanged();
                DoPropertyChanged(nameof(PressureUnitText));
            }
        }

        /// <summary>
        /// Computed from PressureUnit on every read, which is why the PressureUnit setter also
        /// raises a notification for this name.
        /// </summary>
        public string PressureUnitText => PressureUnit.FriendlyName();

        [XmlElement]
        public FormattedValueModelBase<double, RealValueFormat, HeatMeterCalcDriver.PressureUnit> ContractualColdWaterPressure { get; }

        [XmlElement]
        public SimpleValueModelBase<double, RealValueFormat> ContractualColdWaterTemperature { get; }

        [XmlElement]
        public SimpleValueModelBase<double, RealValueFormat> MinimumTemperatureDifference { get; }

        [XmlElement]
        public SimpleValueModelBase<double, RealValueFormat> MaximumMassDifference { get; }

        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.VolumeControlOption> VolumeControlOption { get; }

        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.TemperatureControlOption> TemperatureControlOption { get; }

        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.TemperatureDifferenceControlOption> TemperatureDifferenceControlOption { get; }

        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.MassDifferenceControlOption> MassDifferenceControlOption { get; }

        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.ThermalEnergyMonitoringOption> ThermalEnergyMonitoringOption { get; }

        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.ValueArchivedTemperature> ValueArchivedTemperature { get; }


        /// <summary>
        /// Copies the ten child values one by one and leaves the target's PressureUnit and
        /// selection states untouched. Nothing here converts the pressure value between units.
        /// </summary>
        public void CopyTo(AdditionalParameterModel target)
        {
            target.ContractualColdWaterPressure.Value = this.ContractualColdWaterPressure.Value;
            target.ContractualColdWaterTemperature.Value = this.ContractualColdWaterTemperature.Value;
            target.MaximumMassDifference.Value = this.MaximumMassDifference.Value;
            target.MinimumTemperatureDifference.Value = this.MinimumTemperatureDifference.Value;
            target.MassDifferenceControlOption.Value = this.MassDifferenceControlOption.Value;
            target.TemperatureControlOption.Value = this.TemperatureControlOption.Value;
            target.TemperatureDifferenceControlOption.Value = this.TemperatureDifferenceControlOption.Value;
            target.ThermalEnergyMonitoringOption.Value = this.ThermalEnergyMonitoringOption.Value;
            target.ValueArchivedTemperature.Value = this.ValueArchivedTemperature.Value;
            target.VolumeControlOption.Value = this.VolumeControlOption.Value;
        }
    }
}
