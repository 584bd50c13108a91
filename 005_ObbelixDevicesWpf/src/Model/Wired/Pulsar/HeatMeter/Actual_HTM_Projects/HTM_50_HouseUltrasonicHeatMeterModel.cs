/*
 * Describes the product 50 house heat meter, built on the house variant of the base model. Its
 * Info node creates the model and identifies a device from its VersionInfo by product number
 * alone, with no modification check, reading static device information on a match. The model lists
 * its error bits, channels 0 to 20 and properties. It adds one informational event to the base
 * event list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base.GenericHeatMeterModel;

using Obbelix.Devices.Wpf.Info;

using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Helpers;

using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel;
using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums.CategoryKind;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects
{
    public sealed class HTM_50_HouseUltrasonicHeatMeterModel : GenericHouseHeatMeterModel
    {
        #region Public и internal свойства

        /// <summary>
        /// Factory entry returned on successful identification.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("707cf516-0157-470a-f71f-14a8a10709b2");

        #endregion

        #region Защищенные свойства

        /// <summary>
        /// Beyond the bits of the flat meters, 20 to 28 are included; 12 and 15 are not.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; } = new ulong[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28 };

        /// <summary>
        /// Range(0, 21) yields 21 indexes, 0 to 20, computed once per instance.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } = Enumerable.Range(0, 21).Select(p => (ulong)p).ToArray();

        /// <summary>
        /// Rebuilt on every read; Output1 has no Direction row here.
        /// </summary>
        protected override string[][] AvailablePropertyNames => new string[][]
        {
            new[] {"NetWorkingWithErrorsDuration"},
            new[] {"NetWorkingDuration"},
            new[] {"NetBatteryVoltage"},
            new[] {"NetPusleCablesParameters", "Output1", "Mode"},
            new[] {"NetPusleCablesParameters", "Output1", "Weight"},
            new[] {"NetPusleCablesParameters", "Output1", "Duration"},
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


        /// <summary>
        /// Extends the base event list with one single event under the device category, passing
        /// null for its fourth argument.
        /// </summary>
        protected override List<EventModel> GetEvents()
        {
            var events = base.GetEvents();
            // CategoryKind.Info is spelled out because a bare Info here would resolve to this
            // class's static Info field, not to the enum member brought in by using static.
            events.Add(CreateSingle("Прибор", "Блокировка pipe", 59907, null, CategoryKind.Info));

            return events;
        }

        #endregion

        public HTM_50_HouseUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage)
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
                return new HTM_50_HouseUltrasonicHeatMeterModel(storage);
            }

            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // No VersionInfo under VersionProperty yields feedback naming that property
                // instead of a verdict.
                if ((propertyScope[VersionProperty] is VersionInfo version) == false)
                {
                    return new PropertyIdentifyDeviceFeedback(VersionProperty);
                }

                // Only the product is checked, so any modification of product 50 is accepted; null
                // means no match.
                if (version.Product != 50)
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
