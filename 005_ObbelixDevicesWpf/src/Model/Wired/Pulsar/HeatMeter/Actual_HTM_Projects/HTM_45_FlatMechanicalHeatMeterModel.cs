/*
 * Describes the product 45 heat meter with a mechanical flow meter, told apart from the ultrasonic
 * 45 model by the tens digit of its modification. The public Info node creates the model through
 * CreateInternal and recognises a device through IdentifyDevice, which reads static device
 * information only after a match. The model narrows the base class to the error bits, channels and
 * properties that apply. It also adds flow meter errors 13 to 15 to both the error mask and the
 * event list.
 */
using System.Collections.Generic;

using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base.GenericHeatMeterModel;

using Obbelix.Devices.Wpf.Info;

using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Helpers;

using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel;
using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums.CategoryKind;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects
{
    public class HTM_45_FlatMechanicalHeatMeterModel : GenericHeatMeterModel
    {
        #region Public и internal свойства

        /// <summary>
        /// Single factory entry for this model; IdentifyDevice hands it back on success, so a
        /// matched device and its factory are the same object.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("033fcb2b-2604-4177-d401-48b396a4c8c0");

        #endregion

        #region Защищенные свойства

        /// <summary>
        /// Set once per instance; 11 is left out, while 13, 14 and 15, which the overrides below
        /// add, are included.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; } = new ulong[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 13, 14, 15, 16, 17, 18, 19 };

        /// <summary>
        /// Runs 0 and 2 to 11; index 1 is skipped.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } = new ulong[] { 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };

        /// <summary>
        /// Expression-bodied, so every read builds a new array; three-name rows share the leading
        /// name and split by output or input and then by field.
        /// </summary>
        protected override string[][] AvailablePropertyNames => new string[][]
        {
            new[] {"NetWorkingWithErrorsDuration"},
            new[] {"NetWorkingDuration"},
            new[] {"NetBatteryVoltage"},
            new[] {"NetPusleCablesParameters", "Output1", "Mode"},
            new[] {"NetPusleCablesParameters", "Output1", "Weight"},
            new[] {"NetPusleCablesParameters", "Output1", "Duration"},
            new[] {"NetPusleCablesParameters", "Output1", "Direction"},
            new[] {"NetPusleCablesParameters", "Input1", "Weight"},
            new[] {"NetPusleCablesParameters", "Input1", "MinimalPulse"},
            new[] {"NetPusleCablesParameters", "Input2", "Weight"},
            new[] {"NetPusleCablesParameters", "Input2", "MinimalPulse"},
            new[] {"NetPusleCablesParameters", "Input3", "Weight"},
            new[] {"NetPusleCablesParameters", "Input3", "MinimalPulse"},
            new[] {"NetPusleCablesParameters", "Input4", "Weight"},
            new[] {"NetPusleCablesParameters", "Input4", "MinimalPulse"},
            new[] {"NetMBusNetworkAddress"},
            new[] {"NetConsumption"},
            new[] {"NetTemperatureDifference"},
            new[] {"NetPower"},
        };

        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Mechanical;
        }

        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            // Uses Add rather than the indexer, so by the IDictionary contract a key the base mask
            // already holds throws instead of being replaced.
            var dictionary = base.CreateErrorMask();
            dictionary.Add(13, "Низкий контраст");
            dictionary.Add(14, "Низкая добротность");
            dictionary.Add(15, "Высокая добротность");

            return dictionary;
        }

        protected override List<EventModel> GetErrorEvents()
        {
            // Each event reuses the bit index of the matching mask entry, under the flow meter
            // category with Alarm severity.
            var events = base.GetErrorEvents();
            events.Add(CreateError("Расходомер", "Низкий контраст", 13, Alarm));
            events.Add(CreateError("Расходомер", "Низкая добротность", 14, Alarm));
            events.Add(CreateError("Расходомер", "Высокая добротность", 15, Alarm));

            return events;
        }

        #endregion

        public HTM_45_FlatMechanicalHeatMeterModel(PropertyDeviceInfoStorage storage)
            : base(storage)
        {
        }

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs)
                : base(id, childs)
            {
            }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new HTM_45_FlatMechanicalHeatMeterModel(storage);
            }

            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // A missing or non-VersionInfo value yields feedback naming VersionProperty rather
                // than a verdict.
                if ((propertyScope[VersionProperty] is VersionInfo version) == false)
                {
                    return new PropertyIdentifyDeviceFeedback(VersionProperty);
                }

                if (version.Product != 45)
                {
                    return null;
                }

                // Takes the tens digit of Modification: 103 gives 10 % 10 = 0 and matches here,
                // while 112 gives 11 % 10 = 1 and falls to the ultrasonic 45 node; null means no
                // match.
                if (version.Modification / 10 % 10 != 0)
                {
                    return null;
                }

                // Reached only for an accepted device, before success is reported.
                ReadStaticDeviceInformation(context, propertyScope);

                return new SuccessIdentifyDeviceFeedback(Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // No property-level identification; every property gets null.
                return null;
            }
        }
    }
}
