/*
 * Wraps two parameter groups of the driver: sensor simulation and verification-mode settings.
 * CalculatorMode places its temperature, pressure and volume-increment sensors 16 indices apart,
 * the same steps IndicationSensor uses, and each Sensor exposes six Single values at consecutive
 * indices. CommonParametersVerificationMode reads unit and sensor-type codes as single bytes
 * passed through EnumHelper.ParseToEnum, and nests two six-value groups. Every property calls
 * NetReadParameter or NetWriteParameter on each access and nothing is cached, so a value read
 * twice can differ between reads.
 */
using System;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// Режим имитации сигналов от датчиков
        /// </summary>
        public sealed class CalculatorMode : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// With the driver's base of 2112, the three sensor groups start at 2112, 2128 and
            /// 2144. Each Sensor uses only its first six indices (+0 to +5) of the 16-index slot.
            /// </summary>
            internal CalculatorMode(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
                // The property setters are public, so assigning a different Sensor here redirects
                // later reads and writes to that wrapper's index.
                Temperature     = new Sensor(driver, paramOffset);
                Pressure        = new Sensor(driver, paramOffset + 16);
                VolumeIncrement = new Sensor(driver, paramOffset + 32);
            }
            /// <summary>
            /// Температура
            /// </summary>
            public Sensor Temperature { get; set; }
            /// <summary>
            /// Давление
            /// </summary>
            public Sensor Pressure { get; set; }
            /// <summary>
            /// Объемная прибавка
            /// </summary>
            public Sensor VolumeIncrement { get; set; }

            /// <summary>
            /// Датчик
            /// </summary>
            public class Sensor : DataGroupVector<HeatMeterCalcDriver>
            {
                /// <summary>
                /// Stores only the driver and the base index. Value1 to Value6 map to base +0 to
                /// +5, so Temperature's Value3 at base 2112 is parameter 2114. Indices count
                /// parameters, not bytes, since consecutive Single values sit one index apart.
                /// </summary>
                public Sensor(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                {
                }
                /// <summary>
                /// Значение 1
                /// </summary>
                public Single Value1 { get => driver.NetReadParameter<Single>(paramOffset); set => driver.NetWriteParameter<Single>(paramOffset, value); }
                /// <summary>
                /// Значение 2
                /// </summary>
                public Single Value2 { get => driver.NetReadParameter<Single>(paramOffset + 1); set => driver.NetWriteParameter<Single>(paramOffset + 1, value); }
                /// <summary>
                /// Значение 3
                /// </summary>
                public Single Value3 { get => driver.NetReadParameter<Single>(paramOffset + 2); set => driver.NetWriteParameter<Single>(paramOffset + 2, value); }
                /// <summary>
                /// Значение 4
                /// </summary>
                public Single Value4 { get => driver.NetReadParameter<Single>(paramOffset + 3); set => driver.NetWriteParameter<Single>(paramOffset + 3, value); }
                /// <summary>
                /// Значение 5
                /// </summary>
                public Single Value5 { get => driver.NetReadParameter<Single>(paramOffset + 4); set => driver.NetWriteParameter<Single>(paramOffset + 4, value); }
                /// <summary>
                /// Значение 6
                /// </summary>
                public Single Value6 { get => driver.NetReadParameter<Single>(paramOffset + 5); set => driver.NetWriteParameter<Single>(paramOffset + 5, value); }
                /// <summary>
                /// Значения 
                /// </summary>
                public System.Collections.Generic.IList<Single> Values => new System.Collections.Generic.List<Single> { Value1, Value2, Value3, Value4, Value5, Value6 };
            }
        }

        /// <summary>
        /// Общие параметры режима поверки
        /// </summary>
        public sealed class CommonParametersVerificationMode : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// With base 2328 the layout is: energy units at 2328, pressure units at 2329, thermal
            /// sensor type at 2336, pressure upper limits at 2352 to 2357, and pulse weights at
            /// 2368 to 2373.
            /// </summary>
            internal CommonParametersVerificationMode(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
                // Both groups use this class's own nested Sensor, six consecutive Single values
                // each, so pressure sensor 4's limit is base +24 +3.
                UpperLimitPressure = new Sensor(driver, paramOffset + 24);
                PulseWeightVolume = new Sensor(driver, paramOffset + 40);
            }
            /// <summary>
            /// Единицы измерения энергии
            /// </summary>
            public EnergyUnit EnergyMeasurementUnits
            {
                // Reads one byte. If ParseToEnum calls the supplied fallback, the getter throws
                // NetworkDeviceBadContentException instead of returning a unit.
                get => EnumHelper.ParseToEnum<EnergyUnit, Byte>(driver.NetReadParameter<Byte>(paramOffset), () => throw new NetworkDeviceBadContentException("Получено не корректное значение единиц измерения энергии для режима поверки"));
                // The enum is cast straight to Byte with no range check, so any EnergyUnit value,
                // even one cast from an undefined number, is written as given.
                set => driver.NetWriteParameter<Byte>(paramOffset, (Byte)value);
            }
            /// <summary>
            /// Единицы измерения давления
            /// </summary>
            public PressureUnit PressureMeasurementUnits
            {
                // The pressure-unit byte sits right after the energy-unit byte, at base +1, and is
                // handled the same way.
                get => EnumHelper.ParseToEnum<PressureUnit, Byte>(driver.NetReadParameter<Byte>(paramOffset + 1), () => throw new NetworkDeviceBadContentException("Получено не корректное значение единиц измерения давления для режима поверки"));
                // Writes the raw enum code, for example Bar as 1.
                set => driver.NetWriteParameter<Byte>(paramOffset + 1, (Byte)value);
            }
            /// <summary>
            /// Тип термодатчиков
            /// </summary>
            public TypeTemperatureSensor TypeThermalSensors
            {
                // The sensor type jumps to +8, leaving +2 to +7 unused by this class.
                get => EnumHelper.ParseToEnum<TypeTemperatureSensor, Byte>(driver.NetReadParameter<Byte>(paramOffset + 8), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типов термодатчиков для режима поверки"));
                // TypeTemperatureSensor.E casts to 0xFF, so setting it writes the byte 255.
                set => driver.NetWriteParameter<Byte>(paramOffset + 8, (Byte)value);
            }
            /// <summary>
            /// Верхние пределы измерения датчиков давления
            /// </summary>
            public Sensor UpperLimitPressure { get; set; }
            /// <summary>
            /// Вес импульсов датчиков объёма
            /// </summary>
            public Sensor PulseWeightVolume { get; set; }

            /// <summary>
            /// Датчик
            /// </summary>
            public class Sensor : DataGroupVector<HeatMeterCalcDriver>
            {
                /// <summary>
                /// Same shape as CalculatorMode.Sensor but a separate type, so instances of one
                /// cannot be assigned where the other is expected.
                /// </summary>
                public Sensor(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
                {
                }
                /// <summary>
                /// Значение 1
                /// </summary>
                public Single Value1 { get => driver.NetReadParameter<Single>(paramOffset); set => driver.NetWriteParameter<Single>(paramOffset, value); }
                /// <summary>
                /// Значение 2
                /// </summary>
                public Single Value2 { get => driver.NetReadParameter<Single>(paramOffset + 1); set => driver.NetWriteParameter<Single>(paramOffset + 1, value); }
                /// <summary>
                /// Значение 3
                /// </summary>
                public Single Value3 { get => driver.NetReadParameter<Single>(paramOffset + 2); set => driver.NetWriteParameter<Single>(paramOffset + 2, value); }
                /// <summary>
                /// Значение 4
                /// </summary>
                public Single Value4 { get => driver.NetReadParameter<Single>(paramOffset + 3); set => driver.NetWriteParameter<Single>(paramOffset + 3, value); }
                /// <summary>
                /// Значение 5
                /// </summary>
                public Single Value5 { get => driver.NetReadParameter<Single>(paramOffset + 4); set => driver.NetWriteParameter<Single>(paramOffset + 4, value); }
                /// <summary>
                /// Значение 6
                /// </summary>
                public Single Value6 { get => driver.NetReadParameter<Single>(paramOffset + 5); set => driver.NetWriteParameter<Single>(paramOffset + 5, value); }
                /// <summary>
                /// Значения 
                /// </summary>
                public System.Collections.Generic.IList<Single> Values => new System.Collections.Generic.List<Single> { Value1, Value2, Value3, Value4, Value5, Value6 };
            }
        }


    }
}
