/*
 * Covers the requests shared by the drivers built on PulsarDeviceDriver, each against a simulated
 * device on a TCP DriverLine. These are identification, clock, current and archive channels,
 * address change, journals, password and GSM modem settings. Values are seeded into or read
 * straight from the simulator, so each test checks what crossed the line. The error tests pin both
 * the exception type and the code or text carried from the device's reply, or from a missing one.
 */
using System;
using System.Linq;
using Obbelix.Connections.Model;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Drivers
{
    /// <summary>
    /// The jobs every Pulsar driver shares, through the real driver over TCP.
    /// </summary>
    [Collection(DriverCollection.Name)]
    public sealed class PulsarDriverTests
    {
        [Fact]
        public void IdentifiesTypeVersionAndSerial()
        {
            // VersionInfo sets what the simulator reports as product, hardware, software and
            // revision, which NetVersion must return in that order.
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312, version: new VersionInfo(312, 2, 14, 3)))
            {
                var info = line.Driver.NetInfo;
                Assert.Equal(312, info.LegacyTypeCode);
                Assert.Equal(PulsarDeviceDriver.GenerationType.Iot, info.Generation);
                Assert.Equal("Пульсар IoT счетчик импульсов 2K v1", info.GetComplexName());

                var version = line.Driver.NetVersion;
                Assert.Equal(new[] { 312, 2, 14, 3 }, new[] { version.Product, version.Hardware, version.Software, version.Revision });
                // The simulated device answers with its line address as its serial number.
                Assert.Equal(DriverLine<PulsarIotDeviceDriver>.Address, line.Driver.NetSerial);
            }
        }

        [Fact]
        public void OldDeviceIsIdentifiedByItsLegacyRegister()
        {
            using (var line = new DriverLine<PulsarDeviceDriver>(145, DeviceKind.Legacy))
            {
                var info = line.Driver.NetInfo;
                Assert.Equal(145, info.LegacyTypeCode);
                // Under DeviceKind.Legacy the type code 145 must still come through, and the
                // generation must be reported as Legacy.
                Assert.Equal(PulsarDeviceDriver.GenerationType.Legacy, info.Generation);
            }
        }

        [Fact]
        public void SetsAndReadsTheClock()
        {
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312))
            {
                var time = new DateTime(2025, 3, 15, 10, 20, 30);
                line.Driver.NetDateTime = time;

                // The device clock keeps running after the write, so both the simulator's clock
                // and the read-back may be up to two seconds ahead but must not be behind.
                Assert.InRange(line.Device.Clock - time, TimeSpan.Zero, TimeSpan.FromSeconds(2));
                Assert.InRange(line.Driver.NetDateTime - time, TimeSpan.Zero, TimeSpan.FromSeconds(2));
            }
        }

        [Fact]
        public void ReadsCurrentsOfSeveralChannels()
        {
            using (var line = new DriverLine<ElectroWaterMeterV16Driver>(381))
            {
                line.Device.Currents[0] = BitConverter.GetBytes(12.5f);
                line.Device.Currents[1] = BitConverter.GetBytes(0.75f);

                // The channels are requested in one call, in the reverse of their current slots.
                // The result is keyed by channel, so 12.5 from slot 0 must land on the volume
                // channel whatever the request order.
                var values = line.Driver.NetReadChannels(ElectroWaterMeterDriver.ConsumptionChannelInfo, ElectroWaterMeterDriver.VolumeChannelInfo);

                Assert.Equal(12.5f, values[ElectroWaterMeterDriver.VolumeChannelInfo]);
                Assert.Equal(0.75f, values[ElectroWaterMeterDriver.ConsumptionChannelInfo]);
            }
        }

        [Fact]
        public void ReadsChannelsAboveThirtyOne()
        {
            using (var line = new DriverLine<HeatMeterCalcDriver>(18))
            {
                var input = HeatMeterCalcDriver.ChannelsHeatInput1;
                line.Device.Currents[0] = BitConverter.GetBytes(55.5f);
                // Slot 32 lies past the first 32 current slots (0 to 31) and holds an unsigned
                // integer rather than a float, so the result's value types differ per channel.
                line.Device.Currents[32] = BitConverter.GetBytes(7u);
                line.Device.Archive(44, ArchiveType.Hour)[new DateTime(2025, 3, 1, 10, 0, 0)] = BitConverter.GetBytes(3.25f);

                var values = line.Driver.NetReadChannels(input.TotalErrorHandlingTime, input.Pipes[0].Temperature);

                Assert.Equal(new object[] { 55.5f, 7u }, new[] { values[input.Pipes[0].Temperature], values[input.TotalErrorHandlingTime] });
                // Archive channel 44 in the simulator is what ChannelImpulse.Input1 reads. A range
                // whose start and end are the same hour yields exactly one value.
                Assert.Equal(new object[] { 3.25f }, line.Driver.NetReadArchive(HeatMeterCalcDriver.ChannelImpulse.Input1, ArchiveType.Hour, new DateTime(2025, 3, 1, 10, 0, 0), new DateTime(2025, 3, 1, 10, 0, 0)));
            }
        }

        [Fact]
        public void AddressChangeMovesTheDevice()
        {
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312))
            {
                Assert.Equal(DriverLine<PulsarIotDeviceDriver>.Address, line.Driver.NetAddress);

                line.Driver.NetAddress = 777;
                // NetAddress changes the device's own address, and Driver.Address then points
                // later requests at 777. Without that, requests would still go to the old address
                // and time out as in MissingDeviceTimesOut.
                line.Driver.Address = 777;

                Assert.Equal(777u, line.Driver.NetAddress);
            }
        }

        [Fact]
        public void ReadsAnArchiveWithEmptyPeriodsAsNull()
        {
            using (var line = new DriverLine<ElectroWaterMeterV16Driver>(381))
            {
                var archive = line.Device.Archive(0, ArchiveType.Day);
                archive[new DateTime(2025, 3, 2)] = BitConverter.GetBytes(1.5f);
                archive[new DateTime(2025, 3, 4)] = BitConverter.GetBytes(2.5f);

                var values = line.Driver.NetReadArchive(ElectroWaterMeterDriver.VolumeChannelInfo, ArchiveType.Day, new DateTime(2025, 3, 1), new DateTime(2025, 3, 4));

                // Day records exist only for the 2nd and 4th, so the inclusive range from the 1st
                // to the 4th gives four values, with null for the missing days.
                Assert.Equal(new object[] { null, 1.5f, null, 2.5f }, values);
            }
        }

        [Fact]
        public void ReadsTheEventJournalAndTheParameterHistory()
        {
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312))
            {
                line.Device.AddEvent(new DateTime(2025, 1, 2, 3, 4, 5), 0x0101);
                line.Device.AddEvent(new DateTime(2025, 1, 3, 4, 5, 6), 0x0202);
                // Records a change of parameter 3 carrying the four bytes of 777. The history must
                // return that code and the raw bytes, with Uart as the source.
                line.Device.AddParameterChange(new DateTime(2025, 2, 1, 12, 0, 0), 2, 3, BitConverter.GetBytes(777u));

                // Reads from record 0, two records, in the order the events were added.
                var events = line.Driver.NetReadEventJournal(0, 2);
                Assert.Equal(new ushort[] { 0x0101, 0x0202 }, events.Select(e => e.EventCode));
                Assert.Equal(new DateTime(2025, 1, 3, 4, 5, 6), events[1].DateTime);

                var change = Assert.Single(line.Driver.NetReadParameterHistory(0, 1));
                Assert.Equal(GenericEventJournalPulsarAdapter.JournalChangeSource.Uart, change.Source);
                Assert.Equal(3, change.ParameterCode);
                Assert.Equal(777u, BitConverter.ToUInt32(change.ParameterData, 0));
            }
        }

        [Fact]
        public void SetsThePasswordOnlyWithTheCurrentOne()
        {
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312))
            {
                line.Device.Password = 1111;

                Assert.True(line.Driver.NetSetPassword(1111, 2222));
                Assert.Equal(2222u, line.Device.Password);

                // The old password is no longer current, so the request returns false and the
                // device keeps 2222.
                Assert.False(line.Driver.NetSetPassword(1111, 3333));
                Assert.Equal(2222u, line.Device.Password);
            }
        }

        /// <summary>
        /// Newer firmware adds the start delay and the transfer schedule (142 bytes instead of 132).
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WritesAndReadsTheGsmModemSettings(bool schedule)
        {
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312))
            {
                line.Driver.NetGsmModemSettings = new PulsarIotDeviceDriver.GsmModemSettings
                {
                    SimPin = "1234", PdpApn = "internet", PppUsername = "user", PppPassword = "pass",
                    ServerIp = "127.0.0.9", ServerPort = 4001, ServerId = "node7",
                    WorkPeriod = 86400, WorkInactivity = 60, WorkCycle = 3,
                    WorkDelay = schedule ? 90 : (uint?)null, TransferDays = schedule ? 0x15 : (uint?)null,
                    TransferHour = schedule ? 6 : (byte?)null, TransferMinute = schedule ? 30 : (byte?)null,
                };

                var read = line.Driver.NetGsmModemSettings;

                // Supplying WorkDelay and the transfer fields makes the driver write the 142-byte
                // layout. Leaving them null writes the 132-byte one, and reading that back gives
                // null for all four.
                Assert.Equal(schedule ? 142 : 132, line.Device.GsmSettings.Length);
                Assert.Equal(new object[] { "1234", "internet", "user", "pass", "127.0.0.9", (ushort)4001, "node7", 86400u, (ushort)60, (ushort)3 },
                    new object[] { read.SimPin, read.PdpApn, read.PppUsername, read.PppPassword, read.ServerIp, read.ServerPort, read.ServerId, read.WorkPeriod, read.WorkInactivity, read.WorkCycle });
                Assert.Equal(schedule ? new uint?[] { 90, 0x15 } : new uint?[] { null, null }, new[] { read.WorkDelay, read.TransferDays });
                Assert.Equal(schedule ? new byte?[] { 6, 30 } : new byte?[] { null, null }, new[] { read.TransferHour, read.TransferMinute });
            }
        }

        [Fact]
        public void DeviceErrorReplyBecomesTheDriversExceptionWithItsText()
        {
            using (var line = new DriverLine<MembraneGasMeterDriver>(312, DeviceKind.Legacy))
            {
                // The simulator does not know parameter 999, and its error reply with code 4
                // becomes the exception's Code with the matching text.
                var ex = Assert.Throws<PulsarDeviceProtocolException>(() => line.Driver.NetReadParameter<uint>(999));
                Assert.Equal(4, ex.Code);
                Assert.Equal("Неподдерживаемый параметр", ex.Message);

                // Under DeviceKind.Legacy the gas meter's archive request fails with code 1
                // instead.
                ex = Assert.Throws<PulsarDeviceProtocolException>(() => line.Driver.NetReadArchive(MembraneGasMeterDriver.VolumeChannelInfo, new DateTime(2025, 3, 1), new DateTime(2025, 3, 2), ArchiveType.Hour));
                Assert.Equal(1, ex.Code);
                Assert.Equal("Неподдерживаемая функция", ex.Message);
            }
        }

        [Fact]
        public void MissingDeviceTimesOut()
        {
            using (var line = new DriverLine<PulsarIotDeviceDriver>(312))
            {
                // No device answers at one past the simulator's address, so the first request
                // fails while waiting to receive.
                line.Driver.Address = DriverLine<PulsarIotDeviceDriver>.Address + 1;

                var ex = Assert.Throws<NetworkDeviceTimeoutException>(() => line.Driver.NetDateTime);
                Assert.Equal(TransferDirection.Receive, ex.Direction);
                Assert.Equal("Прибор не отвечает", ex.Message);
            }
        }
    }
}
