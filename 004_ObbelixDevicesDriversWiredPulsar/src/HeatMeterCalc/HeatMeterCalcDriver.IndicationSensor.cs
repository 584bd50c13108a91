using System;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// Показания датчиков
        /// </summary>
        public sealed class IndicationSensor : DataGroupVector<HeatMeterCalcDriver>
        {
            /// <summary>
            /// The block layout is: temperatures at +0..5, pressures at +16..21, volume increments
            /// at +32..37, flow rates at +48..53. The gaps between groups are not read.
            /// </summary>
            internal IndicationSensor(HeatMeterCalcDriver driver, Int32 paramOffset) : base(driver, paramOffset)
            {
            }
            /// <summary>
            /// Температура 1
            /// </summary>
            public Single Temperature1 => driver.NetReadParameter<Single>(paramOffset);

            /// <summary>
            /// Температура 2
            /// </summary>
            public Single Temperature2 => driver.NetReadParameter<Single>(paramOffset + 1);

            /// <summary>
            /// Температура 3
            /// </summary>
            public Single Temperature3 => driver.NetReadParameter<Single>(paramOffset + 2);

            /// <summary>
            /// Температура 4
            /// </summary>
            public Single Temperature4 => driver.NetReadParameter<Single>(paramOffset + 3);

            /// <summary>
            /// Температура 5
            /// </summary>
            public Single Temperature5 => driver.NetReadParameter<Single>(paramOffset + 4);

            /// <summary>
            /// Температура 6
            /// </summary>
            public Single Temperature6 => driver.NetReadParameter<Single>(paramOffset + 5);

            /// <summary>
            /// Разность температур ВВ1
            /// </summary>
            public Single DeltaTemperatureTV1 => (Single)Math.Abs(Temperature1 - Temperature2);
            
            /// <summary>
            /// Разность температур ВВ2
            /// </summary>
            public Single DeltaTemperatureTV2 => (Single)Math.Abs(Temperature4 - Temperature5);

            /// <summary>
            /// Давление 1
            /// </summary>
            public Single Pressure1 => driver.NetReadParameter<Single>(paramOffset + 16);

            /// <summary>
            /// Давление 2
            /// </summary>
            public Single Pressure2 => driver.NetReadParameter<Single>(paramOffset + 17);

            /// <summary>
            /// Давление 3
            /// </summary>
            public Single Pressure3 => driver.NetReadParameter<Single>(paramOffset + 18);

            /// <summary>
            /// Давление 4
            /// </summary>
            public Single Pressure4 => driver.NetReadParameter<Single>(paramOffset + 19);

            /// <summary>
            /// Давление 5
            /// </summary>
            public Single Pressure5 => driver.NetReadParameter<Single>(paramOffset + 20);

            /// <summary>
            /// Давление 6
            /// </summary>
            public Single Pressure6 => driver.NetReadParameter<Single>(paramOffset + 21);

            /// <summary>
            /// Объемная прибавка 1
            /// </summary>
            public Single VolumeIncrement1 => driver.NetReadParameter<Single>(paramOffset + 32);

            /// <summary>
            /// Объемная прибавка 2
            /// </summary>
            public Single VolumeIncrement2 => driver.NetReadParameter<Single>(paramOffset + 33);

            /// <summary>
            /// Объемная прибавка 3
            /// </summary>
            public Single VolumeIncrement3 => driver.NetReadParameter<Single>(paramOffset + 34);

            /// <summary>
            /// Объемная прибавка 4
            /// </summary>
            public Single VolumeIncrement4 => driver.NetReadParameter<Single>(paramOffset + 35);

            /// <summary>
            /// Объемная прибавка 5
            /// </summary>
            public Single VolumeIncrement5 => driver.NetReadParameter<Single>(paramOffset + 36);

            /// <summary>
            /// Объемная прибавка 6 
            /// </summary>
            public Single VolumeIncrement6 => driver.NetReadParameter<Single>(paramOffset + 37);

            /// <summary>
            /// Объемный расход 1
            /// </summary>
            public Single VolumeSpend1 => driver.NetReadParameter<Single>(paramOffset + 48);

            /// <summary>
            /// Объемный расход 2
            /// </summary>
            public Single VolumeSpend2 => driver.NetReadParameter<Single>(paramOffset + 49);

            /// <summary>
            /// Объемный расход 3
            /// </summary>
            public Single VolumeSpend3 => driver.NetReadParameter<Single>(paramOffset + 50);

            /// <summary>
            /// Объемный расход 4
            /// </summary>
            public Single VolumeSpend4 => driver.NetReadParameter<Single>(paramOffset + 51);

            /// <summary>
            /// Объемный расход 5
            /// </summary>
            public Single VolumeSpend5 => driver.NetReadParameter<Single>(paramOffset + 52);

            /// <summary>
            /// Объемный расход 6
            /// </summary>
            public Single VolumeSpend6 => driver.NetReadParameter<Single>(paramOffset + 53);

        }

    }
}
