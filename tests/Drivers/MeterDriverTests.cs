/*
 * Drives each Pulsar driver against a simulated device over a real TCP line, one fresh DriverLine
 * per test, disposed when its using block ends. Each test either sets raw parameters on the
 * simulator and checks what the driver reads, or writes through the driver and checks the raw
 * parameter the simulator now holds. The packed-setting tests check that a write into one field of
 * a shared byte or word keeps every other bit as the device held it. The class joins the Drivers
 * collection, so these tests run alone rather than beside the parallel ones.
 */
using System;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G;
using Obbelix.Helpers;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Drivers
{
    /// <summary>
    /// The heat calculator's databases and the gas meter's archive through the real driver over TCP.
    /// </summary>
    [Collection(DriverCollection.Name)]
    public sealed class MeterDriverTests
    {
        [Fact]
        public void WritesAndReadsAHeatCalculatorDatabase()
        {
            // Type code 327 picks the heat calculator's simulated device; the default kind and a
            // null version are passed on to SimulatedDevice.
            using (var line = new DriverLine<HeatMeterCalcDriver>(327))
            {
                // DB2 starts at 1280, its second heat input 256 further.
                var input = line.Driver.NetDataBase2.HeatInput2.Parameters;
                input.Use = HeatMeterCalcDriver.Access.Allowed;
                input.PipelineConfiguration = HeatMeterCalcDriver.PipelineConfiguration.EnergyCalculation;
                input.VolumeControlOption = HeatMeterCalcDriver.VolumeControlOption.ControlOutsideBordersAndSubstitution;
                input.Pipe2.ContractualPressure = 0.6f;

                // 1536 is the start of DB2's second heat input; the pressure written through Pipe2
                // lands 17 + 8 bytes into that block.
                Assert.Equal(0.6f, line.Device.GetParameter<float>(1536 + 17 + 8));
                // The indexed collections are zero-based, so [1] and [1] reach the same DB2 heat
                // input 2 that the named properties wrote above.
                var read = line.Driver.NetDataBases[1].HeatInputs[1].Parameters;
                Assert.Equal(HeatMeterCalcDriver.Access.Allowed, read.Use);
                Assert.Equal(HeatMeterCalcDriver.PipelineConfiguration.EnergyCalculation, read.PipelineConfiguration);
                Assert.Equal(HeatMeterCalcDriver.VolumeControlOption.ControlOutsideBordersAndSubstitution, read.VolumeControlOption);
                Assert.Equal(0.6f, read.Pipe2.ContractualPressure);
                // The first mass summand of DB2's second heat input: its density byte at 1536 + 128 + 2.
                line.Device.SetParameter<byte>(1666, 3);
                // 1666 is 1536 + 128 + 2, so the byte sits inside the heat input written above;
                // the driver reads it back as the Px summand.
                Assert.Equal(HeatMeterCalcDriver.DensitySummand.Px, line.Driver.NetDataBases[1].HeatInputs[1].Scheme.MassSummands1.Summand1.Density);

                // A value the enumeration doesn't hold is bad content, not a silent cast.
                line.Device.SetParameter<byte>(1536, 7);
                // `read` was fetched before the raw byte changed, yet the read fails, so Use goes
                // back to the device rather than returning a held value. 1536 is the heat input's
                // first byte, where Use is kept.
                var ex = Assert.Throws<NetworkDeviceBadContentException>(() => read.Use);
                // The test pins the driver's exact message text, so changing that string breaks
                // it.
                Assert.Equal("Получено не корректное значение команды использования ТВ", ex.Message);
            }
        }

        [Fact]
        public void HeatCalculatorActivationDateIsReadWholeHoursOrAsBadContentWhenBlank()
        {
            using (var line = new DriverLine<HeatMeterCalcDriver>(327))
            {
                // The three low bytes carry 3, 5 and 14; the driver reads them as 5 March at
                // 14:00, with minutes and seconds both zero.
                line.Device.SetParameter(258, 0x000E0503u); // 5 March 14:00
                // The stored value holds no year, so the expected date takes the current year.
                Assert.Equal(new DateTime(DateTime.Now.Year, 3, 5, 14, 0, 0), line.Driver.NetCommon.ActivationDateDB1);

                // A blank device holds 0, which a database read reports as a device error.
                line.Device.SetParameter(258, 0u);
                Assert.Throws<NetworkDeviceBadContentException>(() => line.Driver.NetCommon.ActivationDateDB1);
            }
        }

        [Fact]
        public void HeatMeterWritesBackPackedSettingsWithoutLosingBits()
        {
            // Type code 280 picks the heat meter.
            using (var line = new DriverLine<HeatMeterDriver>(280))
            {
                // RS-485 byte: speed 4, data bits flag (bit 4) set, stop bits flag (bit 5) clear.
                line.Device.SetParameter<byte>(0x15, 0b0001_0100);
                var rs485 = line.Driver.NetRS485Configuration;
                // From 0b0001_0100 the low bits give speed 4, bit 4 gives one data-bits flag, and
                // stop bits and parity both read 0.
                Assert.Equal(new byte[] { 4, 1, 0, 0 }, new[] { rs485.ReceiveTransmitSpeed, rs485.DataBitsCount, rs485.StopBitsCount, rs485.EvenCheck });

                rs485.StopBitsCount = 1;
                // Only bit 5 is set by the write: 0b0001_0100 becomes 0b0011_0100, so the speed
                // and data-bits flag survive.
                Assert.Equal(0b0011_0100, line.Device.GetParameter<byte>(0x15));

                line.Driver.NetLoraParameters.Keys.NetAppKey = "00112233445566778899AABBCCDDEEFF";
                // The 32 hex digits split into two 8-byte halves, each stored as a little-endian
                // ulong: bytes 00..77 become 0x7766554433221100 at 0x1103 and bytes 88..FF go to
                // 0x1102.
                Assert.Equal(0x7766554433221100UL, line.Device.GetParameter<ulong>(0x1103));
                Assert.Equal(0xFFEEDDCCBBAA9988UL, line.Device.GetParameter<ulong>(0x1102));
            }
        }

        [Fact]
        public void HeatMeterPackedSettingWriteKeepsTheSettingsNeverRead()
        {
            using (var line = new DriverLine<HeatMeterDriver>(280))
            {
                // Hourly 1440, daily 180, monthly 36, event log 100.
                line.Device.SetParameter(28, (100UL << 48) | (36UL << 32) | (180UL << 16) | 1440UL);
                line.Driver.NetArchivingDepthInfo.DailyArchiveDepth = 60;
                // The four depths share one ulong in 16-bit fields: hourly bits 0–15, daily 16–31,
                // monthly 32–47, event log 48–63. Writing daily 60 replaces only bits 16–31, so
                // the untouched values come from the device.
                Assert.Equal((100UL << 48) | (36UL << 32) | (60UL << 16) | 1440UL, line.Device.GetParameter<ulong>(28));

                // English, model 2, energy unit 3, power unit 4; the language is set back to Russian (0).
                line.Device.SetParameter<short>(26, 0x4309);
                line.Driver.NetDisplayConfiguration.NetLanguage = HeatMeterDriver.DisplayConfiguration.Language.Russian;
                // 0x4309 becomes 0x4308: only bit 0, the language, changes from 1 to 0.
                Assert.Equal(0x4308, line.Device.GetParameter<short>(26));
            }
        }

        [Fact]
        public void ModemRs485WriteKeepsTheOtherSettings()
        {
            using (var line = new DriverLine<Modem4G2GDriver>(100))
            {
                // 9600 baud, 8 data bits, 1 stop bit, odd parity.
                line.Device.SetParameter<byte>(241, 0x93);
                line.Driver.NetRs485BaudRate = BaudRates.B19200;
                // The baud write changes the low nibble from 3 to 4, and the upper bits of 0x93
                // stay as they were.
                Assert.Equal(0x94, line.Device.GetParameter<byte>(241));
                line.Driver.NetRs485Parity = Parities.Even;
                // Parity lives in bits 7–6: 0x94 (10 there) becomes 0x54 (01 there), and the baud
                // nibble 4 stays.
                Assert.Equal(0x54, line.Device.GetParameter<byte>(241));
            }
        }

        [Fact]
        public void MBusHeatMeterReadsItsUartCode()
        {
            using (var line = new DriverLine<GenericHeatMeterDriver>(50))
            {
                line.Device.SetParameter<byte>(240, 0x42);
                // The raw byte at 240 is read straight as a UART configuration code.
                Assert.Equal(GenericHeatMeterDriver.UartConfigurations.E1_2400, line.Driver.NetUartConfig);
            }
        }

        [Fact]
        public void HouseHeatMeterEventLogDepthWriteKeepsTheArchiveDepths()
        {
            using (var line = new DriverLine<GenericHouseHeatMeterDriver>(50))
            {
                // Hourly 1440, daily 180, monthly 36, event log 100; the depths were never read.
                line.Device.SetParameter(130, (100UL << 48) | (36UL << 32) | (180UL << 16) | 1440UL);
                line.Driver.NetArchivingDepthInfo.EventLogDepth = 200;
                // Same four-field layout as the heat meter's, but at parameter 130. Only bits
                // 48–63 go from 100 to 200.
                Assert.Equal((200UL << 48) | (36UL << 32) | (180UL << 16) | 1440UL, line.Device.GetParameter<ulong>(130));
            }
        }

        [Fact]
        public void ReadsTheGasMeterArchiveWithRecordTimes()
        {
            using (var line = new DriverLine<MembraneGasMeterDriver>(447, DeviceKind.GasMeter))
            {
                // Values go into the simulator's hourly archive as raw float bytes, keyed by
                // record time.
                var archive = line.Device.Archive(MembraneGasMeterDriver.VolumeChannelInfo.Index, ArchiveType.Hour);
                archive[new DateTime(2025, 3, 1, 11, 0, 0)] = BitConverter.GetBytes(10.25f);
                archive[new DateTime(2025, 3, 1, 12, 40, 0)] = BitConverter.GetBytes(11.5f);

                var values = line.Driver.NetReadArchive(MembraneGasMeterDriver.VolumeChannelInfo, new DateTime(2025, 3, 1, 10, 0, 0), new DateTime(2025, 3, 1, 13, 0, 0), ArchiveType.Hour);

                // The 10:00–13:00 request yields four entries. Slots with no stored record come
                // back with a null value.
                Assert.Equal(4, values.Count);
                Assert.Equal(Tuple.Create(new DateTime(2025, 3, 1, 10, 0, 0), (object)null), values[0]);
                Assert.Equal(Tuple.Create(new DateTime(2025, 3, 1, 11, 0, 0), (object)10.25f), values[1]);
                // The 12:40 record keeps its own time rather than being rounded to the 12:00 slot.
                Assert.Equal(Tuple.Create(new DateTime(2025, 3, 1, 12, 40, 0), (object)11.5f), values[2]);
                Assert.Null(values[3].Item2);
            }
        }
    }
}
