/*
 * Day-of-month selector for tariff entries, stored as int. Values 1 to 31 name calendar days,
 * while 0xFF (Any), 0xFE (LastDay) and 0xFD (LastLastDay) are special codes outside that range,
 * and 0 is not declared. Each member carries a Russian display label through DescriptionAttribute.
 */
using System.Xml.Serialization;
using Obbelix.Helpers.Model;
using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public enum TariffDayOfMonth : int
    {
        /// <summary>
        /// Any uses 0xFF, well above 31, so it cannot clash with a real day number.
        /// </summary>
        [Description("Любой")]
        Any = 0xFF,
        [Description("День 1")]
        DayOne = 1,
        [Description("День 2")]
        Day2 = 2,
        [Description("День 3")]
        Day3 = 3,
        [Description("День 4")]
        Day4 = 4,
        [Description("День 5")]
        Day5 = 5,
        [Description("День 6")]
        Day6 = 6,
        [Description("День 7")]
        Day7 = 7,
        [Description("День 8")]
        Day8 = 8,
        [Description("День 9")]
        Day9 = 9,
        [Description("День 10")]
        Day10 = 10,
        [Description("День 11")]
        Day11 = 11,
        [Description("День 12")]
        Day12 = 12,
        [Description("День 13")]
        Day13 = 13,
        [Description("День 14")]
        Day14 = 14,
        [Description("День 15")]
        Day15 = 15,
        [Description("День 16")]
        Day16 = 16,
        [Description("День 17")]
        Day17 = 17,
        [Description("День 18")]
        Day18 = 18,
        [Description("День 19")]
        Day19 = 19,
        [Description("День 20")]
        Day20 = 20,
        [Description("День 21")]
        Day21 = 21,
        [Description("День 22")]
        Day22 = 22,
        [Description("День 23")]
        Day23 = 23,
        [Description("День 24")]
        Day24 = 24,
        [Description("День 25")]
        Day25 = 25,
        [Description("День 26")]
        Day26 = 26,
        [Description("День 27")]
        Day27 = 27,
        [Description("День 28")]
        Day28 = 28,
        [Description("День 29")]
        Day29 = 29,
        [Description("День 30")]
        Day30 = 30,
        [Description("День 31")]
        Day31 = 31,
        /// <summary>
        /// LastDay and LastLastDay sit just below Any; their labels mark them as the last and the
        /// second-to-last day.
        /// </summary>
        [Description("Последний")]
        LastDay = 0xFE,
        [Description("Предпоследний")]
        LastLastDay = 0xFD
    }
}
