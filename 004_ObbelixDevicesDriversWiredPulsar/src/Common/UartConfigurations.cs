using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Common
{
    /// <summary>
    /// Values are raw device codes sent as a byte. Unknown is code 0x05, not zero.
    /// </summary>
    public enum UartConfigurations
    {
        //1 стоп бит, 8 бит данные
        [Description("2400 8E1")]
        E1_2400 = 0x42,
        //1 стоп бит, 8 бит данные
        [Description("9600 8N1")]
        N1_9600 = 0x04,
        [Description("Неизвестно")]
        Unknown = 0x05
    }
}
