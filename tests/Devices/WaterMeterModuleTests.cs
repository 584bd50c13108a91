/*
 * Drives a water-meter module model end to end against the device simulator, finding, identifying
 * and connecting it through ModelLine. The errors dashboard's only action must then clear the
 * error register on the device. The collection attribute keeps it with the driver tests so xUnit
 * does not run them in parallel.
 */
using System.Linq;
using System.Threading;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Dashboards;
using Obbelix.Helpers.Commands;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Devices
{
    [Collection(Drivers.DriverCollection.Name)]
    public class WaterMeterModuleTests
    {
        [Fact]
        public void ErrorsResetClearsTheOutputErrorsTheDashboardReads()
        {
            var device = new SimulatedDevice(33, 33);
            device.SetParameter<ushort>(8, 0x12);
            device.SetParameter<ushort>(9, 0x18);
            using (var line = new ModelLine(device))
            {
                var model = (WaterMeterModuleModel)line.Connect(line.Identify(line.Search()).Single().CreateDevice());
                var reset = (AsyncCommand)new ErrorsInfoDashboard(model).Actions.Single().Command;
                reset.Execute(null);
                // The command runs asynchronously, so the test polls IsBusy for up to five seconds
                // before checking that register 9 was zeroed.
                Assert.True(SpinWait.SpinUntil(() => !reset.IsBusy, 5000));
                Assert.Equal(0, device.GetParameter<ushort>(9));
            }
        }
    }
}
