/*
 * Reads and writes the heat meter calculator's two databases, together with the common settings
 * that go with them: activation dates, the active database choice, sensor limits and pulse
 * weights, the pulse inputs, and each heat input's parameters, pipes and user formulas. A read
 * collects every device value inside the connection task and queues closures that copy those
 * values into the view models. The closures run only after the whole read has succeeded. A write
 * works the other way round. It takes the values from the view models first and queues closures
 * over a driver. Those closures are then replayed in order against one driver inside a privileged
 * connection task, and each one advances the write progress by a step. The heat input and scheme
 * helpers only add to these queues, so the order in which they are called is the order in which
 * values are applied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed partial class HeatMeterCalcModel
    {
        public sealed partial class DataBaseConfiguratorConsole
        {
            /// <summary>
            /// Reads both databases, the active database choice, sensors and pulse inputs. The
            /// device is read inside the connection task; the view models are filled afterwards
            /// from the collected values.
            /// </summary>
            private async void ReadDevice()
            {
                // Progress starts at zero and jumps to its maximum only after every queued value
                // has been applied; nothing advances it in between.
                viewModel.IsBusyByReading = true;
                viewModel.ReadProgress.Progress = 0;
                // Closures that fill the view models. They are queued during the read and run
                // afterwards in queue order, so a read that stops part way leaves the view models
                // untouched.
                var apply = new List<Action>();
                // Set only as the last step of the connection task, after every device value was
                // collected; it is the gate for running the queued closures.
                bool success = false;
                await model.CreateConnectionTask(() =>
                {
                    Log.Message("Чтение баз данных устройства «{0}»...", LoggerLevel.Progress, model);
                    // One driver serves every read in this task. Index 0 of the database and date
                    // arrays is database 1 and index 1 is database 2, matching the order of
                    // viewModel.Databases.
                    var driver = model.CreateDriver();
                    var common = driver.NetCommon;
                    var databases = new[] { driver.NetDataBase1, driver.NetDataBase2 };
                    var dates = new[] { common.ActivationDateDB1, common.ActivationDateDB2 };
                    for (int d = 0; d < databases.Length; d++)
                    {
                        // Locals declared inside the loop body give each closure its own database
                        // and date; the closures never see d itself.
                        var target = viewModel.Databases[d];
                        var date = dates[d];
                        apply.Add(() => target.ActivationDate.Parse(date));
                        for (int h = 0; h < target.HeatInputs.Length; h++)
                        {
                            // The heat input helper must be called before the scheme helper. Its
                            // queued closure sets SelectedMeasurementScheme, which the scheme
                            // closure reads when it runs later.
                            ReadHeatInput(databases[d].HeatInputs[h].Parameters, target.HeatInputs[h], apply);
                            ReadScheme(databases[d].HeatInputs[h].Scheme, target.HeatInputs[h], apply);
                        }
                    }

                    // Only the raw device values are captured here; they become radio and IsActive
                    // flags in the queued closure, after the connection task.
                    var active = common.NumberActiveDatabase;
                    // Any nonzero byte counts as automatic mode; the write side stores exactly 1
                    // or 0.
                    var auto = common.AutomaticDatabaseChangeByDate != 0;
                    apply.Add(() =>
                    {
                        // The three choices are one radio group: in automatic mode neither database
                        // is chosen by hand (the active one is marked on the database itself).
                        viewModel.UseSelector.IsAutoMode = auto;
                        viewModel.UseSelector.IsActivateFirstDataBase = !auto && active == HeatMeterCalcDriver.Db.Db1;
                        viewModel.UseSelector.IsActivateSecondDataBase = !auto && active == HeatMeterCalcDriver.Db.Db2;
                        // Unlike the radio flags, IsActive follows the device's active number even
                        // in automatic mode.
                        viewModel.Databases[0].IsActive = active == HeatMeterCalcDriver.Db.Db1;
                        viewModel.Databases[1].IsActive = active == HeatMeterCalcDriver.Db.Db2;
                    });

                    // Six pressure limits and six volume pulse weights in sensor order. Only as
                    // many are applied as the view model has rows, e.g. with four limit rows the
                    // last two values are dropped.
                    var limits = new[] { common.UpperLimits.PressureSensor1, common.UpperLimits.PressureSensor2, common.UpperLimits.PressureSensor3, common.UpperLimits.PressureSensor4, common.UpperLimits.PressureSensor5, common.UpperLimits.PressureSensor6 };
                    var weights = new[] { common.PulseWeights.VolumeFlowSensor1, common.PulseWeights.VolumeFlowSensor2, common.PulseWeights.VolumeFlowSensor3, common.PulseWeights.VolumeFlowSensor4, common.PulseWeights.VolumeFlowSensor5, common.PulseWeights.VolumeFlowSensor6 };
                    var sensorType = common.TypeThermalSensors;
                    var sensors = viewModel.Sensors;
                    apply.Add(() =>
                    {
                        for (int i = 0; i < limits.Length && i < sensors.PressureSensor.PressureUpperLimits.Count; i++)
                            sensors.PressureSensor.PressureUpperLimits[i].PressureUpperLimit = Text(limits[i]);
                        for (int i = 0; i < weights.Length && i < sensors.VolumeSensor.VolumeWeightImpulses.Count; i++)
                            sensors.VolumeSensor.VolumeWeightImpulses[i].Value = Text(weights[i]);
                        sensors.TemperatureSensor.TypeTemperatureSensor.Value = sensorType;
                    });

                    var inputs = new[] { common.PulseInput1, common.PulseInput2, common.PulseInput3 };
                    // Pulse inputs are paired by index with the view model channels; if the view
                    // model has fewer than three channels, the extra inputs are skipped.
                    for (int i = 0; i < inputs.Length && i < viewModel.ImpulseInputs.ImpulseInputChannels.Count; i++)
                    {
                        var channel = viewModel.ImpulseInputs.ImpulseInputChannels[i];
                        var weight = inputs[i].PulseWeight;
                        var time = inputs[i].TimeMeasuring;
                        var mode = inputs[i].SettingMode;
                        apply.Add(() =>
                        {
                            channel.Weight.Value = weight.ToString(CultureInfo.InvariantCulture);
                            channel.Time.Value = time.ToString(CultureInfo.CurrentCulture);
                            channel.Mode.Value = mode;
                        });
                    }

                    Log.Message("Базы данных успешно прочитаны", LoggerLevel.Success);
                    // Reached only when every device read above has returned; this flag is what
                    // lets the queued closures run.
                    success = true;
                }, viewModel.TaskJob = new TaskJobVisual(new IconicHeader("Чтение баз данных"), 1));

                // The busy state and the command are released whether or not the read succeeded.
                viewModel.IsBusyByReading = false;
                viewModel.ReadCommand.AsyncFinalize();
                if (success)
                {
                    // Runs in queue order: each database's date, heat inputs and schemes, then the
                    // active choice, the sensors and the pulse inputs.
                    foreach (var action in apply)
                    {
                        action();
                    }
                    viewModel.ReadProgress.Progress = viewModel.ReadProgress.Maximum;
                }
            }

            /// <summary>
            /// Writes both databases, the active database choice, sensors and pulse inputs, taking
            /// the values from the view models before the connection task starts.
            /// </summary>
            private async void WriteDevice()
            {
                // Write progress counts queued closures, so its maximum is set only once the queue
                // is complete.
                viewModel.IsBusyByWriting = true;
                viewModel.WriteProgress.Progress = 0;
                // Each entry writes one block of values through the driver it is given. The values
                // are taken from the view models here, before the connection task starts.
                var writes = new List<Action<HeatMeterCalcDriver>>();

                for (int d = 0; d < viewModel.Databases.Length; d++)
                {
                    var source = viewModel.Databases[d];
                    // Copy of d for the closures. A for loop variable is shared by all iterations,
                    // so capturing d directly would make every closure see d equal to the database
                    // count.
                    int index = d;
                    var date = source.ActivationDate.ToDateTime();
                    writes.Add(driver =>
                    {
                        var common = driver.NetCommon;
                        if (index == 0)
                            common.ActivationDateDB1 = date;
                        else
                            common.ActivationDateDB2 = date;
                    });
                    for (int h = 0; h < source.HeatInputs.Length; h++)
                    {
                        int input = h;
                        // The selector picks database 1 or 2 by index when the closure runs, so
                        // the helpers need not know which database they fill; input is a
                        // per-iteration copy for the same reason as index.
                        WriteHeatInput(source.HeatInputs[h], writes, driver => (index == 0 ? driver.NetDataBase1 : driver.NetDataBase2).HeatInputs[input].Parameters);
                        WriteScheme(source.HeatInputs[h], writes, driver => (index == 0 ? driver.NetDataBase1 : driver.NetDataBase2).HeatInputs[input].Scheme);
                    }
                }

                var auto = viewModel.UseSelector.IsAutoMode;
                // Database 2 only when its radio is chosen, otherwise database 1. The value
                // matters only when automatic mode is off.
                var active = viewModel.UseSelector.IsActivateSecondDataBase ? HeatMeterCalcDriver.Db.Db2 : HeatMeterCalcDriver.Db.Db1;
                writes.Add(driver =>
                {
                    var common = driver.NetCommon;
                    common.AutomaticDatabaseChangeByDate = (byte)(auto ? 1 : 0);
                    // In automatic mode NumberActiveDatabase is not written at all.
                    if (!auto)
                        common.NumberActiveDatabase = active;
                });

                var sensors = viewModel.Sensors;
                // Rows whose text does not parse are written as 0 by ToSingle.
                var limits = sensors.PressureSensor.PressureUpperLimits.Select(l => ToSingle(l.PressureUpperLimit)).ToArray();
                var weights = sensors.VolumeSensor.VolumeWeightImpulses.Select(w => ToSingle(w.Value)).ToArray();
                var sensorType = sensors.TemperatureSensor.TypeTemperatureSensor.Value;
                writes.Add(driver =>
                {
                    var common = driver.NetCommon;
                    Action<float>[] limitSetters = { v => common.UpperLimits.PressureSensor1 = v, v => common.UpperLimits.PressureSensor2 = v, v => common.UpperLimits.PressureSensor3 = v, v => common.UpperLimits.PressureSensor4 = v, v => common.UpperLimits.PressureSensor5 = v, v => common.UpperLimits.PressureSensor6 = v };
                    Action<float>[] weightSetters = { v => common.PulseWeights.VolumeFlowSensor1 = v, v => common.PulseWeights.VolumeFlowSensor2 = v, v => common.PulseWeights.VolumeFlowSensor3 = v, v => common.PulseWeights.VolumeFlowSensor4 = v, v => common.PulseWeights.VolumeFlowSensor5 = v, v => common.PulseWeights.VolumeFlowSensor6 = v };
                    // Only the first six values of each list reach the device; with fewer rows the
                    // remaining limits and weights are not set.
                    for (int i = 0; i < limits.Length && i < limitSetters.Length; i++)
                        limitSetters[i](limits[i]);
                    for (int i = 0; i < weights.Length && i < weightSetters.Length; i++)
                        weightSetters[i](weights[i]);
                    common.TypeThermalSensors = sensorType;
                });

                var channels = viewModel.ImpulseInputs.ImpulseInputChannels;
                // At most three channels, matching PulseInput1 to PulseInput3.
                for (int i = 0; i < channels.Count && i < 3; i++)
                {
                    int number = i;
                    // The pulse input models show weight and time in the invariant culture.
                    var weight = ToSingle(channels[i].Weight.Value, CultureInfo.InvariantCulture);
                    // Text that isn't a whole number from 0 to 255 is written as 0, e.g. "300"
                    // overflows byte and gives 0.
                    var time = byte.TryParse(channels[i].Time.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var t) ? t : (byte)0;
                    var mode = channels[i].Mode.Value;
                    writes.Add(driver =>
                    {
                        var common = driver.NetCommon;
                        // The loop bound keeps number at 2 or less, so every index above 1 lands
                        // on PulseInput3.
                        var pulseInput = number == 0 ? common.PulseInput1 : number == 1 ? common.PulseInput2 : common.PulseInput3;
                        pulseInput.PulseWeight = weight;
                        pulseInput.TimeMeasuring = time;
                        pulseInput.SettingMode = mode;
                    });
                }

                // e.g. two databases with two heat inputs each and one pipe per input queue, per
                // database, 1 date + 2 × (1 parameter + 1 pipe + 1 scheme) closures. That is 7 per
                // database; if every scheme has settings, adding 1 active choice, 1 sensor block
                // and 3 channels gives 14 + 5 = 19 steps.
                viewModel.WriteProgress.Maximum = writes.Count;
                await model.CreateConnectionTask(() =>
                {
                    // All writes happen inside one privileged section with a single driver,
                    // replaying the queue in the order it was built.
                    model.DriverProcessingPrivileged(() =>
                    {
                        Log.Message("Запись баз данных в устройство «{0}»...", LoggerLevel.Progress, model);
                        var driver = model.CreateDriver();
                        foreach (var write in writes)
                        {
                            write(driver);
                            viewModel.WriteProgress.Progress++;
                        }
                        Log.Message("Базы данных успешно записаны", LoggerLevel.Success);
                    });
                }, viewModel.TaskJob = new TaskJobVisual(new IconicHeader("Запись баз данных"), 1));

                // Released whether or not the write succeeded.
                viewModel.IsBusyByWriting = false;
                viewModel.WriteCommand.AsyncFinalize();
            }

            /// <summary>
            /// One heat input: use flag, measurement scheme, pipeline configuration and heat
            /// formula, the additional parameters, then each pipe's contractual values and sensor
            /// connectors.
            /// </summary>
            private static void ReadHeatInput(HeatMeterCalcDriver.HeatInput.ParameterCollection p, HeatInputModel target, List<Action> apply)
            {
                // All device values are read now, inside the connection task; the closures below
                // only copy them into the view model.
                var use = p.Use;
                var scheme = p.MeasurementScheme;
                var configuration = p.PipelineConfiguration;
                var formula = p.FormulaCalculatingThermalEnergy;
                apply.Add(() =>
                {
                    // IsUse is set before the scheme lookup, so it is applied even when the device
                    // reports a scheme number the model doesn't know.
                    target.IsUse = use == HeatMeterCalcDriver.Access.Allowed;
                    // Schemes are matched by DriverValue. An unknown device number ends the
                    // closure and leaves the scheme, pipeline and formula selections as they were.
                    var selected = target.MeasurementSchemes.FirstOrDefault(s => s.DriverValue == scheme);
                    if (selected == null)
                        return;
                    target.SelectedMeasurementScheme = selected;
                    // The flags carry the selection for copying between databases and for the XML file.
                    foreach (var s in target.MeasurementSchemes)
                        s.IsSelectedScheme = s == selected;
                    // The device holds the pipeline configuration as an enum and the model holds
                    // an int, hence the cast; a scheme without configurations stops here.
                    var pipeline = selected.PipelineConfigurations?.FirstOrDefault(c => c.DriverValue == (int)configuration);
                    if (pipeline == null)
                        return;
                    selected.SelectedPipelineConfiguration = pipeline;
                    // A formula number with no match keeps the previously selected formula.
                    var heat = pipeline.HeatCalculationFormulas?.FirstOrDefault(f => f.DriverValue == formula);
                    if (heat != null)
                        pipeline.SelectedHeatCalculationFormula = heat;
                });

                var additional = target.AdditionalParameter;
                var coldPressure = p.ContractualColdWaterPressure;
                var coldTemperature = p.ContractualColdWaterTemperature;
                var minDelta = p.MinimumTemperatureDifference;
                var maxMass = p.MaximumMassDifference;
                var volumeOption = p.VolumeControlOption;
                var temperatureOption = p.TemperatureControlOption;
                var deltaOption = p.OptionControlTemperatureDifference;
                var massOption = p.OptionControlMassDifference;
                var energyOption = p.ThermalEnergyMonitoringOption;
                var archived = p.ValueArchivedTemperature;
                apply.Add(() =>
                {
                    additional.ContractualColdWaterPressure.Value = Text(coldPressure);
                    additional.ContractualColdWaterTemperature.Value = Text(coldTemperature);
                    additional.MinimumTemperatureDifference.Value = Text(minDelta);
                    additional.MaximumMassDifference.Value = Text(maxMass);
                    additional.VolumeControlOption.Value = volumeOption;
                    additional.TemperatureControlOption.Value = temperatureOption;
                    additional.TemperatureDifferenceControlOption.Value = deltaOption;
                    additional.MassDifferenceControlOption.Value = massOption;
                    additional.ThermalEnergyMonitoringOption.Value = energyOption;
                    additional.ValueArchivedTemperature.Value = archived;
                });

                // Pipes are paired by index up to the shorter of the model and device pipe lists;
                // NumberConnectingSensors is indexed with the same i.
                for (int i = 0; i < target.Pipes.Length && i < p.Pipes.Count; i++)
                {
                    var pipe = target.Pipes[i];
                    var source = p.Pipes[i];
                    var connectors = p.NumberConnectingSensors[i];
                    var temperature = source.ContractualTemperature;
                    var pressure = source.ContractualPressure;
                    var spend = source.ContractualSpend;
                    var upper = source.UpperSetpointConsumption;
                    var lower = source.LowerSetpointConsumption;
                    var temperatureConnector = connectors.Temperature;
                    var pressureConnector = connectors.Pressure;
                    var volumeConnector = connectors.Volume;
                    var powerConnector = connectors.PowerControlVolume;
                    apply.Add(() =>
                    {
                        pipe.TemperatureSensor.ContractualTemperature.Value = Text(temperature);
                        pipe.TemperatureSensor.TemperatureSensorConnector.Value = temperatureConnector;
                        pipe.PressureSensor.ContractualPressure.Value = Text(pressure);
                        pipe.PressureSensor.NumberPressureSensorConnector.Value = pressureConnector;
                        pipe.VolumeSensor.ContractualExpense.Value = Text(spend);
                        pipe.VolumeSensor.MaximumExpense.Value = Text(upper);
                        pipe.VolumeSensor.MinimumExpense.Value = Text(lower);
                        pipe.VolumeSensor.VolumeSensorConnector.Value = volumeConnector;
                        pipe.VolumeSensor.VolumeMonitoringPowerSensorConnector.Value = powerConnector;
                    });
                }
            }

            /// <summary>
            /// Queues one closure for the heat input's parameters and one per model pipe. For the
            /// driver passed to each closure, parameters resolves the database and heat input to
            /// write.
            /// </summary>
            private static void WriteHeatInput(HeatInputModel source, List<Action<HeatMeterCalcDriver>> writes, Func<HeatMeterCalcDriver, HeatMeterCalcDriver.HeatInput.ParameterCollection> parameters)
            {
                // Only Allowed or Forbidden are ever written for the use flag.
                var use = source.IsUse ? HeatMeterCalcDriver.Access.Allowed : HeatMeterCalcDriver.Access.Forbidden;
                // The selected scheme, pipeline and formula objects are kept; their DriverValue is
                // read when the closure runs.
                var scheme = source.SelectedMeasurementScheme;
                var pipeline = scheme?.SelectedPipelineConfiguration;
                var heat = pipeline?.SelectedHeatCalculationFormula;
                var additional = source.AdditionalParameter;
                var coldPressure = ToSingle(additional.ContractualColdWaterPressure.Value);
                var coldTemperature = ToSingle(additional.ContractualColdWaterTemperature.Value);
                var minDelta = ToSingle(additional.MinimumTemperatureDifference.Value);
                var maxMass = ToSingle(additional.MaximumMassDifference.Value);
                var volumeOption = additional.VolumeControlOption.Value;
                var temperatureOption = additional.TemperatureControlOption.Value;
                var deltaOption = additional.TemperatureDifferenceControlOption.Value;
                var massOption = additional.MassDifferenceControlOption.Value;
                var energyOption = additional.ThermalEnergyMonitoringOption.Value;
                var archived = additional.ValueArchivedTemperature.Value;
                writes.Add(driver =>
                {
                    var p = parameters(driver);
                    p.Use = use;
                    // Where nothing is selected, the device's current scheme, configuration or
                    // formula is left as it is.
                    if (scheme != null)
                        p.MeasurementScheme = (byte)scheme.DriverValue;
                    if (pipeline != null)
                        p.PipelineConfiguration = (HeatMeterCalcDriver.PipelineConfiguration)pipeline.DriverValue;
                    if (heat != null)
                        p.FormulaCalculatingThermalEnergy = (byte)heat.DriverValue;
                    p.ContractualColdWaterPressure = coldPressure;
                    p.ContractualColdWaterTemperature = coldTemperature;
                    p.MinimumTemperatureDifference = minDelta;
                    p.MaximumMassDifference = maxMass;
                    p.VolumeControlOption = volumeOption;
                    p.TemperatureControlOption = temperatureOption;
                    p.OptionControlTemperatureDifference = deltaOption;
                    p.OptionControlMassDifference = massOption;
                    p.ThermalEnergyMonitoringOption = energyOption;
                    p.ValueArchivedTemperature = archived;
                });

                // Every model pipe is queued; the device's pipe count is checked only inside the
                // closure.
                for (int i = 0; i < source.Pipes.Length; i++)
                {
                    int number = i;
                    var pipe = source.Pipes[i];
                    var temperature = ToSingle(pipe.TemperatureSensor.ContractualTemperature.Value);
                    var pressure = ToSingle(pipe.PressureSensor.ContractualPressure.Value);
                    var spend = ToSingle(pipe.VolumeSensor.ContractualExpense.Value);
                    var upper = ToSingle(pipe.VolumeSensor.MaximumExpense.Value);
                    var lower = ToSingle(pipe.VolumeSensor.MinimumExpense.Value);
                    var temperatureConnector = pipe.TemperatureSensor.TemperatureSensorConnector.Value;
                    var pressureConnector = pipe.PressureSensor.NumberPressureSensorConnector.Value;
                    var volumeConnector = pipe.VolumeSensor.VolumeSensorConnector.Value;
                    var powerConnector = pipe.VolumeSensor.VolumeMonitoringPowerSensorConnector.Value;
                    writes.Add(driver =>
                    {
                        var p = parameters(driver);
                        // A model pipe with no device counterpart is skipped at write time, but
                        // its closure still counts as one progress step.
                        if (number >= p.Pipes.Count)
                            return;
                        var target = p.Pipes[number];
                        target.ContractualTemperature = temperature;
                        target.ContractualPressure = pressure;
                        target.ContractualSpend = spend;
                        target.UpperSetpointConsumption = upper;
                        target.LowerSetpointConsumption = lower;
                        var connectors = p.NumberConnectingSensors[number];
                        connectors.Temperature = temperatureConnector;
                        connectors.Pressure = pressureConnector;
                        connectors.Volume = volumeConnector;
                        connectors.PowerControlVolume = powerConnector;
                    });
                }
            }

            /// <summary>
            /// The user formulas of the selected measurement scheme (only schemes that have
            /// settings): mass of each coolant, mass difference, heating and hot water energy.
            /// </summary>
            private static void ReadScheme(HeatMeterCalcDriver.HeatInput.CustomMeasurementScheme scheme, HeatInputModel target, List<Action> apply)
            {
                // Each of the three coolant mass formulas becomes an array of (Sign, Volume,
                // Density) tuples, read now while the connection is open.
                var masses = new[] { scheme.MassSummands1, scheme.MassSummands2, scheme.MassSummands3 }
                    .Select(m => m.Summands.Select(x => (x.Sign, x.Volume, x.Density)).ToArray()).ToArray();
                var difference = scheme.DifferenceMassSummands.Summands.Select(x => (x.Sign, x.Mass)).ToArray();
                // Index 0 holds the heating energy summands and index 1 the GVSEnergySummands1
                // summands. They are paired by index with the model's ThermalEnergies.
                var energies = new[] { scheme.HeatingEnergySummands1.Summands, scheme.GVSEnergySummands1.Summands }
                    .Select(e => e.Select(x => (x.Mass, x.Enthalpy1, x.Enthalpy2)).ToArray()).ToArray();
                apply.Add(() =>
                {
                    // Evaluated when the closure runs, after the heat input closure has selected
                    // the scheme; a scheme without settings leaves the formulas untouched.
                    var settings = target.SelectedMeasurementScheme?.SettingsMeasurementScheme;
                    if (settings == null)
                        return;
                    var coolants = new[] { settings.MassFormula?.MassCoolant1, settings.MassFormula?.MassCoolant2, settings.MassFormula?.MassCoolant3 };
                    for (int k = 0; k < coolants.Length; k++)
                    {
                        // The null test sits in the loop condition, so a missing coolant formula
                        // runs no iterations. Extra summands on either side are ignored.
                        for (int j = 0; coolants[k] != null && j < coolants[k].MassSummands.Length && j < masses[k].Length; j++)
                        {
                            coolants[k].MassSummands[j].SignSummand.Value = masses[k][j].Sign;
                            coolants[k].MassSummands[j].VolumeSummand.Value = masses[k][j].Volume;
                            coolants[k].MassSummands[j].DensitySummand.Value = masses[k][j].Density;
                        }
                    }
                    var differenceMass = settings.MassFormula?.DifferenceMass;
                    for (int j = 0; differenceMass != null && j < differenceMass.DifferenceMassSummands.Length && j < difference.Length; j++)
                    {
                        differenceMass.DifferenceMassSummands[j].SignSummand.Value = difference[j].Sign;
                        differenceMass.DifferenceMassSummands[j].MassSummand.Value = difference[j].Mass;
                    }
                    var thermal = settings.EnergyFormula?.ThermalEnergies;
                    for (int k = 0; thermal != null && k < thermal.Length && k < energies.Length; k++)
                    {
                        // Each thermal energy has up to two summands. A missing one is skipped
                        // without shifting the other, e.g. with only Summand2 present,
                        // energies[k][1] still goes to it.
                        var summands = new[] { thermal[k]?.Summand1, thermal[k]?.Summand2 };
                        for (int j = 0; j < summands.Length && j < energies[k].Length; j++)
                        {
                            if (summands[j] == null)
                                continue;
                            summands[j].MassEnergySummand.Value = energies[k][j].Mass;
                            summands[j].EnergySummand1.Value = energies[k][j].Enthalpy1;
                            summands[j].EnergySummand2.Value = energies[k][j].Enthalpy2;
                        }
                    }
                });
            }

            /// <summary>
            /// Queues one closure for the selected scheme's user formulas. When the scheme has no
            /// settings it queues nothing, which also keeps it out of the progress count.
            /// </summary>
            private static void WriteScheme(HeatInputModel source, List<Action<HeatMeterCalcDriver>> writes, Func<HeatMeterCalcDriver, HeatMeterCalcDriver.HeatInput.CustomMeasurementScheme> scheme)
            {
                var settings = source.SelectedMeasurementScheme?.SettingsMeasurementScheme;
                if (settings == null)
                    return;
                var coolants = new[] { settings.MassFormula?.MassCoolant1, settings.MassFormula?.MassCoolant2, settings.MassFormula?.MassCoolant3 };
                // A missing coolant formula becomes a null entry, and the closure skips it.
                var masses = coolants.Select(c => c?.MassSummands.Select(x => (x.SignSummand.Value, x.VolumeSummand.Value, x.DensitySummand.Value)).ToArray()).ToArray();
                var difference = settings.MassFormula?.DifferenceMass?.DifferenceMassSummands.Select(x => (x.SignSummand.Value, x.MassSummand.Value)).ToArray();
                var thermal = settings.EnergyFormula?.ThermalEnergies;
                // Missing summands become null tuples so positions are kept: summand 2 still goes
                // to device index 1 when summand 1 is absent.
                var energies = thermal?.Select(t => new[] { t?.Summand1, t?.Summand2 }
                    .Select(x => x == null ? ((HeatMeterCalcDriver.MassEnergySummand, HeatMeterCalcDriver.EnergySummand, HeatMeterCalcDriver.EnergySummand)?)null
                        : (x.MassEnergySummand.Value, x.EnergySummand1.Value, x.EnergySummand2.Value)).ToArray()).ToArray();
                writes.Add(driver =>
                {
                    var target = scheme(driver);
                    var massTargets = new[] { target.MassSummands1, target.MassSummands2, target.MassSummands3 };
                    for (int k = 0; k < massTargets.Length; k++)
                    {
                        for (int j = 0; masses[k] != null && j < masses[k].Length && j < massTargets[k].Summands.Count; j++)
                        {
                            massTargets[k].Summands[j].Sign = masses[k][j].Item1;
                            massTargets[k].Summands[j].Volume = masses[k][j].Item2;
                            massTargets[k].Summands[j].Density = masses[k][j].Item3;
                        }
                    }
                    for (int j = 0; difference != null && j < difference.Length && j < target.DifferenceMassSummands.Summands.Count; j++)
                    {
                        target.DifferenceMassSummands.Summands[j].Sign = difference[j].Item1;
                        target.DifferenceMassSummands.Summands[j].Mass = difference[j].Item2;
                    }
                    var energyTargets = new[] { target.HeatingEnergySummands1.Summands, target.GVSEnergySummands1.Summands };
                    for (int k = 0; energies != null && k < energies.Length && k < energyTargets.Length; k++)
                    {
                        for (int j = 0; j < energies[k].Length && j < energyTargets[k].Count; j++)
                        {
                            // Null entries stand for summands the model lacks; the matching device
                            // summand is not set.
                            if (energies[k][j] is not { } e)
                                continue;
                            energyTargets[k][j].Mass = e.Item1;
                            energyTargets[k][j].Enthalpy1 = e.Item2;
                            energyTargets[k][j].Enthalpy2 = e.Item3;
                        }
                    }
                });
            }

            /// <summary>
            /// Text for a value model: the formats parse with the current culture.
            /// </summary>
            private static string Text(float value) => value.ToString(CultureInfo.CurrentCulture);

            /// <summary>
            /// Null, empty or unparseable text yields 0 rather than an error, e.g. "abc" gives 0f.
            /// The culture defaults to the current one, the same culture Text formats with.
            /// </summary>
            private static float ToSingle(string text, CultureInfo culture = null) =>
                float.TryParse(text, NumberStyles.Float, culture ?? CultureInfo.CurrentCulture, out var value) ? value : 0f;
        }
    }
}
