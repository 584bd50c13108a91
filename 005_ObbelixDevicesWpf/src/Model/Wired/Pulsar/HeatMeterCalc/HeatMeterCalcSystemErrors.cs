/*
 * Lists the heat calculator's five system errors. The members have no explicit values, so they are
 * numbered 0 to 4 in declaration order, and each one carries its display caption in a Description
 * attribute.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Системные ошибки тепловычислителя (биты накопленных системных ошибок, см. ErrorMap).
    /// </summary>
    public enum HeatMeterCalcSystemErrors
    {
        [Description("Сброс ОЗУ")]
        ResetRam,

        [Description("Нет внешнего питания")]
        NoExternalPowerSupply,

        [Description("Низкий заряд батареи")]
        LowBattery,

        [Description("Ошибка чтения/записи EEPROM")]
        EEPROMReadWriteError,

        [Description("Ошибка восстановления данных из кэша")]
        ErrorRestoringDataFromCache,
    }
}
