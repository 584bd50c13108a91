using System.Linq;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Devices
{
    [Collection(Drivers.DriverCollection.Name)]
    public class RegistryTests
    {
        [Fact]
        public void SearchFindsEveryDevice()
        {
            using (var line = new ModelLine(new SimulatedDevice(51, 51), new SimulatedDevice(88, 88), new SimulatedDevice(100, 100)))
            {
                var found = line.Search();
                Assert.Equal(new uint[] { 51, 88, 100 }, found.Select(s => ((PulsarDeviceModel)s.CreateDevice()).Address).OrderBy(a => a));
            }
        }
    }
}
