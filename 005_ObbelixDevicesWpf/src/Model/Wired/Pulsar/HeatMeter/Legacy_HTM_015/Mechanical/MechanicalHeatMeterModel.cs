/*
 * Models the legacy product 15 mechanical heat meter whose modification number has a tens digit of
 * zero. Identification checks the version, passes the serial-number result through, and on success
 * reads the universal-mode flag through a driver into the scope; the constructor later reads that
 * flag from storage and shows it on the about dashboard. The parameter list splices energy and
 * error parameters into the base sequence. The nested Params class builds the archivable error,
 * heat-energy and cold-energy channels that GetArchiveChannels appends. ErrorMap labels error bits
 * 0–18, and GetEvents defines one event for each of these bits.
 */
using System;

using System.Collections.Generic;

using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Mechanical
{
    public class MechanicalHeatMeterModel : HeatMeterModel
    {
        /// <summary>
        /// Listed as a child of Info. IdentifyDevice writes it into the scope, and the constructor
        /// reads it back from storage.
        /// </summary>
        public static readonly BoolPropertyDeviceInfo isUniversalModeEnabledProperty = new BoolPropertyDeviceInfo(
            "aefdf014-ba05-462b-8db1-347f2107abe8", false);

        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
            "b3824f70-be36-478b-b868-71110d3d5c17",
            isUniversalModeEnabledProperty
            );

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
            {
            }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new MechanicalHeatMeterModel(storage);
            }

            /// <summary>
            /// Unlike the newer models, a missing version property yields null rather than a
            /// request for it. Each failed check returns null, and a serial-number result that is
            /// not success is returned unchanged.
            /// </summary>
            IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(
                BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                VersionInfo v = propertyScope[PulsarIotDeviceModel.VersionProperty] as VersionInfo;
                if (v == null)
                    return null;
                if (v.Product != 15)
                    return null;
                // Integer division keeps only the tens digit. Modification 7 gives 0 and passes,
                // while 12 gives 1 and is rejected.
                if (v.Modification / 10 != 0)
                    return null;
                var feedback = IdentifyOnSerialNumberDevice(context, propertyScope, Info);
                if (!(feedback is SuccessIdentifyDeviceFeedback))
                    return feedback;

                // The cast requires the context to be a PulsarDeviceModel and throws
                // InvalidCastException otherwise.
                PulsarDeviceModel device = (PulsarDeviceModel)context;
                var driver = device.CreateDriver<MechanicalHeatMeterDriver>();
                // The flag is stored in the scope inside the delegate. The returned feedback is
                // still the serial-number success result.
                device.DriverProcessing(delegate
                    {
                        Log.Message(
                            "Чтение статуса универсального режима устройства «{0}»...", LoggerLevel.Info, device);

                        bool isUniversalModeEnabled = driver.NetEnergyAndTemperatureMeteringInfo.NetIsUniversalModeEnabled;
                        Log.Message(
                            "Успешно прочитан статус универсального режима", LoggerLevel.Done);
                        propertyScope.Set(isUniversalModeEnabledProperty, isUniversalModeEnabled);
                    }
                );

                return feedback;
            }

            IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(
                BaseDeviceModel context, PropertyDeviceInfoScope propertyScope,
                PropertyDeviceInfo property)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The flag read from storage sets the dashboard row to "Включен" when true and "Выключен"
        /// when false.
        /// </summary>
        public MechanicalHeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
            this.summaryInfo.IconName = "015";
            bool isUniversalModeEnabled = storage.Get(isUniversalModeEnabledProperty);
            this.aboutDashboard.Add("Универсальный режим", isUniversalModeEnabled ? "Включен" : "Выключен");
        }

        public override IEnumerable<ParamKindInfo> ParamSet => GetParamSet();

        /// <summary>
        /// Lazily walks base.ParamSet and yields extra parameters right after certain entries.
        /// After a parameter whose parent is named exactly "Мощность", it adds cold energy for Cold
        /// or Mixed accounting and heat energy for Heat or Mixed, so Mixed yields the power
        /// parameter, then energyCold, then energyHeat. After a parent whose name contains
        /// "Температура прибора", it adds the errors parameter. EnergyAccountingType is read again
        /// on every enumeration, and each parameter must have a non-null Parent.
        /// </summary>
        private new IEnumerable<ParamKindInfo> GetParamSet()
        {
            foreach (var param in base.ParamSet)
            {
                yield return param;
                if (param.Parent.Name == "Мощность")
                {
                    if (this.EnergyAccountingType == HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType.Cold
                        || this.EnergyAccountingType == HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType.Mixed)
                    {
                        yield return Params.energyCold;
                    }

                    if (this.EnergyAccountingType == HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType.Heat
                        || this.EnergyAccountingType == HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType.Mixed)
                    {
                        yield return Params.energyHeat;
                    }
                }

                if (param.Parent.Name.Contains("Температура прибора"))
                {
                    yield return Params.errors;
                }
            }
        }

        /// <summary>
        /// Routes the base driver factory to the typed CreateDriver, so the base works with a
        /// MechanicalHeatMeterDriver.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            return CreateDriver();
        }

        public MechanicalHeatMeterDriver CreateDriver()
        {
            return CreateDriver<MechanicalHeatMeterDriver>();
        }

        /// <summary>
        /// Copies the incoming channels into a new list, so the caller's sequence is untouched. It
        /// then appends the error, heat and cold channels in that order before the base builds the
        /// archive parameters.
        /// </summary>
        protected override IEnumerable<ParamKindInfo> GetArchiveChannels(
            IEnumerable<ChannelParamDataInfo> archivableChannels)
        {
            List<ChannelParamDataInfo> channels
                = new List<ChannelParamDataInfo>(archivableChannels);
            channels.AddRange(MechanicalHeatMeterModel.Params.ArchivableChannels);
            return base.GetArchiveChannels(channels);
        }

        /// <summary>
        /// Appends one event for each error bit from 0 to 18 to the base events, using a lambda
        /// that is invoked immediately. Only bits 5–7 carry extra descriptions, and bits 8–18 are
        /// warnings while 0–6 are alarms.
        /// </summary>
        protected override List<EventModel> GetEvents()
        {
            List<EventModel> errors = base.GetEvents();
            errors.AddRange(
                new Func<List<EventModel>>(
                    () => {
                        List<EventModel> events = new List<EventModel>();
                        events.Add(EventModel.CreateError("Прибор", "Батарея питания разрядилась", 0, CategoryKind.Alarm, null, null));
                        events.Add(EventModel.CreateError("Прибор", "Ошибка чтения/записи EEPROM", 1, CategoryKind.Alarm, null, null));
                        events.Add(EventModel.CreateError("Прибор", "Сброс ОЗУ", 2, CategoryKind.Alarm, null, null));
                        events.Add(EventModel.CreateError("Прибор", "Неисправность часового кварца", 3, CategoryKind.Alarm, null, null));
                        events.Add(EventModel.CreateError("Радиоканал", "Неисправность RF трансивера", 4, CategoryKind.Alarm, null, null));
                        events.Add(EventModel.CreateError("Датчики", "Подающий термометр", 5, CategoryKind.Alarm, "Неисправность термометра в подающем трубопроводе", null));
                        events.Add(EventModel.CreateError("Датчики", "Обратный термометр", 6, CategoryKind.Alarm, "Неисправность термометра в обратном трубопроводе", null));
                        events.Add(EventModel.CreateError("Датчики", "Перепад температур", 7, CategoryKind.Warning, "Температура подачи меньше температуры обратки", null));
                        events.Add(EventModel.CreateError("Детектор металла", "Нет данных", 8, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Ошибка CRC", 9, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Ошибка записи", 10, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Замкнут геркон", 11, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Низкий контраст", 12, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Низкая добротность", 13, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Высокая добротность", 14, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Детектор металла", "Обрыв провода", 15, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Расходомер", "Низкий расход", 16, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Расходомер", "Высокий расход", 17, CategoryKind.Warning, null, null));
                        events.Add(EventModel.CreateError("Датчики", "Договорной перепад температур", 18, CategoryKind.Warning, null, null));
                        return events;
                    }
                    )()
            );
            return errors;
        }

        /// <summary>
        /// Maps each error bit to a short label for the error-mask format of the "Ошибки" channel.
        /// Bits 8–15 share one label here, although GetEvents gives them separate texts.
        /// </summary>
        public static Dictionary<byte, string> ErrorMap { get; } = new Dictionary<byte, string>
            {
                {0, "батарея питания"},
                {1, "EEPROM"},
                {2, "Сброс ОЗУ"},
                {3, "неисправность часового кварца"},
                {4, "неисправность RF"},
                {5, "подающий термометр"},
                {6, "обратный термометр"},
                {7, "перепад температур"},
                {8, "измеритель расхода"},
                {9, "измеритель расхода"},
                {10, "измеритель расхода"},
                {11, "измеритель расхода"},
                {12, "измеритель расхода"},
                {13, "измеритель расхода"},
                {14, "измеритель расхода"},
                {15, "измеритель расхода"},
                {16, "низкий расход"},
                {17, "высокий расход"},
                {18, "договорной перепад температур"}
            };

        /// <summary>
        /// Hides the base Params with new. The static constructor fills every field, so these
        /// values are ready before any of them is read.
        /// </summary>
        protected new class Params : HeatMeterModel.Params
        {
            public static readonly ParamKindInfo energyHeat;

            public static readonly ParamKindInfo energyCold;

            public static readonly ParamKindInfo errors;

            internal static readonly IList<PulsarDeviceModel.ChannelParamDataInfo> ArchivableChannels;

            static Params()
            {
                // The list must exist before any channel is added to it further down.
                ArchivableChannels = new List<PulsarDeviceModel.ChannelParamDataInfo>();

                // The error channel belongs to the interval group, and its values are formatted
                // from ErrorMap. It goes into ArchivableChannels but not into the "Энергии" group.
                PulsarDeviceModel.ChannelParamDataInfo cp = new PulsarDeviceModel.ChannelParamDataInfo(
                    "201cf463-42b6-474c-956a-6c4d3b53c22d", "Ошибки",
                    AccountValueGroup.Interval,
                    new ErrorMaskValueFormat(ErrorMap),
                    ValueUnit.Empty, new ParamVisualInfo(4.2, null),
                    HeatMeterDriver.Channels.ErrorFlagsChannelInfo
                );
                ArchivableChannels.Add(cp);
                errors = new ParamKindInfo(cp, CurrentValueKind.ReadOnly);
                // Only the heat and cold energy channels are attached to this group.
                ParamGroupInfo consumption = new ParamGroupInfo("733ed433-0d4f-46fc-cbdb-0e3ae2ff2c7e", "Энергии");
                // The heat energy channel is integral, with its range limited to 0–9999.9999, and
                // reads the driver's heat-energy channel.
                cp = new PulsarDeviceModel.ChannelParamDataInfo(
                    "72e150d6-5d9c-4f76-85a7-e4eff7861872", "Энергия тепла",
                    AccountValueGroup.Integral,
                    new RealValueFormat(6, new ValueRange(ValueData.FromReal(0d), ValueData.FromReal(9999.9999d), null)),
                    ValueUnit.Empty, new ParamVisualInfo(4.2, null),
                    MechanicalHeatMeterDriver.Channels.HeatEnergyChannelInfo
                );
                consumption.AddChilds(cp);
                ArchivableChannels.Add(cp);
                energyHeat = new ParamKindInfo(cp, CurrentValueKind.ReadOnly);

                // This definition mirrors the heat channel except for its id, its name and the
                // driver channel it reads.
                cp = new PulsarDeviceModel.ChannelParamDataInfo(
                    "c3ca83cf-bb1b-44cb-91ea-f472c0687eca", "Энергия холода",
                    AccountValueGroup.Integral,
                    new RealValueFormat(6, new ValueRange(ValueData.FromReal(0d), ValueData.FromReal(9999.9999d), null)),
                    ValueUnit.Empty, new ParamVisualInfo(4.2, null),
                    MechanicalHeatMeterDriver.Channels.ColdEnergyChannelInfo
                );
                consumption.AddChilds(cp);
                ArchivableChannels.Add(cp);
                energyCold = new ParamKindInfo(cp, CurrentValueKind.ReadOnly);
            }
        }
    }
}
