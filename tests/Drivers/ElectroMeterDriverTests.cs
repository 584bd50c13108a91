/*
 * Exercises the one- and three-phase electricity meter drivers against a simulated device reached
 * over TCP through DriverLine. Each test writes through a driver property or method and then
 * checks the raw register in the simulator, the value read back, or both. That way a wrong scale
 * factor, register or byte layout shows on one side or the other. The last two tests round-trip
 * whole tariff schedules, legacy and DLMS, and compare them with Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Parameters;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;
using LegacySchedule = Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy.TariffScheduleModel;
using LegacySeason = Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy.SeasonDaysModel;
using LegacyDayKind = Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy.DayKind;

namespace Obbelix.Tests.Drivers
{
    /// <summary>
    /// The electricity meter's own jobs through the real driver over TCP.
    /// </summary>
    [Collection(DriverCollection.Name)]
    public sealed class ElectroMeterDriverTests
    {
        [Fact]
        public void WritesAndReadsTypedParametersOfTheThreePhaseMeter()
        {
            using (var line = new DriverLine<ThreePhaseElectroMeterDriver>(400, DeviceKind.ElectroMeter))
            {
                line.Driver.NetRatedVoltage = 230;
                line.Driver.NetLcdUsingTransformCoef = new ThreePhaseElectroMeterDriver.LcdUsingTransformCoef { Current = true };

                // The driver scales the rated voltage by 100 on the way out, so 230 becomes 23000
                // in the register, and the read divides it back to 230.
                Assert.Equal(23000, line.Device.GetParameter<ushort>((int)ParamCaptions.RatedVoltage));
                Assert.Equal(230, line.Driver.NetRatedVoltage);
                var coef = line.Driver.NetLcdUsingTransformCoef;
                // Only Current was set, so the Voltage flag must come back false rather than
                // picked up from its neighbour.
                Assert.False(coef.Voltage);
                Assert.True(coef.Current);
            }
        }

        [Fact]
        public void WritesTheRelayCriteriaAndLimitsAsTyped()
        {
            using (var line = new DriverLine<ThreePhaseElectroMeterDriver>(400, DeviceKind.ElectroMeter))
            {
                line.Driver.NetRelayCriteriaMaximumCurrent = 1.001;
                line.Driver.NetRelayCriteriaActiveEnergyTariff1 = 1.13;
                line.Driver.NetRelayCriteriaActivePowerTariff1 = 5000;
                line.Driver.NetCurrentJournalLimit = 1.001;
                line.Driver.NetPowerJournalLimit = 5000;

                // Each limit has its own scale. The relay current 1.001 is stored as 1001 (times
                // 1000) at register 395 and the energy 1.13 as 113 (times 100) at 404, while
                // powers pass through unscaled. The journal's current limit uses one more decimal
                // place, so 1.001 becomes 10010.
                Assert.Equal(1001u, line.Device.GetParameter<uint>(395));
                Assert.Equal(113u, line.Device.GetParameter<uint>(404));
                Assert.Equal(5000, line.Device.GetParameter<int>((int)ParamCaptions.RelayCriteriaActivePowerTariff1));
                Assert.Equal(5000, line.Driver.NetRelayCriteriaActivePowerTariff1);
                Assert.Equal(10010u, line.Device.GetParameter<uint>((int)ParamCaptions.CurrentJournalLimit));
                Assert.Equal(5000, line.Device.GetParameter<int>((int)ParamCaptions.PowerJournalLimit));
                Assert.Equal(5000, line.Driver.NetPowerJournalLimit);
            }
            using (var line = new DriverLine<OnePhaseElectroMeterDriver>(399, DeviceKind.ElectroMeter))
            {
                line.Driver.NetCurrentJournalLimit = 1.001;
                line.Driver.NetRelayCriteriaVoltage = (float)265.3; // as the one-phase model hands it over
                Assert.Equal(1.001, line.Driver.NetCurrentJournalLimit);
                // (float)265.3 is slightly below 265.3 and times 100 would truncate to 26529, so
                // 26530 shows the driver lands on the intended hundredths. The read divides back
                // to exactly 265.3 as a double.
                Assert.Equal(26530, line.Device.GetParameter<ushort>(398));
                Assert.Equal(265.3, line.Driver.NetRelayCriteriaVoltage);
            }
        }

        [Fact]
        public void WritesAndReadsTheMenuConfiguration()
        {
            using (var line = new DriverLine<OnePhaseElectroMeterDriver>(399, DeviceKind.ElectroMeter))
            {
                line.Driver.NetEditedMenuNumber = 2;
                line.Driver.NetMenuAllowItemMask = 0x0000_0100_0000_0F0F;
                line.Driver.NetMenuSwitchDelay = 15;

                Assert.Equal(2, line.Driver.NetEditedMenuNumber);
                // The 64-bit mask must survive whole, including the bit in its upper half, which a
                // 32-bit path would lose.
                Assert.Equal(0x0000_0100_0000_0F0FUL, line.Driver.NetMenuAllowItemMask);
                Assert.Equal(15, line.Driver.NetMenuSwitchDelay);
                // 256 is one past a byte's maximum, and the driver rejects it with
                // ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => line.Driver.NetMenuSwitchDelay = 256);
            }
        }

        [Fact]
        public void ReadsAndClearsItsEventJournal()
        {
            using (var line = new DriverLine<OnePhaseElectroMeterDriver>(399, DeviceKind.ElectroMeter))
            {
                // 16-byte records: start DT6, end DT6 (all 0xFF: still open), extension 4 (all 0xFF: none).
                var open = new List<byte>();
                PulsarAdapter.EncodeDateTime(new DateTime(2025, 5, 6, 7, 8, 9), open);
                open.AddRange(Enumerable.Repeat((byte)0xFF, 10));
                var closed = new List<byte>();
                PulsarAdapter.EncodeDateTime(new DateTime(2025, 5, 1, 0, 0, 0), closed);
                PulsarAdapter.EncodeDateTime(new DateTime(2025, 5, 2, 12, 0, 0), closed);
                // BitConverter writes the four extension bytes in the machine's byte order, and
                // the check below decodes them the same way to get 23050 back.
                closed.AddRange(BitConverter.GetBytes(23050));
                // Journal 3 holds the closed record first and the open one second, and the read
                // returns them in that order.
                line.Device.MeterJournals[3] = new List<byte[]> { closed.ToArray(), open.ToArray() };

                // Reads journal 3 from record 0, two records, matching the indexes the assertions
                // use.
                var records = line.Driver.NetReadEventJournal(3, 0, 2);

                Assert.Equal(new DateTime(2025, 5, 2, 12, 0, 0), records[0].EndDateTime);
                Assert.Equal(23050, BitConverter.ToInt32(records[0].Extension, 0));
                Assert.Equal(new DateTime(2025, 5, 6, 7, 8, 9), records[1].StartDateTime);
                // The open record's all-0xFF end time and extension come back as null rather than
                // as a date or bytes.
                Assert.Null(records[1].EndDateTime);
                Assert.Null(records[1].Extension);

                line.Driver.NetClearEventJournal(3);
                // Clearing writes the journal number, 3, to register 523 of the device.
                Assert.Equal(3, line.Device.GetParameter<byte>(523));
            }
        }

        [Fact]
        public void WritesAndReadsTheLegacyTariffSchedule()
        {
            using (var line = new DriverLine<OnePhaseElectroMeterDriver>(399, DeviceKind.ElectroMeter))
            {
                var schedule = new LegacySchedule { DateNext = new DateTime(2026, 1, 1) };
                for (var b = 0; b < schedule.Blocks.Length; b++)
                {
                    var block = schedule.Blocks[b];
                    // Each block gets two seasons, ending at the end of March and the end of
                    // December. Slots 14 to 45 carry tariff 1 + b on the summer's first day and
                    // the winter's second day, so every block holds different data.
                    var winter = new LegacySeason { DayEnd = 31, MonthEnd = 3 };
                    var summer = new LegacySeason { DayEnd = 31, MonthEnd = 12 };
                    for (var t = 14; t < 46; t++)
                        summer.Days[0].Times[t].Tariff = winter.Days[1].Times[t].Tariff = 1 + b;
                    block.Seasons.Add(winter);
                    block.Seasons.Add(summer);
                    block.SpecialYear.Months[0].Days[0].Kind = LegacyDayKind.Holiday;
                    // The Sunday marker moves with the block (day 8 + b of month index 4), so a
                    // mixed-up block order would show in the comparison.
                    block.SpecialYear.Months[4].Days[8 + b].Kind = LegacyDayKind.Sunday;
                }

                line.Driver.NetLegacySchedule = schedule;
                var read = line.Driver.NetLegacySchedule;

                // Equals compares the whole schedule, so every block, season, tariff slot and
                // special day must survive the write and the read. The two checks after it pin one
                // value each by hand.
                Assert.True(schedule.Equals(read));
                // Block 1 wrote tariff 1 + 1 = 2 into slot 20 of its summer season's first day.
                Assert.Equal(2, read.Blocks[1].Seasons[1].Days[0].Times[20].Tariff);
                Assert.Equal(LegacyDayKind.Sunday, read.Blocks[1].SpecialYear.Months[4].Days[9].Kind);
            }
        }

        [Fact]
        public void WritesAndReadsTheDlmsTariffSchedule()
        {
            using (var line = new DriverLine<OnePhaseElectroMeterDriver>(399, DeviceKind.ElectroMeter))
            {
                var schedule = new TariffSchedule { DateNext = new DateTime(2026, 3, 29) };
                schedule.SpecialDays.Add(new TariffSepcialDay { DayId = 2, Date = new TariffDate { Year = TariffYear.Any, Month = TariffMonth.January, DayOfWeek = TariffDayOfWeek.Every, DayOfMonth = TariffDayOfMonth.DayOne } });
                foreach (var block in schedule.Blocks)
                {
                    // The active block gets shift 0 and the other block 1, which changes both the
                    // week name and the first time-zone hour, so swapped blocks would not compare
                    // equal.
                    var shift = block.Kind == TariffBlockKind.Active ? 0 : 1;
                    var week = new TariffWeek { Name = "Неделя " + shift };
                    for (var d = 0; d < week.DayId.Length; d++)
                        week.DayId[d] = d < 5 ? 1 : 2;
                    block.Weeks.Add(week);
                    block.Seasons.Add(new TariffSeason { Name = "Год", WeekName = week.Name, StartDate = TariffDate.Default });
                    for (var id = 1; id <= 2; id++)
                    {
                        var day = new TariffProfileDay { DayId = id };
                        day.TimeZones.Add(new TariffProfileDay.TimeZone { Hour = 7 + shift, Minute = 30, Tariff = 0 });
                        day.TimeZones.Add(new TariffProfileDay.TimeZone { Hour = 23, Minute = 0, Tariff = id });
                        block.Days.Add(day);
                    }
                }

                line.Driver.NetDlmsSchedule = schedule;
                var read = line.Driver.NetDlmsSchedule;

                Assert.True(schedule.Equals(read));
                Assert.Equal(7, line.Device.Parameters[497][3]); // a Sunday: TariffDayOfWeek counts Monday 1 to Sunday 7
                Assert.Equal("Неделя 1", read.Blocks[1].Weeks[0].Name);
                // The second block's first zone starts at hour 7 + 1 = 8.
                Assert.Equal(8, read.Blocks[1].Days[0].TimeZones[0].Hour);
            }
        }
    }
}
