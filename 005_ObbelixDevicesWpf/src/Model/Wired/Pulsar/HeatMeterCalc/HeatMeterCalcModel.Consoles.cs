/*
 * Two consoles of the heat meter calculator model. Each one builds a view model, wires its async
 * commands and wraps the view model in a view that becomes the console content. The units console
 * reads and writes the energy and pressure units and resets the integral counters. It copies the
 * units into the model, where the verification console's constructor picks them up. The
 * verification console switches verification mode and reads or writes the mode's common
 * parameters, the simulated sensor values and the counter. Every command touches the view model or
 * the model only once the device work has completed, and it finalizes the command in either case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed partial class HeatMeterCalcModel
    {
        /// <summary>
        /// Единицы измерения энергии и давления: чтение, запись (модель запоминает их для набора
        /// параметров) и обнуление интегральных счётчиков обоих тепловых вводов.
        /// </summary>
        public sealed class MeasurementUnitsConsole : InteractionConsole
        {
            /// <summary>
            /// Owner model: supplies the connection task, the driver and privileged processing, and
            /// keeps the last known units.
            /// </summary>
            private readonly HeatMeterCalcModel model;

            private readonly MeasurementUnitsView view;

            public MeasurementUnitsConsole(IInteractionFactory sourceFactory, HeatMeterCalcModel model)
                : base(sourceFactory, new IconicHeader("Единицы измерения", "Device.Pulsar.HeatCalc.Units"))
            {
                this.model = model ?? throw new ArgumentNullException(nameof(model));

                // Starts from the units the model last recorded, without talking to the device.
                measurementUnitsViewModel = new MeasurementUnitsViewModel
                {
                    EnergyUnit = model.EnergyUnit,
                    PressureUnit = model.PressureUnit,
                };
                var vm = measurementUnitsViewModel;
                vm.ReadCommand = new AsyncCommand(async () =>
                {
                    vm.IsBusyByReading = true;
                    // Both stay null until the read completes; only then are they applied.
                    HeatMeterCalcDriver.EnergyUnit? energy = null;
                    HeatMeterCalcDriver.PressureUnit? pressure = null;
                    await model.CreateConnectionTask(() =>
                    {
                        Log.Message("Чтение единиц измерения устройства «{0}»...", LoggerLevel.Progress, model);
                        var common = model.CreateDriver().NetCommon;
                        energy = common.EnergyMeasurementUnits;
                        pressure = common.PressureMeasurementUnits;
                        Log.Message("Единицы измерения успешно прочитаны", LoggerLevel.Success);
                    });
                    vm.IsBusyByReading = false;
                    vm.ReadCommand.AsyncFinalize();
                    if (energy.HasValue && pressure.HasValue)
                    {
                        // Model and view model get the same units, so a console built later, such
                        // as the verification one, starts from them.
                        vm.EnergyUnit = model.EnergyUnit = energy.Value;
                        vm.PressureUnit = model.PressureUnit = pressure.Value;
                    }
                });
                vm.WriteCommand = new AsyncCommand(async () =>
                {
                    vm.IsBusyByWriting = true;
                    // Taken from the view model before the connection task starts.
                    var energy = vm.EnergyUnit;
                    var pressure = vm.PressureUnit;
                    bool success = false;
                    await model.CreateConnectionTask(() =>
                    {
                        model.DriverProcessingPrivileged(() =>
                        {
                            Log.Message("Запись единиц измерения в устройство «{0}»...", LoggerLevel.Progress, model);
                            var common = model.CreateDriver().NetCommon;
                            common.EnergyMeasurementUnits = energy;
                            common.PressureMeasurementUnits = pressure;
                            Log.Message("Единицы измерения успешно записаны", LoggerLevel.Success);
                            success = true;
                        });
                    });
                    vm.IsBusyByWriting = false;
                    vm.WriteCommand.AsyncFinalize();
                    // The model keeps the new units only after the device accepted them.
                    if (success)
                    {
                        model.EnergyUnit = energy;
                        model.PressureUnit = pressure;
                    }
                });
                // This command sets no busy flag; it is finalized after the task in every case.
                vm.ResetArchiveCommand = new AsyncCommand(async () =>
                {
                    await model.CreateConnectionTask(() =>
                    {
                        model.DriverProcessingPrivileged(() =>
                        {
                            Log.Message("Обнуление интегральных счётчиков устройства «{0}»...", LoggerLevel.Progress, model);
                            var common = model.CreateDriver().NetCommon;
                            // Both counter flags are set to 1 inside the same privileged section.
                            common.ResetIntegratedCountersTV1 = 1;
                            common.ResetIntegratedCountersTV2 = 1;
                            Log.Message("Интегральные счётчики обнулены", LoggerLevel.Success);
                        });
                    });
                    vm.ResetArchiveCommand.AsyncFinalize();
                });

                view = new MeasurementUnitsView { DataContext = vm };
            }

            public override object Content => view;
        }

        /// <summary>
        /// Режим поверки: включение/выключение, чтение и запись общих параметров режима поверки и
        /// имитируемых значений датчиков (температуры, давления, приращения объёма).
        /// </summary>
        public sealed class VerificationConsole : InteractionConsole
        {
            private readonly HeatMeterCalcModel model;

            private readonly VerificationView view;

            public VerificationConsole(IInteractionFactory sourceFactory, HeatMeterCalcModel model)
                : base(sourceFactory, new IconicHeader("Поверка", "Device.Pulsar.HeatCalc.Verification"))
            {
                this.model = model ?? throw new ArgumentNullException(nameof(model));

                // Starts from the last known state in isVerifyEnable; the toggle and read commands
                // keep that state in step with the device.
                verificationViewModel = new VerificationViewModel
                {
                    IsVerifyEnable = isVerifyEnable,
                    EnergyUnit = model.EnergyUnit,
                    PressureUnit = model.PressureUnit,
                };
                var vm = verificationViewModel;

                vm.ToggleVerifyModeCommand = new AsyncCommand(async () =>
                {
                    // The target is the opposite of what the view model shows, e.g. shown as
                    // enabled sends Disable.
                    var next = vm.IsVerifyEnable ? HeatMeterCalcDriver.VerificationStatus.Disable : HeatMeterCalcDriver.VerificationStatus.Enable;
                    bool success = false;
                    await model.CreateConnectionTask(() =>
                    {
                        model.DriverProcessingPrivileged(() =>
                        {
                            Log.Message("Переключение режима поверки устройства «{0}»...", LoggerLevel.Progress, model);
                            model.CreateDriver().NetVerificationMode = next;
                            Log.Message("Режим поверки: {0}", LoggerLevel.Success, next.FriendlyName());
                            success = true;
                        });
                    });
                    vm.ToggleVerifyModeCommand.AsyncFinalize();
                    if (success)
                    {
                        // Both the view model and isVerifyEnable change only when the device
                        // accepted the new mode.
                        vm.IsVerifyEnable = isVerifyEnable = next == HeatMeterCalcDriver.VerificationStatus.Enable;
                    }
                });

                vm.ReadCommand = new AsyncCommand(async () =>
                {
                    vm.IsBusyByReading = true;
                    // mode is read last, so a value here means every earlier read succeeded; it
                    // gates applying all the others.
                    HeatMeterCalcDriver.VerificationStatus? mode = null;
                    HeatMeterCalcDriver.EnergyUnit energy = default;
                    HeatMeterCalcDriver.PressureUnit pressure = default;
                    HeatMeterCalcDriver.TypeTemperatureSensor sensorType = default;
                    IList<float> temperatures = null, pressures = null, volumes = null, limits = null, weights = null;
                    ushort counter = 0;
                    await model.CreateConnectionTask(() =>
                    {
                        Log.Message("Чтение режима поверки устройства «{0}»...", LoggerLevel.Progress, model);
                        var driver = model.CreateDriver();
                        // Units, sensor type, limits and weights come from
                        // GeneralParametersVerificationMod, not from NetCommon as in the units
                        // console.
                        var common = driver.GeneralParametersVerificationMod;
                        energy = common.EnergyMeasurementUnits;
                        pressure = common.PressureMeasurementUnits;
                        sensorType = common.TypeThermalSensors;
                        limits = common.UpperLimitPressure.Values;
                        weights = common.PulseWeightVolume.Values;
                        var simulated = driver.NetIndicationSensorsCalculatorMode;
                        temperatures = simulated.Temperature.Values;
                        pressures = simulated.Pressure.Values;
                        volumes = simulated.VolumeIncrement.Values;
                        counter = driver.NetCounterValueCalculatorMode;
                        mode = driver.NetVerificationMode;
                        Log.Message("Режим поверки успешно прочитан", LoggerLevel.Success);
                    });
                    vm.IsBusyByReading = false;
                    vm.ReadCommand.AsyncFinalize();
                    if (!mode.HasValue)
                    {
                        return;
                    }

                    vm.IsVerifyEnable = isVerifyEnable = mode.Value == HeatMeterCalcDriver.VerificationStatus.Enable;
                    vm.EnergyUnit = energy;
                    vm.PressureUnit = pressure;
                    vm.TemperatureSensor.TypeTemperatureSensor = sensorType;
                    // Each row becomes a setter so that one helper can fill rows of different
                    // types; values are formatted in the current culture.
                    Fill(vm.TemperatureSensor.TemperatureValues.Select(v => (Action<string>)(s => v.Value = s)), temperatures);
                    Fill(vm.PressureSensor.PressureValues.Select(v => (Action<string>)(s => v.Value = s)), pressures);
                    Fill(vm.PressureSensor.UpperLimitValues.Select(v => (Action<string>)(s => v.Value = s)), limits);
                    Fill(vm.VolumeSensor.VolumeIncrements.Select(v => (Action<string>)(s => v.Value = s)), volumes);
                    Fill(vm.VolumeSensor.PulseWeights.Select(v => (Action<string>)(s => v.Value = s)), weights);
                    vm.Counter = counter.ToString();
                });

                vm.WriteCommand = new AsyncCommand(async () =>
                {
                    vm.IsBusyByWriting = true;
                    var energy = vm.EnergyUnit;
                    var pressure = vm.PressureUnit;
                    var sensorType = vm.TemperatureSensor.TypeTemperatureSensor;
                    // Rows whose text does not parse are written as 0.
                    var temperatures = vm.TemperatureSensor.TemperatureValues.Select(v => ToSingle(v.Value)).ToArray();
                    var pressures = vm.PressureSensor.PressureValues.Select(v => ToSingle(v.Value)).ToArray();
                    var limits = vm.PressureSensor.UpperLimitValues.Select(v => ToSingle(v.Value)).ToArray();
                    var volumes = vm.VolumeSensor.VolumeIncrements.Select(v => ToSingle(v.Value)).ToArray();
                    var weights = vm.VolumeSensor.PulseWeights.Select(v => ToSingle(v.Value)).ToArray();
                    // Text that isn't a number from 0 to 65535 is written as 0, e.g. "70000" gives
                    // 0.
                    var counter = ushort.TryParse(vm.Counter, NumberStyles.Integer, CultureInfo.CurrentCulture, out var c) ? c : (ushort)0;
                    await model.CreateConnectionTask(() =>
                    {
                        model.DriverProcessingPrivileged(() =>
                        {
                            Log.Message("Запись режима поверки в устройство «{0}»...", LoggerLevel.Progress, model);
                            var driver = model.CreateDriver();
                            var common = driver.GeneralParametersVerificationMod;
                            common.EnergyMeasurementUnits = energy;
                            common.PressureMeasurementUnits = pressure;
                            common.TypeThermalSensors = sensorType;
                            // Only the first six values of each list are sent; with a shorter list
                            // the remaining device values are not set.
                            Store(common.UpperLimitPressure, limits);
                            Store(common.PulseWeightVolume, weights);
                            var simulated = driver.NetIndicationSensorsCalculatorMode;
                            Store(simulated.Temperature, temperatures);
                            Store(simulated.Pressure, pressures);
                            Store(simulated.VolumeIncrement, volumes);
                            driver.NetCounterValueCalculatorMode = counter;
                            Log.Message("Режим поверки успешно записан", LoggerLevel.Success);
                        });
                    });
                    vm.IsBusyByWriting = false;
                    vm.WriteCommand.AsyncFinalize();
                });

                view = new VerificationView { DataContext = vm };
            }

            public override object Content => view;

            /// <summary>
            /// Assigns values to rows in order and stops at whichever runs out first, e.g. six rows
            /// and four values fill only rows 1 to 4.
            /// </summary>
            private static void Fill(IEnumerable<Action<string>> targets, IList<float> values)
            {
                int i = 0;
                foreach (var target in targets)
                {
                    if (i >= values.Count)
                    {
                        break;
                    }
                    target(values[i++].ToString(CultureInfo.CurrentCulture));
                }
            }

            /// <summary>
            /// Null, empty or unparseable text yields 0, in the current culture that Fill formats
            /// with.
            /// </summary>
            private static float ToSingle(string text)
            {
                return float.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? value : 0f;
            }

            /// <summary>
            /// Maps list positions 0 to 5 onto Value1 to Value6; entries beyond six are ignored.
            /// </summary>
            private static void Store(HeatMeterCalcDriver.CalculatorMode.Sensor sensor, float[] values)
            {
                Action<float>[] setters = { v => sensor.Value1 = v, v => sensor.Value2 = v, v => sensor.Value3 = v, v => sensor.Value4 = v, v => sensor.Value5 = v, v => sensor.Value6 = v };
                for (int i = 0; i < values.Length && i < setters.Length; i++)
                {
                    setters[i](values[i]);
                }
            }

            /// <summary>
            /// The same mapping for the sensor type of the common verification parameters.
            /// </summary>
            private static void Store(HeatMeterCalcDriver.CommonParametersVerificationMode.Sensor sensor, float[] values)
            {
                Action<float>[] setters = { v => sensor.Value1 = v, v => sensor.Value2 = v, v => sensor.Value3 = v, v => sensor.Value4 = v, v => sensor.Value5 = v, v => sensor.Value6 = v };
                for (int i = 0; i < values.Length && i < setters.Length; i++)
                {
                    setters[i](values[i]);
                }
            }
        }
    }
}
