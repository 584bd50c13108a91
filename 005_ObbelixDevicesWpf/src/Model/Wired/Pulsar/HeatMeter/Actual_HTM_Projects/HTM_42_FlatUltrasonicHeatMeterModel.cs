/*
 * Adds the flat ultrasonic heat meter, product code 42, to the generic heat-meter model. A nested
 * factory node recognises the device from the version property in the identification scope and
 * creates the model. The overrides then narrow the network properties, error bits and channels
 * that the base exposes, and add two ultrasonic error entries. Identification needs the version
 * property in the scope: without it the node returns feedback naming that property instead of
 * deciding. Error bits 13 and 14 appear in the mask, in the event list and in
 * AvailableErrorIndexes, so all three stay in step.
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
    public sealed class HTM_42_FlatUltrasonicHeatMeterModel : Base.GenericHeatMeterModel
    {
        /// <summary>
        /// The factory entry for this model, with a fixed id and no child properties;
        /// identification success feedback returns this same instance.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
            "899A3F9E-1F9C-4A6A-C1E7-DB6413D8405B"
            );

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
            {
            }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new HTM_42_FlatUltrasonicHeatMeterModel(storage);
            }

            /// <summary>
            /// There are three outcomes: feedback asking for the version property when the scope
            /// lacks it, null when the product code is not 42 (for example a product 44 meter), and
            /// success once static information has been read.
            /// </summary>
            public IdentifyDeviceFeedback IdentifyDevice(
                BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                VersionInfo version = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
                if (version is null)
                    return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

                if (version.Product != 42)
                    return null;

                // Static device information is read into the scope only after the product code has
                // matched, so devices of other products cost no extra reads here.
                Base.GenericHeatMeterModel.ReadStaticDeviceInformation(context, propertyScope);
                return new SuccessIdentifyDeviceFeedback(Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(
                BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // Identification per property is not supported for this model, and any call
                // throws.
                throw new NotSupportedException();
            }
        }

        public HTM_42_FlatUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Each inner array is one entry, and the longer arrays name the path from the outer group
        /// down to the leaf property. Because the property is expression-bodied, every access
        /// builds a new array.
        /// </summary>
        protected override string[][] AvailablePropertyNames
            => new[]
            {
                new[] {"NetWorkingWithErrorsDuration"},
                new[] {"NetWorkingDuration"},
                new[] {"NetBatteryVoltage"},
                new[] {"NetPusleCablesParameters", "Output1", "Mode"},
                new[] {"NetPusleCablesParameters", "Output1", "Weight"},
                new[] {"NetPusleCablesParameters", "Output1", "Duration"},
                new[] {"NetPusleCablesParameters", "Output2", "Mode"},
                new[] {"NetPusleCablesParameters", "Output2", "Weight"},
                new[] {"NetPusleCablesParameters", "Output2", "Duration"},
                new[] {"NetPusleCablesParameters", "Output2", "Direction"},
                new[] {"NetPusleCablesParameters", "Input1", "Weight"},
                new[] {"NetPusleCablesParameters", "Input1", "MinimalPulse"},
                new[] {"NetPusleCablesParameters", "Input2", "Weight"},
                new[] {"NetPusleCablesParameters", "Input2", "MinimalPulse"},
                new[] {"NetPusleCablesParameters", "Input3", "Weight"},
                new[] {"NetPusleCablesParameters", "Input3", "MinimalPulse"},
                new[] {"NetPusleCablesParameters", "Input4", "Weight"},
                new[] {"NetPusleCablesParameters", "Input4", "MinimalPulse"},
                new[] {"NetConsumption"},
                new[] {"NetTemperatureDifference"},
                new[] {"NetMicrocontrollerTemperature"},
                new[] {"NetPower"}
            };

        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Ultrasonic;
        }

        /// <summary>
        /// Extends the base mask with bits 13 and 14. IDictionary.Add throws if a key already
        /// exists, so the base mask must not already contain either bit.
        /// </summary>
        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            IDictionary<ulong, string> errorMask = base.CreateErrorMask();
            errorMask.Add(13, "Высокий уровень акустического шума");
            errorMask.Add(14, "Низкий уровень ультразвука");
            return errorMask;
        }

        /// <summary>
        /// Bits 12 and 15 are left out, while 13 and 14 match the two entries added in
        /// CreateErrorMask and GetErrorEvents.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; }
            = 
            {
                0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 16, 17, 18, 19
            };

        /// <summary>
        /// Channels 1 and 5 are not exposed for this model.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } =
            {
                0, 2, 3, 4, 6, 7, 8, 9, 10, 11
            };

        /// <summary>
        /// Both added events are warnings under the same group. Only bit 14 carries an extra
        /// description, which says that flow cannot be measured because of interference in the
        /// acoustic channel.
        /// </summary>
        protected override List<EventModel> GetErrorEvents()
        {
            List<EventModel> errors = base.GetErrorEvents();
            errors.Add(EventModel.CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 13,
                CategoryKind.Warning));
            errors.Add(EventModel.CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 14,
                CategoryKind.Warning, "Измерение расхода невозможно из-за помех в акустическом канале"));
            return errors;
        }
    }
}
