/*
 * Checks the names and formats the water and gas meter models give to the bits the devices report,
 * and checks that a gas meter's day and month archives each read back on their own timestamp. Each
 * test builds a SimulatedDevice with a chosen address, type and kind, then identifies it through a
 * ModelLine. Archive reads need a connected model; the other tests only use the identified one.
 * Error events come from the model's non-public GetEvents, found by reflection and kept only where
 * the high byte of the start code is 0xF8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Devices
{
    /// <summary>Names the water and gas meter models give to the bits the device reports.</summary>
    [Collection(Drivers.DriverCollection.Name)]
    public class MeterModelTests
    {
        /// <summary>
        /// The line is disposed once the model is created, so the model is only good for what needs
        /// no connection.
        /// </summary>
        static BaseDeviceModel Identified(SimulatedDevice device)
        {
            using (var line = new ModelLine(device))
                return line.Identify(line.Search()).Single().CreateDevice();
        }

        /// <summary>The error events (0xF8xx) the event journal console is given.</summary>
        static IEnumerable<EventModel> ErrorEvents(SimulatedDevice device) =>
            ((List<EventModel>)typeof(PulsarDeviceModel).GetMethod("GetEvents", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Identified(device), null)).Where(e => e.StartCode >> 8 == 0xF8);

        [Fact]
        public void Whm89NamesEachErrorEventOnItsBit()
        {
            // The number printed is the start code minus 0xF800, so 0xF81F shows as "31 Вскрытие
            // корпуса"; bits 8, 11, 12 and 15 to 30 must have no event.
            Assert.Equal(new[] { "0 Сброс", "1 Внутренняя память", "2 Внешняя память", "3 Батарея питания разрядилась",
                    "4 Неисправность часового кварца", "5 Неисправность RF трансивера", "6 Магнит", "7 Реверсивный поток воды",
                    "9 Низкий расход", "10 Высокий расход", "13 Дроссель 1", "14 Дроссель 2", "31 Вскрытие корпуса" },
                ErrorEvents(new SimulatedDevice(89, 89)).Select(e => $"{e.StartCode - 0xF800} {e.Name}"));
        }

        [Fact]
        public void LegacyFlatHeatMeterNamesEachErrorEventOnItsOwnBit()
        {
            var errors = ErrorEvents(new SimulatedDevice(15, 15, new VersionInfo(15, 1, 1, 0, 10))).Select(e => e.StartCode).ToList();
            // Distinct keeps the first of each code in order, so it equals the list only if no
            // start code repeats.
            Assert.Equal(errors.Distinct(), errors);
        }

        [Fact]
        public void WaterMeterOnMBusOffersItsMBusAddress()
        {
            var device = new SimulatedDevice(72, 72);
            device.SetParameter<byte>(240, 0x42); // 2400 8E1
            // The model should offer the M-Bus address parameter once parameter 240 holds 0x42.
            var model = (IParamProvider)Identified(device);
            Assert.Contains(model.ParamSet, p => p.Parent.Name == "Сетевой адрес M-bus");
        }

        [Fact]
        public void GasMeterNamesSettingsChangeBit31()
        {
            var model = (PulsarDeviceModel)Identified(new SimulatedDevice(51, 51, new VersionInfo(51, 1, 3), DeviceKind.GasMeter));
            var format = model.ParamSet.First(p => p.Parent.Name == "Изменения настроек").Parent.Format;
            // 0x80000000 sets bit 31 alone, so the text checked is that bit's name only.
            Assert.Equal("закрытие клапана - вскрытие корпуса", format.ToString(ValueData.FromUnsigned(0x80000000)));
        }

        [Fact]
        public void GasMeterReadsDayAndMonthArchivesOfOneBatchEachByItsType()
        {
            var device = new SimulatedDevice(7, 51, new VersionInfo(51, 1, 3), DeviceKind.GasMeter);
            var channel = MembraneGasMeterDriver.VolumeChannelInfo.Index;
            // One day record on 2 March and one month record on 1 March, both as floats on the
            // standard volume channel.
            device.Archive(channel, ArchiveType.Day)[new DateTime(2025, 3, 2)] = BitConverter.GetBytes(1.5f);
            device.Archive(channel, ArchiveType.Month)[new DateTime(2025, 3, 1)] = BitConverter.GetBytes(30f);
            using (var line = new ModelLine(device))
            {
                var model = (IParamProvider)line.Connect(line.Identify(line.Search()).Single().CreateDevice());
                var kinds = model.ParamSet.Where(k => k.Parent.Name == "Объем стандартный").ToArray();
                var day = new ReadArchiveParamTaskInfo(kinds.Single(k => k.ValueKind == ArchiveValueKind.Day1), new DateTime(2025, 3, 1), new DateTime(2025, 3, 3));
                // The month range from 1 February to 1 April covers three month marks, but only
                // the 1 March one holds a record.
                var month = new ReadArchiveParamTaskInfo(kinds.Single(k => k.ValueKind == ArchiveValueKind.Month1), new DateTime(2025, 2, 1), new DateTime(2025, 4, 1));
                var values = new List<(ParamTaskInfo, DateTime?, double)>();
                foreach (var task in new[] { day, month })
                    task.ResultReceived += (s, t, result) => values.AddRange(result.Values.Where(v => v.Data != null).Select(v => (t, v.Timestamp, v.Data.Value.Real)));
                model.CreateParamTask(new TaskJobBase(), day, month).Wait();
                // The day value comes before the month value, the same order the two tasks are
                // passed in.
                Assert.Equal(new (ParamTaskInfo, DateTime?, double)[] { (day, new DateTime(2025, 3, 2), 1.5), (month, new DateTime(2025, 3, 1), 30) }, values);
            }
        }
    }
}
