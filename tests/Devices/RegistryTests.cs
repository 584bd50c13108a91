/*
 * Runs search and identification over one simulated line holding six device families. Addresses
 * must come back in line order, each device must be identified as its family's model, and each
 * connected model must offer at least one console factory.
 */
using System;
using System.Linq;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Modem4G2G;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Devices
{
    /// <summary>
    /// The device registry (005) over a line of several families: search, identification and the
    /// consoles each identified device offers.
    /// </summary>
    [Collection(Drivers.DriverCollection.Name)]
    public class RegistryTests
    {
        /// <summary>Address (= product code) and the model the registry gives it.</summary>
        static readonly (ushort Type, Type Model)[] Line =
        {
            (18, typeof(HeatMeterCalcModel)),
            (42, typeof(HTM_42_FlatUltrasonicHeatMeterModel)),
            (51, typeof(GasMeterModel)),
            (72, typeof(WHM_72_56_WaterMeterModel)),
            (88, typeof(PulseCounterModel)),
            (100, typeof(Modem4G2GModel)),
        };

        static ModelLine Start() =>
            new ModelLine(Line.Select(d => new SimulatedDevice(d.Type, d.Type, null, d.Type == 51 ? DeviceKind.GasMeter : DeviceKind.Iot)).ToArray());

        [Fact]
        public void SearchFindsEveryDevice()
        {
            using (var line = Start())
            {
                var found = line.Search();
                // Assert.Equal compares in order, so search must return the devices in line order;
                // the addresses are compared as uint.
                Assert.Equal(Line.Select(d => (uint)d.Type), found.Select(s => ((PulsarDeviceModel)s.CreateDevice()).Address));
            }
        }

        [Fact]
        public void IdentificationGivesEachFamilysModelWithItsConsoles()
        {
            using (var line = Start())
            {
                var identified = line.Identify(line.Search());

                // With ?., a device left unidentified shows as a null type in the comparison
                // instead of throwing here.
                Assert.Equal(Line.Select(d => d.Model), identified.Select(s => s?.CreateDevice().GetType()));
                Assert.Equal(Line.Select(d => (uint)d.Type), identified.Select(s => ((PulsarDeviceModel)s.CreateDevice()).Address));
                foreach (var storage in identified)
                    Assert.NotEmpty(line.Connect(storage.CreateDevice()).Factories.ToList());
            }
        }
    }
}
