/*
 * Checks two connection view models. The COM port list shows its "none" placeholder only on a
 * machine with no serial ports, and it drops an unknown port name to null. The TCP model falls
 * back to localhost:4000 on an invalid host or port.
 */
using System.IO.Ports;
using System.Linq;
using Obbelix.Connections.Wpf.Model;
using Xunit;

namespace Obbelix.Tests.Connections
{
    public class ConnectionViewModelTests
    {
        [Fact]
        public void ComPortListShowsThePlaceholderOnlyWithoutPorts()
        {
            var model = new ComPortNamesModel { EmptyItem = "none", IsAddEmptyItemIfSingle = true };
            // Which result is right depends on the machine, so both assertions are derived from
            // SerialPort.GetPortNames.
            bool noPorts = SerialPort.GetPortNames().Length == 0;

            Assert.Equal(noPorts, model.Items.Contains("none"));
            Assert.Equal(!noPorts, model.IsSelectedItemValid);
            model.SelectedItem = "COM_MISSING_42";
            Assert.Null(model.SelectedItem);
        }

        [Theory]
        [InlineData("127.0.0.5", 502, "127.0.0.5", 502)]
        [InlineData("bad host!", 0, "localhost", 4000)]
        [InlineData("", 70000, "localhost", 4000)]
        public void TcpParamsFallBackToTheDefaultsOnBadInput(string host, int port, string expectedHost, int expectedPort)
        {
            var model = new TcpClientParamsModel { HostName = host, Port = port };

            Assert.Equal(expectedHost, model.HostName);
            Assert.Equal(expectedPort, model.Port);
        }
    }
}
