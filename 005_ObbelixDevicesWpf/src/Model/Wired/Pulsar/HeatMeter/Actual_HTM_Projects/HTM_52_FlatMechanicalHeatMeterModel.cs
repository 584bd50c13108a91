/*
 * Describes the product 52 heat meter with a mechanical flow meter. Its Info node creates the
 * model and accepts a device whose VersionInfo reports product 52 with any modification, reading
 * static device information once matched. The model exposes a narrower set of error bits, channels
 * and properties than the 45 models. It adds flow meter errors 13 to 15, with Alarm severity, to
 * both the error mask and the event list.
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
    public class HTM_52_FlatMechanicalHeatMeterModel : GenericHeatMeterModel
    {
        #region Public и internal свойства

        /// <summary>
        /// Factory entry returned on successful identification.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("8b692745-0401-4df9-ef0c-e60a8e9adbe3");

        #endregion

        #region Защищенные свойства

        /// <summary>
        /// Bits 6 to 8, 11 and 12 are absent; 13 to 15 cover the entries added below.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; } = new ulong[] { 0, 1, 2, 3, 4, 5, 9, 10, 13, 14, 15, 16, 17, 18, 19 };

        /// <summary>
        /// Only six channels: 0, 2, 3, 4, 6 and 7.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } = new ulong[] { 0, 2, 3, 4, 6, 7 };

        /// <summary>
        /// Rebuilt on every read; only Output1 pulse settings appear, with no input rows and no
        /// NetWorkingDuration row.
        /// </summary>
        protected override string[][] AvailablePropertyNames => new string[][]
        {
            new[] {"NetWorkingWithErrorsDuration"},
            new[] {"NetBatteryVoltage"},
            new[] {"NetPusleCablesParameters", "Output1", "Mode"},
            new[] {"NetPusleCablesParameters", "Output1", "Weight"},
            new[] {"NetPusleCablesParameters", "Output1", "Duration"},
            new[] {"NetMBusNetworkAddress"},
            new[] {"NetConsumption"},
            new[] {"NetTemperatureDifference"},
            new[] {"NetMicrocontrollerTemperature"},
            new[] {"NetPower"},
        };

        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Mechanical;
        }

        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            // Add throws, per the IDictionary contract, if the base mask already holds 13, 14 or
            // 15.
            var dictionary = base.CreateErrorMask();
            dictionary.Add(13, "Низкий контраст");
            dictionary.Add(14, "Низкая добротность");
            dictionary.Add(15, "Высокая добротность");

            return dictionary;
        }

        protected override List<EventModel> GetErrorEvents()
        {
            // Event indexes mirror the mask keys, so each added bit has both a label and an event.
            var events = base.GetErrorEvents();
            events.Add(CreateError("Расходомер", "Низкий контраст", 13, Alarm));
            events.Add(CreateError("Расходомер", "Низкая добротность", 14, Alarm));
            events.Add(CreateError("Расходомер", "Высокая добротность", 15, Alarm));

            return events;
        }

        #endregion

        public HTM_52_FlatMechanicalHeatMeterModel(PropertyDeviceInfoStorage storage)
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
                return new HTM_52_FlatMechanicalHeatMeterModel(storage);
            }

            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // Without a VersionInfo, feedback naming VersionProperty is returned rather than a
                // verdict.
                if ((propertyScope[VersionProperty] is VersionInfo version) == false)
                {
                    return new PropertyIdentifyDeviceFeedback(VersionProperty);
                }

                // Product alone decides; null means no match.
                if (version.Product != 52)
                {
                    return null;
                }


                // Reached only for an accepted device.
                ReadStaticDeviceInformation(context, propertyScope);

                return new SuccessIdentifyDeviceFeedback(Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // Always null: there is no per-property identification.
                return null;
            }
        }
    }
}
