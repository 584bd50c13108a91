/*
 * Adds an energy archive channel and a LoRa parameter helper to the legacy heat meter driver.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic
{
    public class UltrasonicHeatMeterDriver : HeatMeterDriver
    {
        public static readonly ChannelInfo EnergyChannelInfo = new ChannelInfo<float>(6);


        public class LoraParameters : HeatMeterDriver.LoraParameters
        {
            private readonly UltrasonicHeatMeterDriver _driver;
            public LoraParameters(UltrasonicHeatMeterDriver driver) : base(driver)
            {
                _driver = driver;
            }

            /// <summary>
            /// Write-only: the assigned value is ignored and 0 is written to register 4337.
            /// </summary>
            public byte RequestToUrgentTransferNarrowbandMarker { set => _driver.NetWriteParameter(4337, 0); }
        }
    }
}
