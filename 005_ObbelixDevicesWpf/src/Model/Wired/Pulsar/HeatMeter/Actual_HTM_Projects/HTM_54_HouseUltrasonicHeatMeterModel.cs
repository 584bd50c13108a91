/*
 * Describes the product 54 house heat meter, built on the house variant of the base model. Its
 * Info node creates the model and accepts any device whose VersionInfo reports product 54, reading
 * static device information once matched. Unlike the product 50 model, its channel count depends
 * on the device's software version and it adds no events of its own. It also lists a second pulse
 * output among its properties.
 */
using System;
using System.Linq;

using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base.GenericHeatMeterModel;

using Obbelix.Devices.Wpf.Info;

using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base;
using Obbelix.Helpers;

using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.EventModel;
using static Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums.CategoryKind;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects
{
    public sealed class HTM_54_HouseUltrasonicHeatMeterModel : GenericHouseHeatMeterModel
    {
        #region Public и internal свойства

        /// <summary>
        /// Factory entry returned on successful identification.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("1bb669b5-a308-4fd3-8d81-a60ba62325a1");

        #endregion

        #region Защищенные свойства

        /// <summary>
        /// Same bit set as the product 50 model, including 20 to 28.
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; } = new ulong[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28 };

        /// <summary>
        /// Expression-bodied, so it is recomputed from Version on each read rather than fixed at
        /// construction: software 4 or above gives 21 channels, 0 to 20, while software 3 gives 20,
        /// 0 to 19.
        /// </summary>
        protected override ulong[] AvailableChannelIndexes => Version.Software >= 4 ? Enumerable.Range(0, 21).Select(p => (ulong)p).ToArray() : Enumerable.Range(0, 20).Select(p => (ulong)p).ToArray();

        /// <summary>
        /// Rebuilt on every read; Output2 has its own mode, weight, duration and direction rows
        /// beside those of Output1.
        /// </summary>
        protected override string[][] AvailablePropertyNames => new string[][]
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
            new[] {"NetMBusNetworkAddress"},
            new[] {"NetConsumption"},
            new[] {"NetTemperatureDifference"},
            new[] {"NetMicrocontrollerTemperature"},
            new[] {"NetPower"},
        };

        #endregion


        public HTM_54_HouseUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage)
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
                return new HTM_54_HouseUltrasonicHeatMeterModel(storage);
            }

            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // Without a VersionInfo under VersionProperty, feedback naming that property
                // replaces a verdict.
                if ((propertyScope[VersionProperty] is VersionInfo version) == false)
                {
                    return new PropertyIdentifyDeviceFeedback(VersionProperty);
                }

                // Product alone decides; null means no match.
                if (version.Product != 54)
                {
                    return null;
                }


                // Runs only for an accepted device, before success is reported.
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
