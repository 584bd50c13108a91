/*
 * Models one temperature sensor as a contractual temperature value and a connector choice, both
 * held as selectable children. The constructor builds both child models around this instance, and
 * CopyTo carries their values into another sensor.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{ 
    public class TemperatureSensor : SelectableParentViewModel, ICopyTo<TemperatureSensor>
    {
        #region Public properties
        /// <summary>
        /// Формат значения
        /// </summary>
        public RealValueFormat Format { get; } = new RealValueFormat(2, new ValueRange(ValueData.FromReal(0.0), ValueData.FromReal(150.0)));
        #endregion

        public TemperatureSensor(INormalizeService<double, RealValueFormat> normalizeService)
            : base(null)
        {
            // The temperature model gets its own format with two fraction digits and a range of 0
            // to 150, separate from the Format property. It displays values with two decimals, so
            // 21.5 reads as 21.50.
            ContractualTemperature = new SimpleValueModelBase<double, RealValueFormat>(normalizeService, new RealValueFormat(2, new ValueRange(ValueData.FromReal(0.0), ValueData.FromReal(150.0))), v => v.ToString("F2"), this);
            TemperatureSensorConnector = new EnumValueModel<HeatMeterCalcDriver.TemperatureSensorConnector>(this);

            Children = new List<ISelectable>()
            {
                ContractualTemperature,
                TemperatureSensorConnector,
            };
        }

        public override IEnumerable<ISelectable> Children { get; }

        /// <summary>
        /// Договорная температура
        /// </summary>
        [XmlElement]
        public SimpleValueModelBase<double, RealValueFormat> ContractualTemperature { get; }

        /// <summary>
        /// Подключение датчика температуры
        /// </summary>
        [XmlElement]
        public EnumValueModel<HeatMeterCalcDriver.TemperatureSensorConnector> TemperatureSensorConnector { get; }


        /// <summary>
        /// Only the two child values are copied, so target must not be null. The target's child
        /// models keep their own formats and services.
        /// </summary>
        public void CopyTo(TemperatureSensor target)
        {
            target.ContractualTemperature.Value = ContractualTemperature.Value;
            target.TemperatureSensorConnector.Value = TemperatureSensorConnector.Value;
        }
    }
}
