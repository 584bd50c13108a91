using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Xunit;

namespace Obbelix.Tests.Devices
{
    public class GsmModemConfigTests
    {
        static GsmModemConfigViewModel Connected(out int writeChanged)
        {
            var viewModel = new GsmModemConfigViewModel { WriteCommand = new AsyncCommand(() => { }) };
            int changed = 0;
            viewModel.WriteCommand.CanExecuteChanged += (s, e) => changed++;
            viewModel.SetDeviceContext(new ConnectedDeviceInfo(new VersionInfo(51, 1, 13), 1, "modem"));
            writeChanged = changed;
            return viewModel;
        }

        [Fact]
        public void ConnectingADeviceRaisesWriteCanExecuteChanged()
        {
            Connected(out int writeChanged);
            Assert.Equal(1, writeChanged);
        }
    }
}
