using System;
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Helpers;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Drivers
{
    /// <summary>
    /// The driver tests hold TCP lines with fixed read timeouts: they run by themselves, after the
    /// tests that run in parallel, so neither side's timing is upset by the other.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class DriverCollection
    {
        public const string Name = "Drivers";
    }

    /// <summary>
    /// One simulated device on 127.0.0.1 and a driver talking to it over TCP, as the program
    /// joins them: TCP connection, packet service, driver.
    /// </summary>
    sealed class DriverLine<TDriver> : IDisposable where TDriver : PulsarDeviceDriver, new()
    {
        public const uint Address = 10203040;

        readonly DeviceSimulator simulator;
        readonly TcpClientConnection connection;

        public DriverLine(ushort type, DeviceKind kind = DeviceKind.Iot, VersionInfo version = null)
        {
            Device = new SimulatedDevice(Address, type, version, kind);
            simulator = new DeviceSimulator(0, Device);
            simulator.Start();
            connection = new TcpClientConnection { HostName = "127.0.0.1", Port = simulator.Port };
            connection.Stream.ReadTimeout = 300;
            Assert.True(connection.Connect());
            var service = ConnectionPacketServiceFactory.Create(connection);
            service.RepeatCount = 1;
            Driver = new TDriver { Connection = connection.AppendService(service), Address = Address };
        }

        public SimulatedDevice Device { get; }

        public TDriver Driver { get; }

        public void Dispose()
        {
            connection.Dispose();
            simulator.Dispose();
        }
    }
}
