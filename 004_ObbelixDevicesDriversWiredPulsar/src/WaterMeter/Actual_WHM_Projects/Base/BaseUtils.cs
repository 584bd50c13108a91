using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base
{
    /// <summary>
    /// Values are implicit, K16 = 0 through K512 = 5, so inserting members shifts later ones.
    /// </summary>
    public enum EepromSize
    {
        K16,
        K32,
        K64,
        K128,
        K256,
        K512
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
        E1_2400 = 0x42,

        [Description("Неизвестно")]
        Unknown = 0x05
    }
}
