/*
 * Builds the calculator's static parameter catalogue once, in the static constructor of Params.
 * Each of the two heat inputs gets its templates from HeatInputTemplates.Create, which hangs every
 * channel and driver-property factory under one group, and CreateHeatInput then receives these
 * templates. Next come the unit-dependent energies and pressures, the pulse inputs and the system
 * values, and their kind lists are stored in static members. Ids come from counters that advance
 * with every created parameter, so the order of creation fixes every id. Inserting or reordering a
 * parameter shifts the ids of everything created after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Шаблоны параметров одного теплового ввода (ТВ): все фабрики лежат в группе templateGroupTV,
    /// поэтому одна сборка группы строит их все.
    /// </summary>
    internal struct HeatInputTemplates
    {
        /// <summary>
        /// Group named "ТВ1" or "ТВ2"; it takes the first id of its heat input.
        /// </summary>
        public ParamGroupInfoFactory templateGroupTV;

        /// <summary>
        /// Pipe channels numbered 1..3, read from Pipes[0..2]; masses and volumes are Integral,
        /// temperatures Instant, and all three kinds are archived hourly, daily and monthly.
        /// </summary>
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeMass1;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeMass2;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeMass3;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeVolume1;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeVolume2;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeVolume3;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeTemperature1;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeTemperature2;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePipeTemperature3;

        /// <summary>
        /// Driver-property readings, all Instant and current-only with no archive kinds; volume
        /// spends, volume increments and sensor temperatures use the global sensor number, while
        /// mass spends and thermal powers are addressed per heat input.
        /// </summary>
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateVolumeSpend1;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateVolumeSpend2;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateVolumeSpend3;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateMassSpend1;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateMassSpend2;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateMassSpend3;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateVolumeIncrement1;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateVolumeIncrement2;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateVolumeIncrement3;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateTemperature1;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateTemperature2;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateTemperature3;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateDeltaTemperature;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateThermalPowerHeating;
        public BaseDeviceModel.DriverPropertyParamDataInfoFactory templateThermalPowerGVS;

        /// <summary>
        /// Time counters and the error mask; only TimeNormalWork and the error mask carry archive
        /// kinds.
        /// </summary>
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateTimeNormalWork;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateTimeError;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templatePowerError;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateMinError;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateMaxError;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateDeltaError;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateRefusalError;
        public PulsarDeviceModel.ChannelParamDataInfoFactory templateMaskError;

        /// <summary>
        /// Шаблоны ТВ с номером tv (1 или 2) по его каналам; датчики показаний ТВ1 — 1..3, ТВ2 — 4..6.
        /// </summary>
        public static HeatInputTemplates Create(int tv, HeatMeterCalcDriver.ChannelHeatInput channels)
        {
            // One counter shared by both local functions, so ids follow call order: the group gets
            // 1, the pipe channels 2–10, the counters and mask 11–18, and the properties 19–33.
            int id = 0;
            // The heat input number fills the second field as four hex digits and the counter
            // fills the last as twelve, so the two inputs never share an id. For example,
            // templateVolumeSpend1 is the 19th call and ends in 000000000013.
            string nextId() => $"7d2e4f60-{tv:X4}-4a8b-9c1d-{++id:X12}";
            // Offset of this input's sensors: tv = 1 gives 0 (sensors 1..3), tv = 2 gives 3, so
            // the paths read VolumeSpend4..6, Temperature4..6 and so on.
            int sensor = (tv - 1) * 3;

            // The group is created before any child so that it takes counter value 1; t is a local
            // captured by the local functions below, so their Childs.Add calls and the later field
            // assignments all act on this one variable.
            var t = new HeatInputTemplates
            {
                templateGroupTV = new ParamGroupInfoFactory { Name = $"ТВ{tv}", IdText = nextId() },
            };

            // Creates a channel-backed parameter and registers it under this input's group; group,
            // format and unit come from the caller, and archive decides whether the archive kinds
            // are added.
            PulsarDeviceModel.ChannelParamDataInfoFactory channel(string name, ValueGroup group, ValueFormat format, ValueUnit unit, PulsarDeviceDriver.ChannelInfo info, bool archive)
            {
                // Every parameter here uses the same visual width of 1.5.
                var factory = new PulsarDeviceModel.ChannelParamDataInfoFactory
                {
                    IdText = nextId(),
                    Name = name,
                    Group = group,
                    Format = format,
                    Unit = unit,
                    VisualInfo = new ParamVisualInfo(1.5),
                    ChannelInfo = info,
                };
                // The read-only current kind always comes first, so a parameter's kinds are either
                // [current] or [current, hour, day, month].
                factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly });
                // Masses, volumes, temperatures, normal working time and the error mask pass true;
                // the six error-time counters pass false and stay current-only.
                if (archive)
                {
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = ArchiveValueKind.Hour1 });
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = ArchiveValueKind.Day1 });
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = ArchiveValueKind.Month1 });
                }
                // The factory is not built here; it joins the group's children in call order.
                t.templateGroupTV.Childs.Add(factory);
                // The same factory is also returned so the caller can keep it in a named field.
                return factory;
            }

            // Creates a driver-property parameter whose value is found by walking the given
            // property names; it is always Instant and read-only, with no archive kinds.
            BaseDeviceModel.DriverPropertyParamDataInfoFactory property(string name, ValueFormat format, ValueUnit unit, params string[] path)
            {
                var factory = new BaseDeviceModel.DriverPropertyParamDataInfoFactory
                {
                    IdText = nextId(),
                    Name = name,
                    Group = AccountValueGroup.Instant,
                    Format = format,
                    Unit = unit,
                    VisualInfo = new ParamVisualInfo(1.5),
                    PropertyNames = path,
                };
                // Only a current read-only kind is added; nothing in this helper is archived or
                // writable.
                factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly });
                t.templateGroupTV.Childs.Add(factory);
                // The factory is returned after registration so the caller can store it.
                return factory;
            }

            // Pipes is indexed 0..2 below, so the input must expose at least three pipes.
            var pipes = channels.Pipes;
            // Masses in tons and volumes in cubic metres with three decimals, summed as Integral
            // and archived.
            t.templatePipeMass1 = channel("Масса (трубопровод 1)", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.Ton, pipes[0].Mass, true);
            t.templatePipeMass2 = channel("Масса (трубопровод 2)", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.Ton, pipes[1].Mass, true);
            t.templatePipeMass3 = channel("Масса (трубопровод 3)", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.Ton, pipes[2].Mass, true);
            t.templatePipeVolume1 = channel("Объём (трубопровод 1)", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.CubicMeter, pipes[0].Volume, true);
            t.templatePipeVolume2 = channel("Объём (трубопровод 2)", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.CubicMeter, pipes[1].Volume, true);
            t.templatePipeVolume3 = channel("Объём (трубопровод 3)", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.CubicMeter, pipes[2].Volume, true);
            // Pipe temperatures are Instant with two decimals, yet still archived like the
            // integral values.
            t.templatePipeTemperature1 = channel("Температура (трубопровод 1)", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, pipes[0].Temperature, true);
            t.templatePipeTemperature2 = channel("Температура (трубопровод 2)", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, pipes[1].Temperature, true);
            t.templatePipeTemperature3 = channel("Температура (трубопровод 3)", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, pipes[2].Temperature, true);

            // Counters are unsigned minutes; only the normal working time is archived, and the
            // error-time counters are current-only.
            t.templateTimeNormalWork = channel("Время нормальной работы", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TimeNormalWork, true);
            t.templateTimeError = channel("Время работы с ошибкой", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TotalErrorHandlingTime, false);
            t.templatePowerError = channel("Время без внешнего питания", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TimeCounterNoExternalPowerSupply, false);
            t.templateMinError = channel("Время расхода ниже минимума", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TimeCounterVolumeFlowIsLessThanTheMinimum, false);
            t.templateMaxError = channel("Время расхода выше максимума", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TimeCounterVolumeFlowIsGreaterThanTheMaximum, false);
            t.templateDeltaError = channel("Время разности температур ниже порога", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TimeCounterTheTemperatureDifferenceLessThreshold, false);
            t.templateRefusalError = channel("Время функционального отказа", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, channels.TimeCounterFunctionalFailure, false);
            // The error mask is an Interval value shown as 8-digit hex with no unit, and it is
            // archived so past masks can be read.
            t.templateMaskError = channel("Ошибки", AccountValueGroup.Interval, HexadecimalValueFormat.Rank8, ValueUnit.Empty, channels.Errors, true);

            // Volume spend paths use the global sensor number: for tv = 2 this reads
            // NetIndicationSensors → VolumeSpend4.
            t.templateVolumeSpend1 = property("Расход объёмный (датчик 1)", RealValueFormat.Rank3, ValueUnit.CubicMeterPerHour, "NetIndicationSensors", $"VolumeSpend{sensor + 1}");
            t.templateVolumeSpend2 = property("Расход объёмный (датчик 2)", RealValueFormat.Rank3, ValueUnit.CubicMeterPerHour, "NetIndicationSensors", $"VolumeSpend{sensor + 2}");
            t.templateVolumeSpend3 = property("Расход объёмный (датчик 3)", RealValueFormat.Rank3, ValueUnit.CubicMeterPerHour, "NetIndicationSensors", $"VolumeSpend{sensor + 3}");
            // Mass spends are addressed per heat input and per pipe within it: for tv = 2 the path
            // is NetCommon → MassConsumptionsTV2 → Consumption1.
            t.templateMassSpend1 = property("Расход массовый (трубопровод 1)", RealValueFormat.Rank3, ValueUnit.TonePerHour, "NetCommon", $"MassConsumptionsTV{tv}", "Consumption1");
            t.templateMassSpend2 = property("Расход массовый (трубопровод 2)", RealValueFormat.Rank3, ValueUnit.TonePerHour, "NetCommon", $"MassConsumptionsTV{tv}", "Consumption2");
            t.templateMassSpend3 = property("Расход массовый (трубопровод 3)", RealValueFormat.Rank3, ValueUnit.TonePerHour, "NetCommon", $"MassConsumptionsTV{tv}", "Consumption3");
            t.templateVolumeIncrement1 = property("Приращение объёма (датчик 1)", RealValueFormat.Rank3, ValueUnit.CubicMeter, "NetIndicationSensors", $"VolumeIncrement{sensor + 1}");
            t.templateVolumeIncrement2 = property("Приращение объёма (датчик 2)", RealValueFormat.Rank3, ValueUnit.CubicMeter, "NetIndicationSensors", $"VolumeIncrement{sensor + 2}");
            t.templateVolumeIncrement3 = property("Приращение объёма (датчик 3)", RealValueFormat.Rank3, ValueUnit.CubicMeter, "NetIndicationSensors", $"VolumeIncrement{sensor + 3}");
            t.templateTemperature1 = property("Температура (датчик 1)", RealValueFormat.Rank2, ValueUnit.Celsius, "NetIndicationSensors", $"Temperature{sensor + 1}");
            t.templateTemperature2 = property("Температура (датчик 2)", RealValueFormat.Rank2, ValueUnit.Celsius, "NetIndicationSensors", $"Temperature{sensor + 2}");
            t.templateTemperature3 = property("Температура (датчик 3)", RealValueFormat.Rank2, ValueUnit.Celsius, "NetIndicationSensors", $"Temperature{sensor + 3}");
            // One temperature difference per heat input, taken from DeltaTemperatureTV1 or
            // DeltaTemperatureTV2.
            t.templateDeltaTemperature = property("Разность температур", RealValueFormat.Rank2, ValueUnit.Celsius, "NetIndicationSensors", $"DeltaTemperatureTV{tv}");
            // Thermal powers have no unit and read the Heating and DHW leaves under
            // ThermalPowerTV{tv}.
            t.templateThermalPowerHeating = property("Тепловая мощность на отопление", RealValueFormat.Rank3, ValueUnit.Empty, "NetCommon", $"ThermalPowerTV{tv}", "Heating");
            t.templateThermalPowerGVS = property("Тепловая мощность на ГВС", RealValueFormat.Rank3, ValueUnit.Empty, "NetCommon", $"ThermalPowerTV{tv}", "DHW");

            // All 33 factories now hang under templateGroupTV, and the returned struct carries
            // named handles to them.
            return t;
        }
    }

    public sealed partial class HeatMeterCalcModel
    {
        internal static partial class Params
        {
            /// <summary>
            /// Единица энергии (ValueUnit) каждого значения EnergyUnit прибора.
            /// </summary>
            private static readonly IReadOnlyDictionary<ValueUnit, HeatMeterCalcDriver.EnergyUnit> energyUnits = new Dictionary<ValueUnit, HeatMeterCalcDriver.EnergyUnit>
            {
                [ValueUnit.Megajoules] = HeatMeterCalcDriver.EnergyUnit.Megajoules,
                [ValueUnit.Gigajoules] = HeatMeterCalcDriver.EnergyUnit.Gigajoules,
                [ValueUnit.Kilocalorie] = HeatMeterCalcDriver.EnergyUnit.Kilocaloria,
                [ValueUnit.Megacalorie] = HeatMeterCalcDriver.EnergyUnit.Megacaloria,
                [ValueUnit.Gigacalorie] = HeatMeterCalcDriver.EnergyUnit.Gigacaloria,
                [ValueUnit.KWattH] = HeatMeterCalcDriver.EnergyUnit.KWattH,
                [ValueUnit.МWattH] = HeatMeterCalcDriver.EnergyUnit.МWattH,
            };

            /// <summary>
            /// Maps the model's pressure units to the driver's; its three keys decide how many
            /// per-unit copies of every pressure parameter are created.
            /// </summary>
            private static readonly IReadOnlyDictionary<ValueUnit, HeatMeterCalcDriver.PressureUnit> pressureUnits = new Dictionary<ValueUnit, HeatMeterCalcDriver.PressureUnit>
            {
                [ValueUnit.MegaPascal] = HeatMeterCalcDriver.PressureUnit.MegaPascal,
                [ValueUnit.Bar] = HeatMeterCalcDriver.PressureUnit.Bar,
                [ValueUnit.KilogramForcePerSquareCentimetre] = HeatMeterCalcDriver.PressureUnit.KilogramForcePerSquareCentimetre,
            };

            /// <summary>
            /// Builds every parameter of the calculator. Values in the device follow its energy and
            /// pressure units, so each energy and pressure parameter exists once per unit and
            /// ParamSet picks the one matching the units read at identification.
            /// </summary>
            static Params()
            {
                // Root of the calculator's parameter tree, with a fixed id and name.
                var root = new ParamGroupInfo("4f1a2b3c-5d6e-4f70-8a9b-0c1d2e3f4a01", "Тепловычислитель");

                // The serial number has a fixed id of its own and is added to the shared Pulsar
                // group rather than to this root.
                var serial = new ParamDataInfo("4f1a2b3c-5d6e-4f70-8a9b-0c1d2e3f4a02", "Заводской номер", InfoValueGroup.Default,
                    UnsignedValueFormat.Rank8, ValueUnit.Empty, new ParamVisualInfo(1.1));
                PulsarDeviceModel.SharedParamGroup.AddChilds(serial);
                SerialNumberParameter = new ParamKindInfo(serial, CurrentValueKind.ReadOnly);

                #region Тепловые вводы

                // Heat inputs are processed in order: index i goes to CreateHeatInput, and i + 1
                // is the tv number for the templates and their ids.
                var inputs = new[] { HeatMeterCalcDriver.ChannelsHeatInput1, HeatMeterCalcDriver.ChannelsHeatInput2 };
                for (int i = 0; i < inputs.Length; i++)
                {
                    var templates = HeatInputTemplates.Create(i + 1, inputs[i]);
                    // templates is a struct, so any field changes CreateHeatInput makes reach this
                    // local only because it is passed by ref.
                    CreateHeatInput(i, ref templates);
                    // The group instance is attached to the root after CreateHeatInput has run on
                    // the templates.
                    root.AddChilds(templates.templateGroupTV.Instance);
                }

                #endregion

                #region Энергии и давления по единицам измерения

                // A second counter with its own id prefix, independent of the one in
                // HeatInputTemplates, shared by everything created from here to the end of the
                // constructor.
                int id = 0;
                string nextId() => $"2b4d6f80-a1c3-4e5f-8071-{++id:X12}";

                // These two groups take counter values 1 and 2, and the per-unit parameters follow
                // them.
                ParamGroupInfo energies = new ParamGroupInfo(nextId(), "Тепловая энергия");
                ParamGroupInfo pressures = new ParamGroupInfo(nextId(), "Давления");
                root.AddChilds(energies, pressures);

                // Unlike the template helper, this one builds each factory itself, because it is
                // not part of a group build. It then attaches the instance to the given group. It
                // always uses the Integral group and the three archive kinds, and the rank sets
                // the number of decimals.
                PulsarDeviceModel.ChannelParamDataInfoFactory channel(ParamGroupInfo group, string name, ValueUnit unit, PulsarDeviceDriver.ChannelInfo info, int rank)
                {
                    var factory = new PulsarDeviceModel.ChannelParamDataInfoFactory
                    {
                        IdText = nextId(),
                        Name = name,
                        Group = AccountValueGroup.Integral,
                        Format = new RealValueFormat(rank),
                        Unit = unit,
                        VisualInfo = new ParamVisualInfo(1.5),
                        ChannelInfo = info,
                    };
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly });
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = ArchiveValueKind.Hour1 });
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = ArchiveValueKind.Day1 });
                    factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = ArchiveValueKind.Month1 });
                    // Build runs before Instance is read on the next line.
                    factory.Build();
                    group.AddChilds(factory.Instance);
                    return factory;
                }

                // Lazy iterator in unit-major order: for each of the seven energy units it yields
                // heating then GVS, giving 14 factories per heat input. The same name repeats for
                // every unit, so only the unit and id differ.
                IEnumerable<PulsarDeviceModel.ChannelParamDataInfoFactory> energyOf(HeatMeterCalcDriver.ChannelHeatInput input, int tv)
                {
                    foreach (var unit in energyUnits.Keys)
                    {
                        yield return channel(energies, $"Энергия на отопление ТВ{tv}", unit, input.ThermalEnergyHeat, 4);
                        yield return channel(energies, $"Энергия на ГВС ТВ{tv}", unit, input.ThermalEnergyGVS, 4);
                    }
                }

                // Lazy iterator over unit, then pipe: three units times input.Pipes.Length pipes,
                // so with three pipes the entry at unit index u and pipe p sits at position u × 3
                // + p.
                IEnumerable<PulsarDeviceModel.ChannelParamDataInfoFactory> pressureOf(HeatMeterCalcDriver.ChannelHeatInput input, int tv)
                {
                    foreach (var unit in pressureUnits.Keys)
                    {
                        for (int pipe = 0; pipe < input.Pipes.Length; pipe++)
                        {
                            yield return channel(pressures, $"Давление ТВ{tv} (трубопровод {pipe + 1})", unit, input.Pipes[pipe].Pressure, 3);
                        }
                    }
                }

                // ToList runs each iterator exactly once, right here, so the factories are built,
                // attached and numbered in the order of these four lines. Enumerating an iterator
                // a second time would create duplicate parameters and consume more ids. With that
                // order, ТВ1 energies get counter values 3–16, ТВ2 energies 17–30, ТВ1 pressures
                // 31–39 and ТВ2 pressures 40–48.
                ThermalEnergies1 = CreateLookup(energyOf(HeatMeterCalcDriver.ChannelsHeatInput1, 1).ToList(), energyUnits);
                ThermalEnergies2 = CreateLookup(energyOf(HeatMeterCalcDriver.ChannelsHeatInput2, 2).ToList(), energyUnits);
                PressuresByPipe1 = CreateLookup(pressureOf(HeatMeterCalcDriver.ChannelsHeatInput1, 1).ToList(), pressureUnits);
                PressuresByPipe2 = CreateLookup(pressureOf(HeatMeterCalcDriver.ChannelsHeatInput2, 2).ToList(), pressureUnits);

                // Pressures measured by the six sensors and their upper limits, also per unit.
                var sensorPressures = new List<DriverPropertyParamDataInfoFactory>[2] { new(), new() };
                // Upper limits for all six sensors go into one list, while measured pressures are
                // split per heat input.
                var upperLimits = new List<DriverPropertyParamDataInfoFactory>();
                // Units run in the outer loop, so each unit contributes six measured pressures and
                // six limits, taking ids alternately; this uses counter values 49–84.
                foreach (var unit in pressureUnits.Keys)
                {
                    for (int sensor = 1; sensor <= 6; sensor++)
                    {
                        var factory = new DriverPropertyParamDataInfoFactory
                        {
                            IdText = nextId(),
                            Name = $"Давление (датчик {sensor})",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = unit,
                            VisualInfo = new ParamVisualInfo(1.5),
                            PropertyNames = new[] { "NetIndicationSensors", $"Pressure{sensor}" },
                        };
                        factory.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadOnly });
                        factory.Build();
                        pressures.AddChilds(factory.Instance);
                        // Integer division sends sensors 1–3 to list 0 and 4–6 to list 1; for
                        // example, sensor 4 gives (4 − 1) / 3 = 1. Each list ends with nine
                        // entries.
                        sensorPressures[(sensor - 1) / 3].Add(factory);

                        // The limit is configuration read from NetCommon → UpperLimits →
                        // PressureSensor{sensor}, with one copy per unit, like the measured value.
                        var limit = new DriverPropertyParamDataInfoFactory
                        {
                            IdText = nextId(),
                            Name = $"Верхний предел датчика давления {sensor}",
                            Group = ConfigValueGroup.Default,
                            Format = RealValueFormat.Rank3,
                            Unit = unit,
                            VisualInfo = new ParamVisualInfo(1.5),
                            PropertyNames = new[] { "NetCommon", "UpperLimits", $"PressureSensor{sensor}" },
                        };
                        // Limits get a read-write kind, while the measured pressure above is
                        // read-only.
                        limit.ParamKinds.Add(new ParamKindInfoFactory { ValueKind = CurrentValueKind.ReadWrite });
                        limit.Build();
                        pressures.AddChilds(limit.Instance);
                        upperLimits.Add(limit);
                    }
                }
                // Pressures1 and Pressures2 come from the per-input lists and UpperLimits from the
                // combined one, all against the same pressure unit map.
                Pressures1 = Split(sensorPressures[0], pressureUnits);
                Pressures2 = Split(sensorPressures[1], pressureUnits);
                UpperLimits = Split(upperLimits, pressureUnits);

                #endregion

                #region Импульсные входы

                // The pulse group takes the next counter value, 85.
                var pulse = new ParamGroupInfo(nextId(), "Импульсные входы");
                root.AddChilds(pulse);
                // One list of kind instances per pulse input, holding the current kind and the
                // three archive kinds.
                var currents = new List<ParamKindInfo>[3];
                var pulseChannels = new[] { HeatMeterCalcDriver.ChannelImpulse.Input1, HeatMeterCalcDriver.ChannelImpulse.Input2, HeatMeterCalcDriver.ChannelImpulse.Input3 };
                var pulseInputs = new List<ParamKindInfo>();
                // Each pass consumes three ids in this order: the channel, the weight and then the
                // mode.
                for (int i = 0; i < 3; i++)
                {
                    // The same channel helper as for energies: Integral, archived, three decimals
                    // and no unit.
                    var factory = channel(pulse, $"Импульсный вход {i + 1}", ValueUnit.Empty, pulseChannels[i], 3);
                    // Reads the built kind instances of the factory that channel() has just built.
                    currents[i] = factory.ParamKinds.Select(k => k.Instance).ToList();

                    // The pulse weight is writable configuration at NetCommon → PulseInput{n} →
                    // PulseWeight, with four decimals and no unit.
                    var weight = new DriverPropertyParamDataInfo(nextId(), $"Вес импульса входа {i + 1}", ConfigValueGroup.Default,
                        RealValueFormat.Rank4, ValueUnit.Empty, new ParamVisualInfo(1.5), "NetCommon", $"PulseInput{i + 1}", "PulseWeight");
                    pulse.AddChilds(weight);
                    pulseInputs.Add(new ParamKindInfo(weight, CurrentValueKind.ReadWrite));

                    // The mode's choices come from the driver's PulseInputMode enum, stored at
                    // NetCommon → PulseInput{n} → SettingMode.
                    var mode = new DriverPropertyParamDataInfo(nextId(), $"Режим входа {i + 1}", ConfigValueGroup.Default,
                        new VariantValueFormat(EnumVariants<HeatMeterCalcDriver.PulseInputMode>()), ValueUnit.Empty, new ParamVisualInfo(1.5), "NetCommon", $"PulseInput{i + 1}", "SettingMode");
                    pulse.AddChilds(mode);
                    // PulseInputs alternates weight and mode per input: index 2 × i is the weight,
                    // 2 × i + 1 the mode.
                    pulseInputs.Add(new ParamKindInfo(mode, CurrentValueKind.ReadWrite));
                }
                // All three inputs' kinds go to HeatInputs[0] as one PulseInput, in input order 1,
                // 2, 3.
                HeatInputs[0].PulseInput = new PulseInput(currents[0], currents[1], currents[2]);
                PulseInputs = pulseInputs;

                // Pulse weights of the six volume sensors in litres per pulse, writable, at
                // NetCommon → PulseWeights → VolumeFlowSensor{n}; list index is sensor − 1.
                var weights = new List<ParamKindInfo>();
                for (int sensor = 1; sensor <= 6; sensor++)
                {
                    var weight = new DriverPropertyParamDataInfo(nextId(), $"Вес импульса датчика объёма {sensor}", ConfigValueGroup.Default,
                        RealValueFormat.Rank4, ValueUnit.LitersPerPulse, new ParamVisualInfo(1.5), "NetCommon", "PulseWeights", $"VolumeFlowSensor{sensor}");
                    pulse.AddChilds(weight);
                    weights.Add(new ParamKindInfo(weight, CurrentValueKind.ReadWrite));
                }
                PulseWeights = weights;

                #endregion

                #region Системные

                // The system group and its four parameters use the last counter values, 101–105.
                var system = new ParamGroupInfo(nextId(), "Системные");
                root.AddChilds(system);
                var systems = new List<ParamKindInfo>();

                // Battery voltage is an unsigned value in millivolts, read from the top-level
                // NetBatteryVoltage property and registered read-only.
                var battery = new DriverPropertyParamDataInfo(nextId(), "Напряжение батареи", AccountValueGroup.Instant,
                    UnsignedValueFormat.Default, ValueUnit.Millivolt, new ParamVisualInfo(1.5), "NetBatteryVoltage");
                system.AddChilds(battery);
                systems.Add(new ParamKindInfo(battery, CurrentValueKind.ReadOnly));

                // Cumulative system errors are shown as 8-digit hex and registered read-write.
                var errors = new DriverPropertyParamDataInfo(nextId(), "Накопленные системные ошибки", AccountValueGroup.Instant,
                    HexadecimalValueFormat.Rank8, ValueUnit.Empty, new ParamVisualInfo(1.5), "NetCumulativeSystemErrors");
                system.AddChilds(errors);
                systems.Add(new ParamKindInfo(errors, CurrentValueKind.ReadWrite));

                // The sensor type is a configuration value with the TypeTemperatureSensor enum as
                // choices, but it is registered read-only.
                var sensors = new DriverPropertyParamDataInfo(nextId(), "Тип термодатчиков", ConfigValueGroup.Default,
                    new VariantValueFormat(EnumVariants<HeatMeterCalcDriver.TypeTemperatureSensor>()), ValueUnit.Empty, new ParamVisualInfo(1.5), "NetCommon", "TypeThermalSensors");
                system.AddChilds(sensors);
                // The same kind instance is kept in TypeTemperatureSensors and also appended to
                // Systems.
                TypeTemperatureSensors = new ParamKindInfo(sensors, CurrentValueKind.ReadOnly);
                systems.Add(TypeTemperatureSensors);

                // Archive dump counter: an unsigned count with no unit, read-only.
                var dumps = new DriverPropertyParamDataInfo(nextId(), "Счётчик сбросов архива", AccountValueGroup.Instant,
                    UnsignedValueFormat.Default, ValueUnit.Empty, new ParamVisualInfo(1.5), "NetCommon", "ArchiveDumpCounter");
                system.AddChilds(dumps);
                systems.Add(new ParamKindInfo(dumps, CurrentValueKind.ReadOnly));

                // Systems holds battery, errors, sensor type and dump counter, in that order.
                Systems = systems;

                // Verification reads the same sensor values as the indication: temperatures and
                // pressures of the six sensors.
                Verifications = HeatInputs.Where(h => h.TemperaturesSensors != null).SelectMany(h => h.TemperaturesSensors).ToList();

                #endregion
            }
        }
    }
}
