/*
 * Drives a simulated gas meter through the device model the configurator uses: it writes a value
 * typed into the parameter panel and checks that it reads back. A ModelLine wraps the
 * SimulatedDevice, and the model comes from identifying and connecting the one device the search
 * finds. Writes and reads each go out as one task built from a list of task infos, and the read
 * results arrive through ResultReceived handlers.
 */
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Devices
{
    [Collection(Drivers.DriverCollection.Name)]
    public class ConfiguratorTests
    {
        /// <summary>
        /// The configurator's write of a gas meter's channels: the value typed in the panel goes out in
        /// one task, as "Записать" sends it, and reads back (a float channel took the format's double).
        /// </summary>
        [Fact]
        public void GasMeterChannelsWrittenFromThePanelReadBack()
        {
            // Address 7, type 51, a gas meter; both temperature channels start as four zero bytes,
            // so the readback of 25 can only come from the write.
            var device = new SimulatedDevice(7, 51, new VersionInfo(51, 1, 3), DeviceKind.GasMeter);
            foreach (var channel in new[] { MembraneGasMeterDriver.GasTemperatureChannelInfo, MembraneGasMeterDriver.SubstitutionGasTemperatureChannelInfo })
                device.Currents[channel.Index] = new byte[4];
            using (var line = new ModelLine(device))
            {
                var model = (IParamProvider)line.Connect(line.Identify(line.Search()).Single().CreateDevice());
                // the gas temperature and the substitution one
                var kinds = model.ParamSet.Where(k => k.ValueKind == CurrentValueKind.ReadWrite && k.Parent.Name == "Температура газа").ToArray();
                Assert.Equal(2, kinds.Length);

                // The panel model parses "25" into a value, and that parsed value is what each
                // write task carries.
                var writes = kinds.Select(k => new WriteCurrentParamTaskInfo(k, new ParameterPanelModel(k) { ValueText = "25" }.Value)).ToArray();
                model.CreateParamTask(new TaskJobBase(), writes).Wait();
                var reads = kinds.Select(k => new ReadCurrentParamTaskInfo(k)).ToArray();
                var values = reads.Select(r => 0.0).ToArray();
                for (var i = 0; i < reads.Length; i++)
                {
                    // The for loop's i is one variable shared by every handler, so each handler
                    // needs its own copy; without it, every handler would see i equal to
                    // reads.Length and index past the array.
                    var index = i;
                    reads[i].ResultReceived += (s, t, result) => values[index] = result.Values.Single().Data.Value.Real;
                }
                model.CreateParamTask(new TaskJobBase(), reads).Wait();
                Assert.Equal(new[] { 25.0, 25.0 }, values);
            }
        }
    }
}
