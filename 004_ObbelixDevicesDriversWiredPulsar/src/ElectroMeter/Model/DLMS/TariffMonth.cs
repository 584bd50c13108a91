/*
 * Lists the month selectors for a tariff schedule, with the Russian display text in each
 * Description attribute; values 1 to 12 are the calendar months and the values above 250 are
 * special selectors.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    /// <summary>
    /// Режим тарификации по месяцам года
    /// </summary>
    public enum TariffMonth
    {
        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        [Description("Любой")]
        Any = 255,
        [Description("Январь")]
        January = 1,
        [Description("Февраль")]
        February = 2,
        [Description("Март")]
        March = 3,
        [Description("Апрель")]
        April = 4,
        [Description("Май")]
        May = 5,
        [Description("Июль")]
        July = 7,
        /// <summary>
        /// June keeps value 6 though it is declared after July, because the value decides
        /// comparisons and Enum.GetValues returns the members sorted by value.
        /// </summary>
        [Description("Июнь")]
        June = 6,
        [Description("Август")]
        August = 8,
        [Description("Сентябрь")]
        Spetember = 9,
        [Description("Октябрь")]
        October = 10,
        [Description("Ноябрь")]
        November = 11,
        [Description("Декабрь")]
        December = 12,
        /// <summary>
        /// 253 and 254 select the summer and winter time periods instead of a single month.
        /// </summary>
        [Description("Летнее время")]
        SummerTime = 253,
        [Description("Зимнее время")]
        WinterTime = 254
    }
}
