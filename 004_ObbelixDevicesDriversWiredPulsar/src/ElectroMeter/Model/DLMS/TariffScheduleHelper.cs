/*
 * Runs two checks on a TariffSchedule. CheckCorruption returns true at the first special day, day
 * profile, time zone or season start date whose own IsValid check fails, and false otherwise.
 * CheckUserErrors does not stop early. It gathers a Russian message for every broken rule, such as
 * counts, name lengths, duplicate ids or names, unassigned weekdays and weeks without a season,
 * and returns an empty list when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public static class TariffScheduleHelper
    {
        public static bool CheckCorruption(this TariffSchedule schedule)
        {
            // A special day is rejected if either the day itself or its date fails validation.
            if (schedule.SpecialDays.Any(day => !day.IsValid() || !day.Date.IsValid()))
            {
                return true;
            }

            foreach (var block in schedule.Blocks)
            {
                foreach (var day in block.Days)
                {
                    if (!day.IsValid())
                    {
                        return true;
                    }
                    if (day.TimeZones.Any(z => !z.IsValid()))
                    {
                        return true;
                    }
                }

                if (block.Seasons.Any(s => !s.StartDate.IsValid()))
                {
                    return true;
                }
            }

            return false;
        }

        public static List<string> CheckUserErrors(this TariffSchedule schedule)
        {
            var errors = new List<string>();

            var dateNext = schedule.DateNext;
            // A null DateNext is allowed; only a present date is checked with
            // PulsarAdapter.IsValidDateTime.
            if (dateNext.HasValue && !PulsarAdapter.IsValidDateTime(dateNext.Value))
            {
                errors.Add("Дата перехода на пассивный календарь не корректна");
            }
            var specialDaysCount = schedule.SpecialDays.Count;
            // Limits: 48 special days here, then per block 16 name characters, 32 day profiles, 24
            // zones per profile, 12 weeks and 12 seasons.
            if (specialDaysCount > 48)
            {
                errors.Add($"Количество {specialDaysCount} особых дат превышает {48}");
            }

            foreach (var block in schedule.Blocks)
            {
                var blockTitle = $"Блок [{block.Kind.FriendlyName()}]";
                if (block.Name.Length > 16)
                {
                    errors.Add($"{blockTitle} длинна имени превышает {16}" +
                               " символов");
                }

                #region Day

                var blockDaysCount = block.Days.Count;
                if (blockDaysCount > 32)
                {
                    errors.Add($"{blockTitle} количество ({blockDaysCount}) дневных профилей превышает " +
                               $"{32}");
                }

                // Works like repeatedNames below: each day found to have a duplicate is added here
                // so that later counts leave it out.
                var repeatedDays = new List<TariffProfileDay>();
                foreach (var day in block.Days)
                {
                    var identicalDaysCount = block.Days.Count(d => !repeatedDays.Contains(d) && (d.DayId == day.DayId));
                    if (identicalDaysCount > 1)
                    {
                        errors.Add($"{blockTitle} идентификатор дневного профиля {day.DayId} " +
                                   $"повторяется {identicalDaysCount} раз");
                        repeatedDays.Add(day);
                    }

                    var daysTimeZonesCount = day.TimeZones.Count;
                    if (daysTimeZonesCount > 24)
                    {
                        errors.Add($"{blockTitle} количество тарифных зон ({daysTimeZonesCount})" +
                                   $" в дневном профиле {day.DayId} дневных профилей" +
                                   $" превышает {24}");
                    }
                }

                #endregion

                #region Week

                var blockWeeksCount = block.Weeks.Count;
                if (blockWeeksCount > 12)
                {
                    errors.Add($"{blockTitle} количество ({blockWeeksCount}) недельных профилей превышает " +
                               $"{12}");
                }

                // List.Contains uses TariffWeek's IEquatable Equals, which compares the name and
                // the day ids. For three weeks named A with differing ids, the first reports a
                // count of 3, the second a count of 2 because the first is now excluded, and the
                // third nothing.
                var repeatedNames = new List<TariffWeek>();
                foreach (var week in block.Weeks)
                {
                    // An empty name is reported here but still goes through the duplicate check,
                    // so two unnamed weeks also produce a duplicate message.
                    if (week.Name.Length == 0)
                    {
                        errors.Add($"{blockTitle} имеется недельный профиль с пустым именем");
                    }
                    if (week.Name.Length > 16)
                    {
                        errors.Add($"{blockTitle} длинна имени недельного профиля {week.Name} превышает" +
                                   $" {16} символов");
                    }
                    var identicalNamesCount = block.Weeks.Count(w => !repeatedNames.Contains(w) && (w.Name == week.Name));
                    if (identicalNamesCount > 1)
                    {
                        errors.Add($"{blockTitle} имя дневного профиля {week.Name} повторяется {identicalNamesCount} раз");
                        repeatedNames.Add(week);
                    }
                    // NullDayId marks a weekday slot that was never given a day profile.
                    if (week.DayId.Any(d => d == TariffWeek.NullDayId))
                    {
                        errors.Add($"{blockTitle} в недельном профиле {week.Name} присутствуют дни без " +
                                   "дневного профиля");
                    }
                    // Seasons refer to weeks by WeekName, so a week that no season names is
                    // reported.
                    if (block.Seasons.Count(s => s.WeekName == week.Name) == 0)
                    {
                        errors.Add($"{blockTitle} в недельном профиле {week.Name} нужно указать как" +
                                   " минимум один сезон");
                    }
                }

                #endregion

                #region Seasons

                var seasonsCount = block.Seasons.Count;
                if (seasonsCount > 12)
                {
                    errors.Add($"{blockTitle} количество ({seasonsCount}) сезонов превышает" +
                               $" {12}");
                }

                #endregion
            }

            return errors;
        }
    }
}
