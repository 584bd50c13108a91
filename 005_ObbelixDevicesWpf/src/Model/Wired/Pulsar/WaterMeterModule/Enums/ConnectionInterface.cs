/*
 * Enumerates connection interfaces; each member carries a DescriptionAttribute with its display
 * text, and Unknown is set to 10, so values 5 through 9 name no member.
 */
namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Enums
{
    public enum ConnectionInterface
    {
        [System.ComponentModel.Description("Импульсный выход")]
        PulseOutput,

        [System.ComponentModel.Description("Узкополосное радио")]
        NarrowBandRadio,

        [System.ComponentModel.Description("RS-485")]
        Rs485,

        [System.ComponentModel.Description("M-bus")]
        MBus,

        [System.ComponentModel.Description("Lora")]
        Lora,

        [System.ComponentModel.Description("Неизвестно")]
        Unknown = 10,
    }
}
