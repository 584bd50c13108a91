/*
 * Enumerates module kinds, each with a DescriptionAttribute display text; Unknown is set to 10, so
 * it does not follow Turbine (2) directly.
 */
namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Enums
{
    public enum ModuleType
    {
        [System.ComponentModel.Description("Одноструйный")]
        SingleJet,

        [System.ComponentModel.Description("Многоструйный")]
        MultiJet,

        [System.ComponentModel.Description("Турбинный")]
        Turbine,

        [System.ComponentModel.Description("Неизвестно")]
        Unknown = 10,
    }
}
