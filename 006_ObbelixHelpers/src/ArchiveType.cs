using System.ComponentModel;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Archive period kinds, declared from finest to coarsest: ArchiveTypeHelper.CanImitateFrom and
    /// the drivers compare values by this order. Current and next values come first, as they are
    /// no periods. Minute, Hour, Hourly, Day, Daily, Month, Monthly and Year are other names of
    /// the one-unit periods.
    /// </summary>
    public enum ArchiveType
    {
        [Description("Текущие")]
        Current,
        [Description("Следующие")]
        Next,
        [Description("Текущие за сутки")]
        CurrentDay,
        [Description("Текущие за месяц")]
        CurrentMonth,

        [Description("Секундный")]
        Second,
        [Description("5 секунд")]
        Second5,
        [Description("15 секунд")]
        Second15,
        [Description("30 секунд")]
        Second30,

        [Description("Минутный")]
        Minute1,
        [Description("2 минуты")]
        Minute2,
        [Description("3 минуты")]
        Minute3,
        [Description("4 минуты")]
        Minute4,
        [Description("5 минут")]
        Minute5,
        [Description("6 минут")]
        Minute6,
        [Description("10 минут")]
        Minute10,
        [Description("12 минут")]
        Minute12,
        [Description("15 минут")]
        Minute15,
        [Description("20 минут")]
        Minute20,
        [Description("30 минут")]
        Minute30,

        [Description("Часовой")]
        Hour1,
        [Description("2 часа")]
        Hour2,
        [Description("3 часа")]
        Hour3,
        [Description("4 часа")]
        Hour4,
        [Description("6 часов")]
        Hour6,
        [Description("8 часов")]
        Hour8,
        [Description("12 часов")]
        Hour12,

        [Description("Суточный")]
        Day1,
        [Description("6 суток")]
        Day6,
        [Description("11 суток")]
        Day11,
        [Description("15 суток")]
        Day15,

        [Description("Месячный")]
        Month1,
        [Description("2 месяца")]
        Month2,
        [Description("3 месяца")]
        Month3,
        [Description("4 месяца")]
        Month4,
        [Description("6 месяцев")]
        Month6,

        [Description("Годовой")]
        Year1,
        [Description("6 лет")]
        Year6,
        [Description("12 лет")]
        Year12,
        [Description("24 года")]
        Year24,

        Minute = Minute1,
        Hour = Hour1,
        Hourly = Hour1,
        Day = Day1,
        Daily = Day1,
        Month = Month1,
        Monthly = Month1,
        Year = Year1,
    }

    /// <summary>
    /// Unit of an archive period, from finest to coarsest.
    /// </summary>
    public enum ArchiveGroup
    {
        Minutes,
        Hours,
        Days,
        Months,
        Years,

        Minute = Minutes,
        Hour = Hours,
        Day = Days,
        Month = Months,
        Year = Years,
    }
}
