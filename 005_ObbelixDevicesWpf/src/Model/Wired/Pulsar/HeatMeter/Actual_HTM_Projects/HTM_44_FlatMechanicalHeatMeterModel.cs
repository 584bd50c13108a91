/*
 * Adds the flat mechanical heat meter, product code 44, to the generic heat-meter model. A nested
 * factory node matches the product code from the version property and creates the model. The
 * overrides limit the exposed properties, error bits and channels, and turn bits 13 and 14 into
 * choke open/short faults. These two bits are added both to the error mask and to the event list
 * as alarms.
 */
using System;
using System.Collections.Generic;

using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Actual_HTM_Projects;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects
{
    public class HTM_44_FlatMechanicalHeatMeterModel : Base.GenericHeatMeterModel
    {
        /// <summary>
        /// The factory entry for this model, with no child properties; identification success
        /// feedback returns this same instance.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
            "599bd5c0-284e-45b9-c6dc-1f26eeca21e2"
            );

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
            {
            }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new HTM_44_FlatMechanicalHeatMeterModel(storage);
            }

            /// <summary>
            /// When the version property is missing, the method returns feedback requesting it. It
            /// returns null when the product code is not 44 and success after reading static
            /// information. A version with product 42, for example, yields null.
            /// </summary>
            public IdentifyDeviceFeedback IdentifyDevice(
                BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                VersionInfo version = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
                if (version is null)
                    return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

                if (version.Product != 44)
                    return null;

                Base.GenericHeatMeterModel.ReadStaticDeviceInformation(context, propertyScope);
                return new SuccessIdentifyDeviceFeedback(Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(
                BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // Identification per property is not supported here, and any call throws.
                throw new NotSupportedException();
            }
        }

        public HTM_44_FlatMechanicalHeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// The property list is shorter than the ultrasonic model's: only Output1 of the pulse
        /// cable parameters is exposed, and there is an extra M-Bus network address entry. A new
        /// array is built on every access.
        /// </summary>
        protected override string[][] AvailablePropertyNames
            => new[]
            {
                new[] {"NetWorkingWithErrorsDuration"},
                new[] {"NetBatteryVoltage"},
                new[] {"NetPusleCablesParameters", "Output1", "Mode"},
                new[] {"NetPusleCablesParameters", "Output1", "Weight"},
                new[] {"NetPusleCablesParameters", "Output1", "Duration"},
                new[] {"NetMBusNetworkAddress"},
                new[] {"NetConsumption"},
                new[] {"NetTemperatureDifference"},
                new[] {"NetPower"}
            };

        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Mechanical;
        }

        /// <summary>
        /// Adds bits 13 and 14 for the two chokes. Add throws if the base mask already holds either
        /// key.
        /// </summary>
        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            IDictionary<ulong, string> errorMask = base.CreateErrorMask();
            errorMask.Add(13, "Обрыв/замыкание дросселя 1");
            errorMask.Add(14, "Обрыв/замыкание дросселя 2");
            return errorMask;
        }

        /// <summary>
        /// Only these error bits are offered. Bits 6–8, 11, 12 and 15 are omitted, and 13 and 14
        /// match the added mask entries.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; }
        = 
        {
            0, 1, 2, 3, 4, 5, 9, 10, 13, 14, 16, 17, 18, 19
        };

        /// <summary>
        /// Exposes channels 0, 2, 3, 4, 6 and 7 only.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } =
        {
            0, 2, 3, 4, 6, 7
        };

        /// <summary>
        /// Both choke faults are added as alarms, not warnings, under the flowmeter group.
        /// </summary>
        protected override List<EventModel> GetErrorEvents()
        {
            List<EventModel> errors = base.GetErrorEvents();
            errors.Add(EventModel.CreateError("Расходомер", "Обрыв/Замыкание дроселя 1", 13, CategoryKind.Alarm));
            errors.Add(EventModel.CreateError("Расходомер", "Обрыв/Замыкание дроселя 2", 14, CategoryKind.Alarm));
            return errors;
        }
    }
}
