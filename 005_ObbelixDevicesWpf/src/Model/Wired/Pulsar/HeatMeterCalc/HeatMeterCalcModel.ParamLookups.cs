/*
 * Holds the static parameter catalogs of the heat meter calculator model: energy and pressure
 * parameters keyed by unit, plain parameter lists and three heat input slots. CreateHeatInput
 * turns one set of templates into parameter instances, gathers them by quantity and stores a new
 * HeatInput in the given slot. CreateLookup turns a group of factories into a unit-keyed lookup.
 * The setters are private, so these values can only be assigned inside Params. CurrentPulseInput
 * reads slot 0 each time, so it follows whatever HeatInput was last stored there.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Модель вычислителя расхода тепловой энергии
    /// </summary>
    public sealed partial class HeatMeterCalcModel
        : PulsarIotDeviceModel, IPulsarSerialResponsible
    {
        internal static partial class Params
        {
            /// <summary>
            /// Keyed by energy unit. Reading a unit with no parameters gives an empty sequence, not
            /// an exception, because that is how ILookup behaves.
            /// </summary>
            public static ILookup<HeatMeterCalcDriver.EnergyUnit, ParamKindInfo> ThermalEnergies1 { get; private set; }

            public static ILookup<HeatMeterCalcDriver.EnergyUnit, ParamKindInfo> ThermalEnergies2 { get; private set; }

            /// <summary>
            /// The pressure lookups below work the same way but are keyed by pressure unit.
            /// </summary>
            public static ILookup<HeatMeterCalcDriver.PressureUnit, ParamKindInfo> UpperLimits { get; private set; }

            public static ILookup<HeatMeterCalcDriver.PressureUnit, ParamKindInfo> Pressures1 { get; private set; }

            public static ILookup<HeatMeterCalcDriver.PressureUnit, ParamKindInfo> Pressures2 { get; private set; }

            public static ILookup<HeatMeterCalcDriver.PressureUnit, ParamKindInfo> PressuresByPipe1 { get; private set; }

            public static ILookup<HeatMeterCalcDriver.PressureUnit, ParamKindInfo> PressuresByPipe2 { get; private set; }

            public static IList<ParamKindInfo> Verifications { get; private set; }

            public static IList<ParamKindInfo> Systems { get; private set; }

            public static IList<ParamKindInfo> PulseInputs { get; private set; }

            public static ParamKindInfo TypeTemperatureSensors { get; private set; }

            public static IList<ParamKindInfo> PulseWeights { get; private set; }

            /// <summary>
            /// The array reference is fixed, but its items can be replaced. It starts with three
            /// default HeatInput objects, so reading a slot before CreateHeatInput has filled it
            /// gives a default object, not null. Valid indexes are 0 to 2.
            /// </summary>
            public static HeatInput[] HeatInputs { get; }
                = new HeatInput[] { new HeatInput(), new HeatInput(), new HeatInput() };

            public static ParamKindInfo SerialNumberParameter { get; private set; }

            /// <summary>
            /// This is re-read on every access. Replacing HeatInputs[0] therefore changes what it
            /// returns, with no extra update step.
            /// </summary>
            public static PulseInput CurrentPulseInput
                => HeatInputs[0].PulseInput;

            #region Methods

            /// <summary>
            /// Builds the HeatInput for one slot from one template set and overwrites
            /// HeatInputs[index]. An index outside 0 to 2 throws IndexOutOfRangeException, and the
            /// throw happens only at the final assignment, after all the lists have been built.
            /// </summary>
            private static void CreateHeatInput(
                int index, ref HeatInputTemplates templates)
            {
                // This is the only template that is built here. Its ParamKinds are not read later
                // in this method.
                templates.templateGroupTV.Build();

                // Each template contributes the Instance of every entry in its ParamKinds. Lists
                // are filled pipe 1, then 2, then 3. For example, if each pipe template yields two
                // instances, masses holds six, and pipe 2's instances are at positions 2 and 3.
                List<ParamKindInfo> masses
                    = new List<ParamKindInfo>();

                masses.AddRange(templates.templatePipeMass1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                masses.AddRange(templates.templatePipeMass2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                masses.AddRange(templates.templatePipeMass3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                // Volumes follow the same pipe 1, 2, 3 order as masses.
                List<ParamKindInfo> volumes
                    = new List<ParamKindInfo>();

                volumes.AddRange(templates.templatePipeVolume1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                volumes.AddRange(templates.templatePipeVolume2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                volumes.AddRange(templates.templatePipeVolume3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                // Temperatures also follow pipe order 1, 2, 3.
                List<ParamKindInfo> temperatures
                    = new List<ParamKindInfo>();

                temperatures.AddRange(templates.templatePipeTemperature1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                temperatures.AddRange(templates.templatePipeTemperature2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                temperatures.AddRange(templates.templatePipeTemperature3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                // Gathered by kind, then by pipe: volume flow for pipes 1 to 3, then mass flow for
                // pipes 1 to 3, then volume increments for pipes 1 to 3. If each template yields
                // one instance, mass flow for pipe 1 lands at position 3 and the volume increment
                // for pipe 1 at position 6.
                List<ParamKindInfo> sensorFlowParameters
                   = new List<ParamKindInfo>();

                sensorFlowParameters.AddRange(templates.templateVolumeSpend1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateVolumeSpend2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateVolumeSpend3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateMassSpend1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateMassSpend2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateMassSpend3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateVolumeIncrement1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateVolumeIncrement2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorFlowParameters.AddRange(templates.templateVolumeIncrement3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                // Temperatures for pipes 1 to 3 come first, then the delta temperature parameters
                // at the end.
                List<ParamKindInfo> sensorTemperatureParameters
                   = new List<ParamKindInfo>();

                sensorTemperatureParameters.AddRange(templates.templateTemperature1.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorTemperatureParameters.AddRange(templates.templateTemperature2.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorTemperatureParameters.AddRange(templates.templateTemperature3.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                sensorTemperatureParameters.AddRange(templates.templateDeltaTemperature.ParamKinds
                    .Select(parameter => parameter.Instance).ToList());

                // Heating power and hot-water power take only the first entry of their templates;
                // any further entries are ignored. The time, error and mask lists are passed in
                // the same way as the other lists, one instance for each ParamKinds entry, in
                // template order.
                HeatInputs[index]
                    = new HeatInput(
                            templates.templateThermalPowerHeating.ParamKinds[0].Instance,
                            templates.templateThermalPowerGVS.ParamKinds[0].Instance,
                            masses, volumes, temperatures,
                            templates.templateTimeNormalWork.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                            templates.templateTimeError.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                            templates.templatePowerError.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                            templates.templateMinError.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                            templates.templateMaxError.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                            templates.templateDeltaError.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                            templates.templateRefusalError.ParamKinds
                                .Select(parameter => parameter.Instance).ToList(),
                        sensorFlowParameters, sensorTemperatureParameters,
                        templates.templateMaskError.ParamKinds
                            .Select(parameter => parameter.Instance).ToList());
            }

            /// <summary>
            /// Flattens every factory into its parameter instances and groups them by the unit
            /// mapped from each instance's UnitType. The indexer on map throws KeyNotFoundException
            /// for a unit with no entry.
            /// </summary>
            private static ILookup<TEnum, ParamKindInfo> CreateLookup<TEnum>(
                IEnumerable<PulsarDeviceModel.ChannelParamDataInfoFactory> parameters,
                IReadOnlyDictionary<ValueUnit, TEnum> map)
                => parameters
                    .SelectMany(
                        parameter => parameter.ParamKinds.Select(
                            resultParameter => resultParameter.Instance),
                        (parameter, resultParameter) => new
                        {
                            Unit = parameter.Unit,
                            Parameter = resultParameter
                        })
                    .ToLookup(parameter => map[parameter.Unit], parameter => parameter.Parameter);

            #endregion
        }
    }
}
