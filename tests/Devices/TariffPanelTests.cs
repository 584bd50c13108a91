using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy;
using Xunit;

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

            block.SortPages();

            Assert.Equal(new[] { 3, 6, 12 }, block.SourceBlock.Seasons.Select(s => s.MonthEnd));
            Assert.Equal(block.SourceBlock.Seasons, block.Pages.Skip(1).Select(p => (SeasonDaysModel)p.Context));
        }
    }
}
