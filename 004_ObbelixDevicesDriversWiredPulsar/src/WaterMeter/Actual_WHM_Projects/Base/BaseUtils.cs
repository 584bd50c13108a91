using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base
{
    /// <summary>
    /// Values are implicit, _16 = 0 through _512 = 5, so inserting members shifts later ones.
    /// </summary>
    public enum EepromSize
    {
        _16,
        _32,
        _64,
        _128,
        _256,
        _512
    }

    /// <summary>
    /// Members carry explicit device codes, not sequential values, so never reorder or renumber
    /// them.
    /// </summary>
    public enum UartConfigurations
    {
        [Description("9600 8N1")]
        N1_9600 = 0x04,

        [Description("2400 8E1")]
        MBus_2400_8E1 = 0x42,

        /// <summary>
        /// Not in the older code; the code follows the pattern of the two above (low bits: speed
        /// step 2 = 2400, 4 = 9600, so 6 = 38400; 0x40: even parity).
        /// </summary>
        [Description("38400 8N1")]
        _38400_8N1 = 0x06,

        [Description("Неизвестно")]
        Unknown = 0x05
    }
}
