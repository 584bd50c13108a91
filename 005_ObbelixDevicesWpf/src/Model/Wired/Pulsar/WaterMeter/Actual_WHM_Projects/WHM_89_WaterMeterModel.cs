/*
 * Adapts the generic water meter model to the Pulsar device whose version reports product 89. It
 * narrows the inherited error and channel lists, adds error bits 13, 14 and 31 to both the error
 * mask and the event journal list, and picks the connection interface from the version
 * modification. A nested factory node recognises the device by its product number and presets its
 * archive channel mask and reverse-flow flag. The extra dashboard of emergency counters is
 * refreshed through an async command whenever summary info is requested, reading four counters
 * through the driver inside a connection task.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Info;
using static Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base.GenericWaterMeterDriver;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Commands;
using VersionInfo = Obbelix.Helpers.VersionInfo;


namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects
{
    public sealed class WHM_89_WaterMeterModel : GenericWaterMeterModel
    {
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
            "18845384-b0af-4a7e-8042-b7d3b3f1d265"
        );

        /// <summary>
        /// Bit indexes of the error word this model offers; 13, 14 and 31 must stay in step with
        /// the entries added in CreateErrorMask and GetErrorEvents.
        /// </summary>
        protected override List<ulong> AvailableErrorIndexes { get; } = new List<ulong>() {
            0ul,
            1ul,
            2ul,
            3ul,
            4ul,
            5ul,
            6ul,
            7ul,
            9ul,
            10ul,
            13ul,
            14ul,
            31ul,
        };
        /// <summary>
        /// Channel indexes 0, 1 and 7 correspond to the archive channel mask 131 set during
        /// identification (1 + 2 + 128).
        /// </summary>
        protected override List<ulong> AvailableChannelIndexes { get; } = new List<ulong>() {
            0ul,
            1ul,
            7ul
        };

        /// <summary>
        /// The four items are addressed by position in RefreshEmergencyDashboard, so their order
        /// here fixes which counter lands in which item.
        /// </summary>
        private DashboardModel emergencySituationsCountDashboard = new DashboardModel() {
            Name = "Счетчики нештатных ситуаций",
            Items = {
                new DashboardItem() { Header = "Магнитное поле" },
                new DashboardItem() { Header = "Реверсивный поток воды" },
                new DashboardItem() { Header = "Высокий расход" },
                new DashboardItem() { Header = "Низкий расход" },
            }
        };

        public WHM_89_WaterMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
            summaryInfo.IconName = "016";
            // The command must be assigned before DoSummaryInfoRequired runs, since that method
            // executes it without a null check.
            emergencySituationsCountDashboard.RefreshCommand = new AsyncCommand(RefreshEmergencyDashboard);
            summaryInfo.Dashboards.Add(emergencySituationsCountDashboard);
        }

        protected override List<string[]> AvailablePropertyNames
        {
            get
            {
                // A new list is built on each read; each inner array holds a single driver
                // property name.
                var result = new List<string[]>();
                result.Add(new string[] { nameof(GenericWaterMeterDriver.NetBatteryVoltage) });
                result.Add(new string[] { nameof(GenericWaterMeterDriver.NetConsumption) });
                return result;
            }
        }

        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            return ConsumptionMeterTypes.Mechanical;
        }

        protected override ConnectionInterfaceTypes GetConnectionInterface()
        {
            // Only the last decimal digit of the modification counts: 41 gives RS485, 24 gives
            // Lora, 30 gives Unknown.
            switch (this.Version.Modification % 10)
            {
                case 1:
                    return ConnectionInterfaceTypes.RS485;
                case 4:
                    return ConnectionInterfaceTypes.Lora;
                default:
                    return ConnectionInterfaceTypes.Unknown;
            }
        }

        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            // The base mask is extended rather than replaced, so the inherited bits keep their
            // texts and only bits 13, 14 and 31 are added.
            var basedResult = base.CreateErrorMask();

            basedResult.Add(13ul, "Дроссель 1");
            basedResult.Add(14ul, "Дроссель 2");
            basedResult.Add(31ul, "Вскрытие корпуса");
            return basedResult;
        }

        protected override bool CheckEventJournalSupported()
        {
            return true;
        }

        protected override List<EventModel> GetErrorEvents()
        {
            // Same three bits as in CreateErrorMask, here as warning-level journal events under
            // the same device category.
            var basedResult = base.GetErrorEvents();
            basedResult.Add(EventModel.CreateError("Прибор", "Дроссель 1", 13, CategoryKind.Warning));
            basedResult.Add(EventModel.CreateError("Прибор", "Дроссель 2", 14, CategoryKind.Warning));
            basedResult.Add(EventModel.CreateError("Прибор", "Вскрытие корпуса", 31, CategoryKind.Warning));
            return basedResult;
        }

        private async void RefreshEmergencyDashboard()
        {
            // The counters start as null so that, if the connection lambda never assigns them, the
            // matching dashboard item is cleared rather than showing stale text.
            UInt64? magnetSituationCounter = null;
            UInt64? reversiveFlowCounter = null;
            UInt64? highFlowCounter = null;
            UInt64? lowFlowCounter = null;

            await CreateConnectionTask(() =>
            {
                Log.Message("Чтение счетчиков нештатных ситуаций устройства «{0}»...", LoggerLevel.Info, this);
                // A fresh driver is created inside the connection task, and all four counters are
                // read through it in one session.
                var driver =this.CreateDriver();
                magnetSituationCounter = driver.NetMagnetSituationCounter;
                reversiveFlowCounter = driver.NetReversiveFlowSituationCounter;
                highFlowCounter = driver.NetHighFlowSituationCounter;
                lowFlowCounter = driver.NetLowFlowSituationCounter;
                Log.Message("Успешно прочитаны счетчики нештатных ситуаций устройства «{0}»", LoggerLevel.Success);
            });

            // Each counter packs two values: the upper 32 bits are shown as the count and the low
            // 16 bits, taken by the ushort cast, as seconds; for example 0x0000000500000078 shows
            // count 5 and 120 seconds.
            emergencySituationsCountDashboard.Items[0].Content = (magnetSituationCounter is null) ? null : $"кол-во: {magnetSituationCounter >> 32}, секунд: {(ushort)magnetSituationCounter.Value}";
            emergencySituationsCountDashboard.Items[1].Content = (reversiveFlowCounter is null) ? null : $"кол-во: {reversiveFlowCounter >> 32}, секунд: {(ushort)reversiveFlowCounter.Value}";
            emergencySituationsCountDashboard.Items[2].Content = (highFlowCounter is null) ? null : $"кол-во: {highFlowCounter >> 32}, секунд: {(ushort)highFlowCounter.Value}";
            emergencySituationsCountDashboard.Items[3].Content = (lowFlowCounter is null) ? null : $"кол-во: {lowFlowCounter >> 32}, секунд: {(ushort)lowFlowCounter.Value}";
            // Called only after all four items have been written.
            emergencySituationsCountDashboard.RefreshCommand.AsyncFinalize();
        }

        protected override void DoSummaryInfoRequired()
        {
            base.DoSummaryInfoRequired();
            // The base summary is refreshed first, then the counter dashboard is started through
            // the same command its refresh button uses.
            emergencySituationsCountDashboard.RefreshCommand.SafeExecute();
        }

        sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
            {
            }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new WHM_89_WaterMeterModel(storage);
            }

            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // Identification proceeds in rounds: without a version in the scope, the feedback
                // asks for the version property instead of deciding.
                var version = propertyScope[WHM_89_WaterMeterModel.VersionProperty] as VersionInfo;
                if (version is null)
                {
                    return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);
                }
                if (version.Product != 89)
                {
                    // Null signals that this node does not match the device, leaving the version
                    // to other factory nodes.
                    return null;
                }
                WHM_89_WaterMeterModel.ReadStaticDeviceInformation(context, propertyScope);
                // Value 131 is binary 10000011, enabling archive channels 0, 1 and 7.
                propertyScope.Set(archiveChannelsMaskProperty, 131u);
                propertyScope.Set(isReverseFlowEnabledProperty, true);
                return new SuccessIdentifyDeviceFeedback(WHM_89_WaterMeterModel.Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                // No per-property identification is done for this device, so every request gets
                // null.
                return null;
            }
        }
    }
}
