/*
 * Checks two tariff-panel view models without a device. When its seasons are sorted, the legacy
 * block must keep its season pages in step with them. When a day profile that a week slot points
 * to is removed, the DLMS block must move that slot to another day.
 */
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy;
using Xunit;
using Dlms = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.DLMS;

namespace Obbelix.Tests.Devices
{
    public class TariffPanelTests
    {
        [Fact]
        public void SortingTheSeasonsMovesTheirPagesWithThem()
        {
            var block = new TariffPanelModel().Blocks[0];
            foreach (var month in new[] { 12, 3, 6 })
                block.SourceBlock.Seasons.Add(new SeasonDaysModel { DayEnd = 28, MonthEnd = month });

            // SortPages orders the seasons by end month, so 12, 3, 6 becomes 3, 6, 12, and each
            // season's page must move along with it.
            block.SortPages();

            Assert.Equal(new[] { 3, 6, 12 }, block.SourceBlock.Seasons.Select(s => s.MonthEnd));
            // Skip(1) leaves out the block's first page, which is not a season page; the remaining
            // pages must hold the same season objects in the sorted order.
            Assert.Equal(block.SourceBlock.Seasons, block.Pages.Skip(1).Select(p => (SeasonDaysModel)p.Context));
        }

        [Fact]
        public void RemovingADayProfileMovesItsWeekSlotsToTheNextDay()
        {
            var block = new Dlms.TariffPanelModel().Blocks[0];
            for (int i = 0; i < 3; i++)
                block.AddDay.Execute(null);
            block.AddWeek.Execute(null);
            var week = block.Weeks.Single();
            var days = block.Days.ToArray();
            week.Days[0].Value = days[1];

            // days[1] sits between the other two days, so its slot is expected to go to days[2],
            // the next one. The untouched slots stay on days[0], where the new week placed them.
            days[1].Remove.Execute(null);

            Assert.Equal(days[2], week.Days[0].Value);
            Assert.All(week.Days.Skip(1), d => Assert.Equal(days[0], d.Value));
        }
    }
}
