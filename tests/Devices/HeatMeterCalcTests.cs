/*
 * Tests the heat calculator models. Each heat input keeps its own pipeline configuration and
 * formula, and copying a database leaves the target's activation date separate. Database settings
 * survive a save to XML and a load back, and the configurator console reads and writes a simulated
 * device over a model line. Console builds the real console object by reflection, so its private
 * ReadDevice and WriteDevice back the commands, and Read waits for a read to finish. The driver
 * collection keeps these tests from running in parallel with the other driver tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc.Tools;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Stubs.DeviceSimulator;
using Xunit;

namespace Obbelix.Tests.Devices
{
    [Collection(Drivers.DriverCollection.Name)]
    public class HeatMeterCalcTests
    {
        const HeatMeterCalcDriver.PressureUnit Unit = HeatMeterCalcDriver.PressureUnit.MegaPascal;

        /// <summary>The configuration and formula that the database write sends for a heat input.</summary>
        static (int, int) Written(HeatInputModel input)
        {
            var pipeline = input.SelectedMeasurementScheme.SelectedPipelineConfiguration;
            return (pipeline.DriverValue, pipeline.SelectedHeatCalculationFormula.DriverValue);
        }

        /// <summary>
        /// configuration is 1-based and formula is a 0-based list index. E.g. Choose(input, 2, 3)
        /// takes PipelineConfigurations[1] and HeatCalculationFormulas[3], and Written then gives
        /// (2, 3).
        /// </summary>
        static void Choose(HeatInputModel input, int configuration, int formula)
        {
            var scheme = input.SelectedMeasurementScheme;
            scheme.SelectedPipelineConfiguration = scheme.PipelineConfigurations[configuration - 1];
            scheme.SelectedPipelineConfiguration.SelectedHeatCalculationFormula = scheme.SelectedPipelineConfiguration.HeatCalculationFormulas[formula];
        }

        [Fact]
        public void EachHeatInputKeepsItsOwnPipelineConfigurationAndFormula()
        {
            var db1 = new DatabaseModel("База данных 1", Unit);
            var db2 = new DatabaseModel("База данных 2", Unit);
            // Different choices on two inputs of one database and on another database would clash
            // if the inputs shared configuration objects; each pair must read back as it was set.
            Choose(db1.HeatInputs[0], 2, 3);
            Choose(db1.HeatInputs[1], 2, 1);
            Choose(db2.HeatInputs[0], 1, 2);

            Assert.Equal((2, 3), Written(db1.HeatInputs[0]));
            Assert.Equal((2, 1), Written(db1.HeatInputs[1]));
            Assert.Equal((1, 2), Written(db2.HeatInputs[0]));
        }

        [Fact]
        public void DatabaseCopyKeepsTheTargetsOwnActivationDate()
        {
            var db1 = new DatabaseModel("База данных 1", Unit);
            var db2 = new DatabaseModel("База данных 2", Unit);
            db1.ActivationDate.ActivationHour = 5;
            // CopyTo copies values and not the ActivationDate object. Setting 7 on the target
            // afterwards leaves the source at 5, while the months still agree.
            db1.CopyTo(db2);
            db2.ActivationDate.ActivationHour = 7;

            Assert.Equal(5, db1.ActivationDate.ActivationHour);
            Assert.Equal(7, db2.ActivationDate.ActivationHour);
            Assert.Equal(db1.ActivationDate.ActivationMonth, db2.ActivationDate.ActivationMonth);
        }

        [Fact]
        public void DatabaseConfigurationComesBackFromXml()
        {
            using (var line = new ModelLine(new SimulatedDevice(1800, 18)))
            {
                // Single requires that identification finds exactly one device; Connect returns
                // the connected model the configurators are built on.
                var model = (HeatMeterCalcModel)line.Connect(line.Identify(line.Search()).Single().CreateDevice());
                var saved = new DataBaseConfiguratorViewModel(model, Unit);
                var input = saved.Databases[1].HeatInputs[0];
                // Values go in as the strings the view would hold, spread over the second
                // database, several pipes and sensors, so a load has to restore more than
                // defaults.
                input.AdditionalParameter.ContractualColdWaterTemperature.Value = 12.5.ToString();
                // None + 1 and X10Dot1 + 1 are the members after the named ones, so the value
                // differs from them.
                input.AdditionalParameter.VolumeControlOption.Value = HeatMeterCalcDriver.VolumeControlOption.None + 1;
                input.Pipes[2].PressureSensor.ContractualPressure.Value = 0.6.ToString();
                input.Pipes[2].PressureSensor.NumberPressureSensorConnector.Value = HeatMeterCalcDriver.PressureSensorConnector.X10Dot1 + 1;
                input.Pipes[1].TemperatureSensor.ContractualTemperature.Value = 70.ToString();
                input.Pipes[0].VolumeSensor.MaximumExpense.Value = 30.ToString();
                Choose(input, 2, 3);
                saved.UseSelector.IsAutoMode = true;
                var document = new XmlDocument();
                saved.SaveToXmlDocument(document);

                // A fresh configurator on the same model reads the document, and
                // LoadFromXmlDocument returns the loaded view model.
                var loaded = (DataBaseConfiguratorViewModel)new DataBaseConfiguratorViewModel(model, Unit).LoadFromXmlDocument(document);
                var back = loaded.Databases[1].HeatInputs[0];
                // Numbers come back as text with two decimals, e.g. 12.5 as 12.50 with the current
                // culture's decimal sign. The pressure is compared with the text as it was saved
                // instead.
                Assert.Equal(12.5.ToString("F2"), back.AdditionalParameter.ContractualColdWaterTemperature.Value);
                Assert.Equal(HeatMeterCalcDriver.VolumeControlOption.None + 1, back.AdditionalParameter.VolumeControlOption.Value);
                Assert.Equal(input.Pipes[2].PressureSensor.ContractualPressure.Value, back.Pipes[2].PressureSensor.ContractualPressure.Value);
                Assert.Equal(HeatMeterCalcDriver.PressureSensorConnector.X10Dot1 + 1, back.Pipes[2].PressureSensor.NumberPressureSensorConnector.Value);
                Assert.Equal(70.ToString("F2"), back.Pipes[1].TemperatureSensor.ContractualTemperature.Value);
                Assert.Equal(30.ToString("F2"), back.Pipes[0].VolumeSensor.MaximumExpense.Value);
                Assert.Equal((2, 3), Written(back));
                // The untouched first database must still give configuration 1 and formula 0, so
                // values loaded for one input do not spill into another.
                Assert.Equal((1, 0), Written(loaded.Databases[0].HeatInputs[0]));
                Assert.True(loaded.UseSelector.IsAutoMode);
            }
        }

        /// <summary>
        /// The database configurator console of a heat calculator on the line, joined to its models as
        /// its constructor joins them, without its WPF view; its Read and Write commands run its own
        /// ReadDevice and WriteDevice. The databases' activation dates: 5 March 14:00.
        /// </summary>
        static DataBaseConfiguratorViewModel Console(ModelLine line, SimulatedDevice device)
        {
            device.SetParameter(258, 0x000E0503u);
            device.SetParameter(259, 0x000E0503u);
            var model = (HeatMeterCalcModel)line.Connect(line.Identify(line.Search()).Single().CreateDevice());
            var type = typeof(HeatMeterCalcModel.DataBaseConfiguratorConsole);
            // GetUninitializedObject runs no constructor, so every field except the two set below
            // stays at its default. If ReadDevice or WriteDevice use any other field, these tests
            // break.
            var console = RuntimeHelpers.GetUninitializedObject(type);
            var viewModel = new DataBaseConfiguratorViewModel(model, Unit);
            type.GetField("model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(console, model);
            type.GetField("viewModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(console, viewModel);
            // Binds a private parameterless method of the console to an AsyncCommand;
            // CreateDelegate<Action> throws if that method's signature does not match Action.
            AsyncCommand command(string name) => new AsyncCommand(type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate<Action>(console));
            viewModel.ReadCommand = command("ReadDevice");
            viewModel.WriteCommand = command("WriteDevice");
            return viewModel;
        }

        static void Read(DataBaseConfiguratorViewModel viewModel)
        {
            viewModel.ReadCommand.Execute(null);
            // The read runs asynchronously, so the progress is polled for at most 10 seconds; a
            // read that never completes fails the assertion instead of hanging the run.
            Assert.True(SpinWait.SpinUntil(() => viewModel.ReadProgress.Progress == viewModel.ReadProgress.Maximum, 10000));
        }

        [Fact]
        public void DatabaseReadInAutomaticModeChoosesNoDatabaseByHand()
        {
            var device = new SimulatedDevice(1800, 18);
            device.SetParameter(257, (byte)1); // database 1 active, automatic change by date
            using (var line = new ModelLine(device))
            {
                var viewModel = Console(line, device);
                Read(viewModel);
                // Automatic mode must leave both manual database choices off, while the active
                // flag of database 1 still comes from the device.
                Assert.True(viewModel.UseSelector.IsAutoMode);
                Assert.False(viewModel.UseSelector.IsActivateFirstDataBase);
                Assert.False(viewModel.UseSelector.IsActivateSecondDataBase);
                Assert.True(viewModel.Databases[0].IsActive);
            }
        }

        [Fact]
        public void PulseWeightReadAndTypedAsShownIsWrittenUnderRussianCulture()
        {
            var device = new SimulatedDevice(1800, 18);
            device.SetParameter(386, 0.01f); // pulse input 1's weight
            var culture = CultureInfo.CurrentCulture;
            // Under ru-RU the decimal separator is a comma, yet the value shows as "0.010000" with
            // a point. Writing that text back must still store 0.02f, so parsing has to agree with
            // the display format.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                using (var line = new ModelLine(device))
                {
                    var viewModel = Console(line, device);
                    Read(viewModel);
                    var weight = viewModel.ImpulseInputs.ImpulseInputChannels[0].Weight;
                    Assert.Equal("0.010000", weight.Value);
                    weight.Value = "0.020000"; // the shown text, edited
                    viewModel.WriteCommand.Execute(null);
                    // The write has no awaitable result here, so IsBusy is polled for at most 10
                    // seconds before the parameter is read from the simulated device.
                    Assert.True(SpinWait.SpinUntil(() => !((AsyncCommand)viewModel.WriteCommand).IsBusy, 10000));
                    Assert.Equal(0.02f, device.GetParameter<float>(386));
                }
            }
            finally
            {
                // The culture is restored even after a failure, so it does not carry over to later
                // code on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ActivationDayStaysOneTheChosenMonthHas()
        {
            var date = new DatabaseModel("База данных 1", Unit).ActivationDate;
            // Parse takes day 31 and hour 5 from 31 January.
            date.Parse(new DateTime(2023, 1, 31, 5, 0, 0));

            // The month name for February, month 2 in the assertion: the day must clamp to 28.
            // ToDateTime builds the date in the current year with the parsed hour.
            date.ActivationMonth = "Февраль";
            Assert.Equal(28, date.ActivationDay);
            Assert.Equal(new DateTime(DateTime.Now.Year, 2, 28, 5, 0, 0), date.ToDateTime());
        }

        [Fact]
        public void HexFormatReadsBackWhatItWrites()
        {
            // One value written with decimal digits only and one with a hex letter; each is
            // formatted by Rank8 and must parse back to the same number.
            foreach (ulong value in new ulong[] { 0x14, 0x1A })
            {
                Assert.True(HexadecimalValueFormat.Rank8.FromString(HexadecimalValueFormat.Rank8.ToString(ValueData.FromUnsigned(value)), out var back));
                Assert.Equal(value, back.Unsigned);
            }
        }

        [Fact]
        public void CardArchiveReadsErrorsAndWorkTimeOfBothInputsAsCounts()
        {
            var file = new List<byte> { 1, 2, 3, 4, 1, 0, 0 };
            // value appends one field: its length as a 4-byte Int32 from BitConverter, then its
            // bytes, then two zero bytes.
            void value(params byte[] data) => file.AddRange(BitConverter.GetBytes(data.Length).Concat(data).Concat(new byte[2]));
            value(1, 0);
            // Stored low byte first and read back as Address 0x1234.
            value(0x34, 0x12);
            value(24, 5, 17, 10, 0, 0);
            value(new byte[8]);
            // A record is a zero byte followed by 47 four-byte values. Indexes 15 and 31 hold the
            // unsigned 3600 and every other index holds the float 1.5, so the assertions show
            // those two slots read as counts and a neighbour such as 16 as a float.
            var record = new byte[] { 0 }.Concat(Enumerable.Range(0, 47).SelectMany(i => i == 15 || i == 31 ? BitConverter.GetBytes(3600u) : BitConverter.GetBytes(1.5f))).ToArray();
            for (int block = 0; block < 3; block++)
                value(record);
            // The temporary file is deleted in finally, even when reading fails.
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, file.ToArray());
                var archive = new Archive(4, 1, 47);
                archive.Read(path);

                var parameters = archive.HourRecords.Single().Parameters;
                Assert.Equal(0x1234, archive.Address);
                Assert.Equal(3600u, parameters[15]);
                Assert.Equal(3600u, parameters[31]);
                Assert.Equal(1.5f, parameters[16]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
