/*
 * Describes the product 45 heat meter with an ultrasonic flow meter, accepted when the tens digit
 * of its modification is 1, while the mechanical 45 model takes 0. Its Info node creates the model
 * and identifies it from the VersionInfo in a property scope, reading static device information
 * only once the device matches. The model restricts the base class to its error bits, channels and
 * properties. It adds two ultrasonic chip errors, 13 and 14, with Warning severity.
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
    public sealed class HTM_45_FlatUltrasonicHeatMeterModel : GenericHeatMeterModel
    {
        #region Public и internal свойства

        /// <summary>
        /// Factory entry returned by IdentifyDevice on success, tying a recognised device to the
        /// node that builds its model.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("c88f13ff-82a8-4c4f-9b3e-5d92b88446e8");

        #endregion

        #region Защищенные свойства

        /// <summary>
        /// Compared with the mechanical 45 model, this includes 11 and drops 12 and 15; 13 and 14
        /// match the bits added below.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; } = new ulong[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 16, 17, 18, 19 };

        /// <summary>
        /// Same channel set as the mechanical 45 model: 0 and 2 to 11.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } = new ulong[] { 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };

        /// <summary>
        /// Rebuilt on every read; it differs from the mechanical 45 list only by the
        /// microcontroller temperature row.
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
            new[] {"NetMicrocontrollerTemperature"},
            new[] {"NetPower"},
        };

        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Ultrasonic;
        }

        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            // Extends the base mask with Add, which throws per the IDictionary contract if the
            // base already uses 13 or 14.
            var dictionary = base.CreateErrorMask();
            dictionary.Add(13, "Высокий уровень акустического шума");
            dictionary.Add(14, "Низкий уровень ультразвука");

            return dictionary;
        }

        protected override List<EventModel> GetErrorEvents()
        {
            // Bit indexes match the mask entries; both events are Warning, and the second also
            // carries a longer explanation string.
            var events = base.GetErrorEvents();
            events.Add(CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 13, Warning));
            events.Add(CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 14, Warning, "Измерение расхода невозможно из-за помех в акустическом канале"));

            return events;
        }

        #endregion

        public HTM_45_FlatUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage)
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
                return new HTM_45_FlatUltrasonicHeatMeterModel(storage);
            }

            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // Without a VersionInfo under VersionProperty, feedback naming that property is
                // returned instead of a verdict.
                if ((propertyScope[VersionProperty] is VersionInfo version) == false)
                {
                    return new PropertyIdentifyDeviceFeedback(VersionProperty);
                }

                if (version.Product != 45)
                {
                    return null;
                }

                // The tens digit of Modification must be 1: 112 gives 11 % 10 = 1 and matches,
                // while 103 gives 0 and does not; null means not this model.
                if (version.Modification / 10 % 10 != 1)
                {
                    return null;
                }

                // Static information is read only for an accepted device, just before success.
                ReadStaticDeviceInformation(context, propertyScope);

                return new SuccessIdentifyDeviceFeedback(Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // Property-level identification always returns null.
                return null;
            }
        }
    }
}
