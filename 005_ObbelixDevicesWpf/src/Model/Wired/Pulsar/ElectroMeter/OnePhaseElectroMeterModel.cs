/*
 * Models a one-phase electricity meter with four tariffs for a WPF device tool. The static
 * constructor registers the factory node with its modification property and builds the
 * event-journal tables and their payload formatters. The instance constructor reads the stored
 * modification and the firmware version, then fills the summary dashboards, event journal, relay
 * criteria, vector diagram and table. Hardware codes 14, 29, 49 and 115, together with the
 * software-version checks in the Feature flags, decide which journal tables, parameters, relay
 * groups and menu items a device gets. The nested factory node identifies a device and, for codes
 * 29, 49 and 115, stores the energy-registration and interval-archive types that ParamSet and the
 * menu builder read later.
 */
namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Obbelix.Devices.Drivers;
    using Obbelix.Devices.Drivers.Wired.Pulsar;
    using Obbelix.Devices.Wpf.Info;
    using Obbelix.Devices.Wpf.Meta;
    using Obbelix.Devices.Wpf.Param;
    using Obbelix.Devices.Wpf.Param.Tasks;
    using Obbelix.Devices.Wpf.Value;
    using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter;
    using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components;
    using MenuConfigModel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components.MenuConfigModel;
    using Obbelix.Helpers;
    using Obbelix.Helpers.Commands;
    using Obbelix.Helpers.Model;

    using Drivers.Wired.Pulsar.ElectroMeter;
    using DashboardModel = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardModel;
    using DashboardItem = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardItem;
    using ModificationInfo = Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.OnePhaseElectroMeterDriver.ModificationInfo;
    using EnergyRegistrationType = Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.ElectroMeterDriver.EnergyRegistrationType;

    /// <summary>
    /// Однофазный счётчик Пульсар
    /// </summary>
    public sealed class OnePhaseElectroMeterModel : ElectroMeterModel, IVisualParamProvider {
        /// <summary>
        /// Модель счётчика
        /// </summary>
        public static readonly FactoryDeviceInfo Info;
        /// <summary>
        /// Узел свойства модификации однофазного счётчика
        /// </summary>
        static readonly ModificationPropertyInfoNode modificationProperty;
        /// <summary>
        /// Типы событий для 14 версии однофазного счётчика
        /// </summary>
        static readonly EventJournalModel.EventInfo[] eventJournalTypes;
        /// <summary>
        /// Типы событий для 29 версии однофазного счётчика
        /// </summary>
        static readonly EventJournalModel.EventInfo[] eventJournalTypes2;
        /// <summary>
        /// Типы событий для 49 версии однофазного счётчика
        /// </summary>
        static readonly EventJournalModel.EventInfo[] eventJournalTypes3;
        /// <summary>
        /// Типы событий для 115 версии однофазного счётчика
        /// </summary>
        static readonly EventJournalModel.EventInfo[] eventJournalTypes4;
        /// <summary>
        /// Типы событий для 115 версии однофазного счётчика
        /// </summary>
        static readonly EventJournalModel.EventInfo[] eventJournalTypes5;
        /// <summary>
        /// Описания битов перечня ошибок
        /// </summary>
        public static Dictionary<byte, string> ErrorMask;
        /// <summary>
        /// Модификация однофазного счётчика
        /// </summary>
        ModificationInfo modification;

        /// <summary>
        /// Инициализирует статические члены
        /// </summary>
        static OnePhaseElectroMeterModel() {
            // The modification node is created first because the factory node on the next line
            // takes it as a child, so swapping the two lines would pass a null child. The text of
            // each is handed to its node constructor as the node name.
            modificationProperty = new ModificationPropertyInfoNode("33346479-f7dd-4504-a9c3-1c9d568e7394");
            // Info is the public entry point to this model. Its CreateInternal builds the model
            // from storage, and its IIdentifyDeviceInfo members run identification; both are in
            // the nested PrivateFactoryInfoNode further down.
            Info = new PrivateFactoryInfoNode("911f6ff6-bb8f-4e7a-9b06-cbcbd24956ed", modificationProperty);

            // Keys are bit positions of the 32-bit error word that checkRawErrorFormatter decodes
            // and that GetErrorMask returns; bit 0 is the lowest bit. Positions 19 to 31 have no
            // entry here. The dictionary is static and public, so every instance and the base
            // class share this one table.
            ErrorMask = new Dictionary<byte, string>() {
                [0] = "Сброс ОЗУ",
                [1] = "Батарея питания",
                [2] = "Ошибка памяти",
                [3] = "Ошибка калибровки",
                [4] = "Магнит",
                [5] = "Часовой резонатор",
                [6] = "Резонатор МК",
                [7] = "Ошибка измерителя",
                [8] = "Ошибка часов",
                [9] = "Время смены TP",
                [10] = "Ошибка тарифного накопителя",
                [11] = "Критическая ошибка показаний",
                [12] = "Вскрытие корпуса",
                [13] = "Ошибка подключения",
                [14] = "Ошибка реле",
                [15] = "Ошибка радио",
                [16] = "Вскрытие колодки",
                [17] = "Качество сети",
                [18] = "Целостность ПО",
            };

            // Every formatter below calls this guard first, so each accepts exactly four raw
            // bytes. A null array throws ArgumentNullException and any other length throws
            // ArgumentOutOfRangeException. That is why the fixed offsets read afterwards, up to
            // byte 3, never run past the end of the array.
            Action<byte[]> checkRaw = raw => {
                if (raw == null)
                    throw new ArgumentNullException(nameof(raw));
                if (raw.Length != 4)
                    throw new ArgumentOutOfRangeException(nameof(raw));
            };
            // Used for events whose payload has nothing to show. After the length check it returns
            // null rather than a string, and the four bytes themselves are never read.
            Func<byte[], string> checkRawBlankValueFormatter = raw => {
                checkRaw(raw);
                return null;
            };
            // Reads all four bytes as one unsigned 32-bit mask with BitConverter, which follows
            // the machine's byte order. It passes the mask, the shared ErrorMask table and a comma
            // separator to ErrorsToString. A null or empty description comes back as null, so
            // callers never receive an empty string from this formatter.
            Func<byte[], string> checkRawErrorFormatter = raw => {
                checkRaw(raw);

                var mask = BitConverter.ToUInt32(raw, 0);
                var error = ErrorsToString(mask, OnePhaseElectroMeterModel.ErrorMask, ", ");
                if (!string.IsNullOrEmpty(error))
                    return error;

                return null;
            };
            // Only byte 0 is used, and bytes 1 to 3 are length-checked but ignored. The eight bits
            // of byte 0 are turned into text by Bitmask.ToStringFriendly, which receives the three
            // names below. This formatter decodes the payload of the connection-scheme change
            // event.
            Func<byte[], string> checkRawSchemeFormatter = raw => {
                checkRaw(raw);

                var mask = Bitmask.ToStringFriendly(raw[0], 8, new[] {
                    "Направление энергии",
                    "Учёт по нейтрали",
                    "Небаланс мощностей",
                });
                return mask;
            };
            // Decodes a command code held in byte 0. Codes 0 to 3 map to a tariff number one
            // higher, so 2 gives 'Тариф 3', and code 4 means clearing all journals. Codes of 5 and
            // above are shifted down by 5 and matched against event indices. For example, 7
            // becomes 2, which is the connection-scheme event, giving 'Очистка ЖС - Изменение
            // схемы подключения'.
            Func<byte[], string> checkRawCommandFormatter = raw => {
                checkRaw(raw);

                var value = raw[0];
                if (value < 4)
                    return $"Тариф {value + 1}";

                if (value == 4)
                    return "Очистка ЖС - Все журналы";

                // The subtraction cannot wrap the byte, because this line is reached only for
                // values of 5 or more. The lowest of them, 5, maps to event index 0.
                value -= 5;

                // Every event table is searched; a code that names no event returns null.
                foreach (var eventInfo in eventJournalTypes.Concat(eventJournalTypes2).Concat(eventJournalTypes3).Concat(eventJournalTypes4).Concat(eventJournalTypes5)) {
                    // The five tables are read when the formatter runs, not when the lambda is
                    // created. The arrays are assigned later in this constructor, before any
                    // formatter can be called, so all of them are set by then. The indices shown
                    // are unique across the tables, so the first match is the only match. The
                    // search also covers tables that were never added to this device's journal.
                    if (eventInfo.Index == value)
                        return $"Очистка ЖС - {eventInfo.Name}";
                }

                return null;
            };
            // Byte 0 is turned into text with the six flag names below, used as they stand; bytes
            // 1 to 3 are ignored. This formatter decodes the payload of the restart event, code 7.
            Func<byte[], string> checkRawResetInfo = raw => {
                checkRaw(raw);

                var mask = Bitmask.ToStringFriendly(raw[0], 8, new[] {
                    "PORF",
                    "IWDGF",
                    "ILLOPF",
                    "SWIMF",
                    "WWDGF",
                    "BORF",
                });
                return mask;
            };
            // Reads bytes 0 and 1 as an unsigned 16-bit value and passes ten labels for its
            // sixteen bits; bytes 2 and 3 are ignored. It decodes the payload of the
            // consumer-disconnect event, code 12.
            Func<byte[], string> checkRawCurrentCriteriaFormatter = raw => {
                checkRaw(raw);

                var mask = Bitmask.ToStringFriendly(BitConverter.ToUInt16(raw, 0), 16, new[] {
                    "REMOTE",
                    "POWER",
                    "ENERGY",
                    "VOLTAGE",
                    "CASE",
                    "SOCKET",
                    "MAGSW",
                    "^I",
                    "^T",
                    "^ΔI",
                });

                return mask;
            };
            // Byte 0 is reinterpreted as a signed byte, so 0xFB prints '-5 секунд' and 0x05 prints
            // '5 секунд'. The reachable range is -128 to 127 seconds, and bytes 1 to 3 are
            // ignored.
            Func<byte[], string> checkRawTimeCorrection = raw => {
                checkRaw(raw);

                return $"{(sbyte)raw[0]} секунд";
            };
            // Byte 0 is the code, and bytes 1 and 2 form an unsigned 16-bit parameter; byte 3 is
            // ignored. X2 sets only a minimum of two hex digits, so a parameter of 0x1234 still
            // prints all four.
            Func<byte[], string> checkRawDataResetInfo = raw => {
                checkRaw(raw);

                return $"Код 0x{raw[0]:X2}, параметр 0x{BitConverter.ToUInt16(raw, 1):X2}";
            };
            // Bytes 0 and 1 hold an unsigned count of hundredths of a volt, so 23012 prints
            // '230.12 В'. The interpolated string uses the current culture, which picks the
            // decimal separator.
            Func<byte[], string> checkRawVoltageInfoFormatter = raw => {
                checkRaw(raw);

                return $"{BitConverter.ToUInt16(raw, 0) / 100f:F2} В";
            };
            // Uses the same scaling as the voltage formatter but in hundredths of a hertz, so 4998
            // prints '49.98 Гц'.
            Func<byte[], string> checkRawFrequencyInfoFormatter = raw => {
                checkRaw(raw);

                return $"{BitConverter.ToUInt16(raw, 0) / 100f:F2} Гц";
            };
            // Bytes 0 and 1 are read as a signed 16-bit number of watts, so values run from -32768
            // to 32767 and bytes FF FF read as -1. No scaling is applied.
            Func<byte[], string> checkRawPowerInfoFormatter = raw => {
                checkRaw(raw);

                return $"{BitConverter.ToInt16(raw, 0)} Вт";
            };
            // All four bytes form an unsigned count of thousandths of an ampere, printed with
            // three decimals, so 12345 prints '12.345 А'.
            Func<byte[], string> checkRawCurrentInfoFormatter = raw => {
                checkRaw(raw);

                return $"{BitConverter.ToUInt32(raw, 0) / 1000f:F3} А";
            };
            // A signed 16-bit value in thousandths, printed with three decimals and no unit. For
            // example, 950 prints '0.950' and -950 prints '-0.950'.
            Func<byte[], string> checkRawPowerCoefficientFormatter = raw => {
                checkRaw(raw);

                return $"{BitConverter.ToInt16(raw, 0) / 1000f:F3}";
            };
            // Byte 0 is a bit field, and all eight of its bits get a label; two of the labels are
            // the same placeholder text. Bytes 1 to 3 are ignored.
            Func<byte[], string> checkRawNetQualityChangeFormatter = raw => {
                checkRaw(raw);

                var mask = Bitmask.ToStringFriendly(raw[0], 8, new[] {
                    "снижение напряжения более 10%",
                    "неизвестно",
                    "неизвестно",
                    "повышение напряжения более 10%",
                    "снижение частоты более 0.4 Гц",
                    "снижение частоты более 0.2 Гц",
                    "увеличение частоты более 0.2 Гц",
                    "увеличение частоты более 0.4 Гц",
                });
                return mask;
            };
            // Signed hundredths of a percent, rounded to two places, so -250 gives -2.5 and prints
            // '-2.5 %'. Unlike the fixed-format formatters above, this one uses default double
            // formatting, so trailing zeros are dropped: 150 prints '1.5 %', not '1.50 %'.
            Func<byte[], string> checkRawSlowChangeFormatter = raw => {
                checkRaw(raw);

                var value = Math.Round(BitConverter.ToInt16(raw, 0) / 100d, 2);

                return $"{value} %";
            };
            // The whole four-byte value is an unsigned count printed as minutes, so 90 gives '90
            // минут'.
            Func<byte[], string> checkRawQualityPeriodFormatter = raw => {
                checkRaw(raw);

                var value = BitConverter.ToUInt32(raw, 0);

                return $"{value} минут";
            };
            // Reads the value the same way as the period formatter, but labels the unsigned count
            // as a number of exceedances.
            Func<byte[], string> checkRawQualityCountFormatter = raw => {
                checkRaw(raw);

                var value = BitConverter.ToUInt32(raw, 0);

                return $"{value} превышений";
            };

            // Each entry pairs an event code, its display name, a category and the formatter for
            // its four-byte payload. Array order does not follow the codes: Critical events come
            // first, then Quality, then Other. This base table covers codes 0 to 24, and the
            // constructor adds it to every device. The four later tables hold codes 25 to 33 and
            // are added only when their feature checks pass.
            eventJournalTypes = new[] {
                new EventJournalModel.EventInfo(5, "Вскpытие счетчика", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(1, "Самодиагностика неуспешно", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawErrorFormatter),
                new EventJournalModel.EventInfo(11, "Попытка несанкциониpованного доступа", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawCommandFormatter),
                new EventJournalModel.EventInfo(0, "Воздействие магнитного поля", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(2, "Изменение схемы подключения", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawSchemeFormatter),
                new EventJournalModel.EventInfo(12, "Отключение потребителя", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawCurrentCriteriaFormatter),
                new EventJournalModel.EventInfo(13, "Открытие клеммной колодки", EventJournalModel.EventInfo.CategoryKind.Critical, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(15, "Напряжение выше верхней уставки НДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawVoltageInfoFormatter),
                new EventJournalModel.EventInfo(14, "Напряжение выше верхней уставки ПДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawVoltageInfoFormatter),
                new EventJournalModel.EventInfo(17, "Напряжение ниже нижней уставки НДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawVoltageInfoFormatter),
                new EventJournalModel.EventInfo(16, "Напряжение ниже нижней уставки ПДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawVoltageInfoFormatter),
                new EventJournalModel.EventInfo(19, "Частота сети выше верхней уставки НДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawFrequencyInfoFormatter),
                new EventJournalModel.EventInfo(18, "Частота сети выше верхней уставки ПДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawFrequencyInfoFormatter),
                new EventJournalModel.EventInfo(21, "Частота сети ниже нижней уставки НДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawFrequencyInfoFormatter),
                new EventJournalModel.EventInfo(20, "Частота сети ниже нижней уставки ПДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawFrequencyInfoFormatter),
                new EventJournalModel.EventInfo(24, "Коэффициент мощности ниже уставки ПДЗ", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawPowerCoefficientFormatter),
                new EventJournalModel.EventInfo(4, "Включение/выключение питания", EventJournalModel.EventInfo.CategoryKind.Other, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(9, "Смена даты/вpемени", EventJournalModel.EventInfo.CategoryKind.Other, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(8, "Коppекция вpемени", EventJournalModel.EventInfo.CategoryKind.Other, checkRawTimeCorrection),
                new EventJournalModel.EventInfo(7, "Пеpезагpузка", EventJournalModel.EventInfo.CategoryKind.Other, checkRawResetInfo),
                new EventJournalModel.EventInfo(6, "Самодиагностика успешно", EventJournalModel.EventInfo.CategoryKind.Other, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(10, "Перепрограммирование счетчика", EventJournalModel.EventInfo.CategoryKind.Other, checkRawCommandFormatter),
                new EventJournalModel.EventInfo(3, "Обнуление данных", EventJournalModel.EventInfo.CategoryKind.Other, checkRawDataResetInfo),
                new EventJournalModel.EventInfo(22, "Превышение уставки по току", EventJournalModel.EventInfo.CategoryKind.Other, checkRawCurrentInfoFormatter),
                new EventJournalModel.EventInfo(23, "Превышение уставки по мощности", EventJournalModel.EventInfo.CategoryKind.Other, checkRawPowerInfoFormatter),
            };
            // Holds code 25 only. The constructor adds it when Feature1_29, Feature1_49 or
            // Feature_115 holds.
            eventJournalTypes2 = new EventJournalModel.EventInfo[] {
                new EventJournalModel.EventInfo(25, "Экспорт энергии по фазе", EventJournalModel.EventInfo.CategoryKind.Other, checkRawBlankValueFormatter),
            };
            // Holds codes 26 and 27, added when Feature2_49 or Feature_115 holds. Both payloads
            // use the blank formatter.
            eventJournalTypes3 = new EventJournalModel.EventInfo[] {
                new EventJournalModel.EventInfo(26, "Перенапряжение", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(27, "Провал напряжения", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawBlankValueFormatter),
            };
            // Holds codes 28 to 30. They are added under the same condition that puts the error
            // dashboard on the summary: Feature3_49 or Feature_115.
            eventJournalTypes4 = new EventJournalModel.EventInfo[] {
                new EventJournalModel.EventInfo(28, "Изменение пользовательского пароля", EventJournalModel.EventInfo.CategoryKind.Other, checkRawBlankValueFormatter),
                new EventJournalModel.EventInfo(29, "Изменение качества сети", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawNetQualityChangeFormatter),
                new EventJournalModel.EventInfo(30, "Медленное изменение напряжения", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawSlowChangeFormatter),
            };
            // Holds codes 31 to 33, added when Feature4_49 or Feature_115 holds. The first two
            // payloads are read as minutes and the third as a count of exceedances.
            eventJournalTypes5 = new EventJournalModel.EventInfo[] {
                new EventJournalModel.EventInfo(31, "Отклонение напряжения 5-10%", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawQualityPeriodFormatter),
                new EventJournalModel.EventInfo(32, "Отклонение напряжения более 10%", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawQualityPeriodFormatter),
                new EventJournalModel.EventInfo(33, "Отклонение напряжения более 20%", EventJournalModel.EventInfo.CategoryKind.Quality, checkRawQualityCountFormatter),
            };
        }

        /// <summary>
        /// Инициализирует объект модели однофазного электросчётчика
        /// </summary>
        /// <param name="storage">Хранилище</param>
        OnePhaseElectroMeterModel(PropertyDeviceInfoStorage storage)
            : base(storage) {
            // This body only fills objects inherited from the base (summaryInfo, eventJournal,
            // relayConfig and vectorDiagram); it never creates them. Products 29, 49 and 115 share
            // the icon named '029', and any other product, such as 14, gets '014'.
            summaryInfo.IconName = Version.Product is 29 or 49 or 115
                ? "029"
                : "014";
            // The characteristics dashboard is inserted at position 1, so whatever sits at
            // position 0 stays first. Its rows are added in the order the user will see them.
            var chars = new DashboardModel() {
                Name = "Характеристики",
            };
            summaryInfo.Dashboards.Insert(1, chars);

            chars.Add("Количество тарифов", "4");

            DashboardItem dashboardItem;
            // Records whether the meter has neutral control. It later decides whether a neutral
            // current vector, a 'Нейтраль' column and neutral cells are added to the vector
            // diagram and table.
            bool netural = false;
            // The first read of Modification loads it from storage and caches it; if storage holds
            // none, InvalidOperationException ends construction. Each switch here throws
            // ArgumentOutOfRangeException for an enum value it does not list. A new modification
            // value therefore needs a case in every switch before a model can be built for it.
            switch (Modification.Meter) {
                case ModificationInfo.MeterType.WireWithoutControl:
                    dashboardItem = chars.Add("Контроль нейтрали");
                    dashboardItem.Content = "Нет";
                    break;
                case ModificationInfo.MeterType.WireWithControl:
                    netural = true;
                    dashboardItem = chars.Add("Контроль нейтрали");
                    dashboardItem.Content = "Да";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Each characteristic row is added first, and the switch then sets its Content. The
            // three listed accuracy values map to '1А', '1А/1Р' and '1А/2Р'.
            dashboardItem = chars.Add("Класс точности");
            switch (Modification.Accuracy) {
                case ModificationInfo.AccuracyType.Active:
                    dashboardItem.Content = "1А";
                    break;
                case ModificationInfo.AccuracyType.Reactive:
                    dashboardItem.Content = "1А/1Р";
                    break;
                case ModificationInfo.AccuracyType.ActiveReactiveBy2:
                    dashboardItem.Content = "1А/2Р";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Both rows are added before the switch, which sets base and maximum current together.
            // The same maximum values reappear below as the amplitude limit of the current
            // vectors, so the two switches must be changed together.
            dashboardItem = chars.Add("Базовый ток");
            DashboardItem dashboardItem2 = chars.Add("Максимальный ток");

            switch (Modification.CurrentLimit) {
                case ModificationInfo.CurrentLimitType.Base5Max60:
                    dashboardItem.Content = "5 А";
                    dashboardItem2.Content = "60 А";
                    break;
                case ModificationInfo.CurrentLimitType.Base5Max80:
                    dashboardItem.Content = "5 А";
                    dashboardItem2.Content = "80 А";
                    break;
                case ModificationInfo.CurrentLimitType.Base10Max80:
                    dashboardItem.Content = "10 А";
                    dashboardItem2.Content = "80 А";
                    break;
                case ModificationInfo.CurrentLimitType.Base10Max100:
                    dashboardItem.Content = "10 А";
                    dashboardItem2.Content = "100 А";
                    break;
                case ModificationInfo.CurrentLimitType.Base5Max100:
                    dashboardItem.Content = "5 А";
                    dashboardItem2.Content = "100 А";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Eight interface values are listed here. The numeric value of Interface is also
            // shifted into the packed byte of LcdVersion, so reordering that enum changes the LCD
            // version as well as this text.
            dashboardItem = chars.Add("Интерфейс");
            switch (Modification.Interface) {
                case ModificationInfo.InterfaceType.NoInterface:
                    dashboardItem.Content = "Нет";
                    break;
                case ModificationInfo.InterfaceType.RS485:
                    dashboardItem.Content = "RS-485";
                    break;
                case ModificationInfo.InterfaceType.MBus:
                    dashboardItem.Content = "M-Bus";
                    break;
                case ModificationInfo.InterfaceType.IoT:
                    dashboardItem.Content = "IoT";
                    break;
                case ModificationInfo.InterfaceType.PLC:
                    dashboardItem.Content = "PLC";
                    break;
                case ModificationInfo.InterfaceType.Optical:
                    dashboardItem.Content = "Оптопорт";
                    break;
                case ModificationInfo.InterfaceType.GsmGprs:
                    dashboardItem.Content = "GSM/GPRS";
                    break;
                case ModificationInfo.InterfaceType.LoRaWAN:
                    dashboardItem.Content = "LoRa WAN";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Only two LCD temperature ranges are listed, and any other value stops construction
            // like the switches above.
            dashboardItem = chars.Add("Тип ЖКИ");
            switch (Modification.Lcd) {
                case ModificationInfo.LcdType.MinusForty_Plus60:
                    dashboardItem.Content = "-40...+60 °C";
                    break;
                case ModificationInfo.LcdType.MinusTwenty_Plus60:
                    dashboardItem.Content = "-20...+60 °C";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Relay presence decides both this row and, further down, whether the relay criteria
            // and their read and write commands are set up at all.
            chars.Add("Наличие реле", Modification.Relay ? "Да" : "Нет");
            dashboardItem = chars.Add("Двунаправленный учет");
            // Bidirectional accounting is shown for products 29, 49 and 115. The same product set
            // receives the bidirectional parameters in ParamSet and the reverse menu group.
            dashboardItem.Content = Version.Product is 29 or 49 or 115 ? "Да" : "Нет";
            dashboardItem = chars.Add("Настраиваемый архив");
            // A null IntervalArchiveType shows 'Нет'; otherwise the description of its value is
            // shown. Identification stores an archive type only when the device's memory capacity
            // value is 2 or more.
            dashboardItem.Content = IntervalArchiveType == null ? "Нет" : IntervalArchiveType.Value.GetDescription();
            dashboardItem = chars.Add("Поддержка DLMS/СПОДЭС");
            dashboardItem.Content = IsDLMSSupport ? "Да" : "Нет";

            // The error dashboard is added under the same condition that enables the fourth event
            // table, so the error list and its related events appear together.
            if (Feature3_49 || Feature_115)
                summaryInfo.Dashboards.Add(errorsInfoDashboard);

            // The base event table is always added first. The extra tables follow in code order,
            // each gated by its own version check, so codes 25 to 33 appear only on the matching
            // product and software levels.
            eventJournal.AddEvents(eventJournalTypes);

            if (Feature1_29 || Feature1_49 || Feature_115)
                eventJournal.AddEvents(eventJournalTypes2);
            if (Feature2_49 || Feature_115)
                eventJournal.AddEvents(eventJournalTypes3);
            if (Feature3_49 || Feature_115)
                eventJournal.AddEvents(eventJournalTypes4);
            if (Feature4_49 || Feature_115)
                eventJournal.AddEvents(eventJournalTypes5);

            // Relay criteria are configured only when the modification has a relay. Otherwise
            // relayConfig keeps what the base gave it, and no read or write commands are assigned
            // here.
            if (Modification.Relay) {
                // Groups 4, 5 and 6 (case opening, terminal-cover opening and magnetic field)
                // exist only for products 29, 49 and 115, which also enable unlock support. The
                // numbers passed to CriteriaGroup are the ones GroupByIndex looks up. The write
                // command also shifts 1 by each active group's Index to build the enabled mask.
                if (Version.Product is 29 or 49 or 115) {
                    relayConfig.SupportUnlock = true;

                    var group = new RelayConfigModel.CriteriaGroup(4) {
                        Name = "Отключение при вскрытии корпуса"
                    };
                    relayConfig.Groups.Add(group);

                    group = new RelayConfigModel.CriteriaGroup(5) {
                        Name = "Отключение при вскрытии клеммной колодки"
                    };
                    relayConfig.Groups.Add(group);

                    group = new RelayConfigModel.CriteriaGroup(6) {
                        Name = "Отключение при детектировании воздействия магнитного поля"
                    };
                    relayConfig.Groups.Add(group);
                }

                // Group 3 always exists when there is a relay. Its single voltage parameter has
                // the range 265 to 330 and is marked read-only. The write command still casts it
                // to float and sends it back to the driver.
                var group2 = new RelayConfigModel.CriteriaGroup(3) {
                    Name = "Ограничение по напряжению"
                };
                relayConfig.Groups.Add(group2);

                group2.Params.Add(new RelayConfigModel.CriteriaParam("Напряжение отключения [В]", 265d, 330d, 3) { IsReadonly = true });

                var group3 = new RelayConfigModel.CriteriaGroup(1) {
                    Name = "Ограничение по мощности"
                };
                relayConfig.Groups.Add(group3);

                // Adds four power limits, one per tariff, each with the range 0 to 32767. The read
                // and write commands address them as Params[0] to Params[3], so tariff 1 must stay
                // first.
                for (int i = 1; i <= 4; i++) {
                    group3.Params.Add(new RelayConfigModel.CriteriaParam($"Активная мощность по тарифу {i} [Вт]", 0d, 32767d));
                }

                var group4 = new RelayConfigModel.CriteriaGroup(2) {
                    Name = "Ограничение по энергии"
                };
                relayConfig.Groups.Add(group4);

                // Adds four energy limits, one per tariff, each with the range 0 to 42949672. Like
                // the power limits, they are addressed by position 0 to 3, in tariff order.
                for (int i = 1; i <= 4; i++) {
                    group4.Params.Add(new RelayConfigModel.CriteriaParam($"Активная энергия по тарифу {i} [кВт•ч]", 0d, 42949672.0d, 2));
                }

                // Groups 7, 8 and 9 exist only for Feature5_49 or Feature_115. Group 8 has no
                // parameters, so it takes part in reading and writing only through its active
                // flag. Groups 7 and 9 each carry one value.
                if (Feature5_49 || Feature_115) {
                    var group5 = new RelayConfigModel.CriteriaGroup(7) {
                        Name = "Отключение по превышению тока"
                    };
                    relayConfig.Groups.Add(group5);

                    group5.Params.Add(new RelayConfigModel.CriteriaParam("Ток отключения реле [А]", 1d, 100d, 3));

                    var group6 = new RelayConfigModel.CriteriaGroup(8) {
                        Name = "Отключение по превышению температуры"
                    };
                    relayConfig.Groups.Add(group6);

                    var group7 = new RelayConfigModel.CriteriaGroup(9) {
                        Name = "Отключение по превышению тока небаланса"
                    };
                    relayConfig.Groups.Add(group7);

                    group7.Params.Add(new RelayConfigModel.CriteriaParam("Порог разностного тока [%]", 2d, 50d));
                }

                // Reading clears the model first, then fills it inside a connection task. error
                // starts true and becomes false only as the last step of the task body. Any
                // failure before that leaves error set, and the model is cleared again, so
                // partially read values are not kept.
                relayConfig.ReadCommand = new AsyncCommand(async () => {
                    relayConfig.Clear();

                    var error = true;
                    // A new driver is created for each run of the command and used only inside the
                    // connection task.
                    var driver = CreateDriver();

                    await CreateConnectionTask(() => {
                        Log.Message("Чтение критериев отключения потреблителя устройства «{0}»...", LoggerLevel.Debug, this);

                        // GroupByIndex finds groups by the numbers given when they were built.
                        // Groups 4, 5, 6 and 8 have no parameters and take part only through the
                        // mask below. Groups 7 and 9 are read under the same feature check that
                        // created them, so GroupByIndex is never asked for a group that was not
                        // added.
                        var group = relayConfig.GroupByIndex(3);
                        group.Params[0].Value = driver.NetRelayCriteriaVoltage;
                        group = relayConfig.GroupByIndex(1);
                        group.Params[0].Value = driver.NetRelayCriteriaActivePowerTariff1;
                        group.Params[1].Value = driver.NetRelayCriteriaActivePowerTariff2;
                        group.Params[2].Value = driver.NetRelayCriteriaActivePowerTariff3;
                        group.Params[3].Value = driver.NetRelayCriteriaActivePowerTariff4;
                        group = relayConfig.GroupByIndex(2);
                        group.Params[0].Value = driver.NetRelayCriteriaActiveEnergyTariff1;
                        group.Params[1].Value = driver.NetRelayCriteriaActiveEnergyTariff2;
                        group.Params[2].Value = driver.NetRelayCriteriaActiveEnergyTariff3;
                        group.Params[3].Value = driver.NetRelayCriteriaActiveEnergyTariff4;

                        if (Feature5_49 || Feature_115) {
                            group = relayConfig.GroupByIndex(7);
                            group.Params[0].Value = driver.NetRelayCriteriaMaximumCurrent;
                            group = relayConfig.GroupByIndex(9);
                            group.Params[0].Value = driver.NetRelayCriteriaMaximumDifferencedCurrent;
                        }

                        // One enabled-state mask covers every group. Each group's state is reset
                        // to Unknown, and its active flag is taken from the mask by IndexTest. The
                        // write command mirrors this by setting bit Index for each active group.
                        var mask = driver.NetRelayEnabledState;

                        foreach (var g in relayConfig.Groups) {
                            g.State = RelayConfigModel.CriteriaState.Unknown;
                            g.IsActive = g.IndexTest(mask);
                        }

                        Log.Message("Успешно прочитаны критерии отключения потреблителя", LoggerLevel.Info);
                        error = false;
                    });

                    // The command finalizes itself once the awaited connection task returns. The
                    // clear on error follows it, so a failed read ends with an empty model.
                    relayConfig.ReadCommand.AsyncFinalize();

                    if (error)
                        relayConfig.Clear();
                });

                // Writing uses the same group layout as reading, but the driver calls are wrapped
                // in DriverProcessingPrivileged inside the connection task. Values are cast to the
                // types the driver properties take: float for voltage, int for power, double for
                // energy and byte for the unbalance threshold. The maximum current is assigned
                // without a cast.
                relayConfig.WriteCommand = new AsyncCommand(async () => {
                    var driver = CreateDriver();

                    await CreateConnectionTask(() => {
                        DriverProcessingPrivileged(() => {
                            Log.Message("Запись критериев отключения потреблителя устройству «{0}»...", LoggerLevel.Debug, this);

                            var group = relayConfig.GroupByIndex(3);
                            driver.NetRelayCriteriaVoltage = (float)group.Params[0].Value;
                            group = relayConfig.GroupByIndex(1);
                            driver.NetRelayCriteriaActivePowerTariff1 = (int)group.Params[0].Value;
                            driver.NetRelayCriteriaActivePowerTariff2 = (int)group.Params[1].Value;
                            driver.NetRelayCriteriaActivePowerTariff3 = (int)group.Params[2].Value;
                            driver.NetRelayCriteriaActivePowerTariff4 = (int)group.Params[3].Value;
                            group = relayConfig.GroupByIndex(2);
                            driver.NetRelayCriteriaActiveEnergyTariff1 = (double)group.Params[0].Value;
                            driver.NetRelayCriteriaActiveEnergyTariff2 = (double)group.Params[1].Value;
                            driver.NetRelayCriteriaActiveEnergyTariff3 = (double)group.Params[2].Value;
                            driver.NetRelayCriteriaActiveEnergyTariff4 = (double)group.Params[3].Value;

                            if (Feature5_49 || Feature_115) {
                                group = relayConfig.GroupByIndex(7);
                                driver.NetRelayCriteriaMaximumCurrent = group.Params[0].Value;
                                group = relayConfig.GroupByIndex(9);
                                driver.NetRelayCriteriaMaximumDifferencedCurrent = (byte)group.Params[0].Value;
                            }

                            // The enabled mask is rebuilt from scratch, and each active group sets
                            // bit Index. For example, groups 1 and 3 active give 0b1010 = 10, and
                            // group 9 alone gives 512. Groups that are not active leave their bit
                            // clear.
                            ulong mask = 0;
                            foreach (var g in relayConfig.Groups.Where(g => g.IsActive))
                                mask |= 1ul << g.Index;
                            driver.NetRelayEnabledState = mask;

                            Log.Message("Успешно записаны критерии отключения потреблителя", LoggerLevel.Info);
                        });
                    });

                    // Like the read command, the write command finalizes itself after the
                    // connection task returns. There is no error flag here, so nothing in the
                    // model is cleared when writing fails.
                    relayConfig.WriteCommand.AsyncFinalize();
                });
            }

            // Sets the amplitude limits for the vector diagram. Voltage is fixed at 230, and
            // current is the maximum current of the modification, matching the 'Максимальный ток'
            // row above; for example, the 5/80 limit gives 80. An unlisted current limit throws,
            // just as in the earlier switch.
            var voltage = 230.0;
            var current = (Modification.CurrentLimit) switch {
                ModificationInfo.CurrentLimitType.Base5Max60 => 60.0,
                ModificationInfo.CurrentLimitType.Base5Max80 => 80.0,
                ModificationInfo.CurrentLimitType.Base10Max80 => 80.0,
                ModificationInfo.CurrentLimitType.Base10Max100 => 100.0,
                ModificationInfo.CurrentLimitType.Base5Max100 => 100.0,
                _ => throw new ArgumentOutOfRangeException(),
            };

            var diagram = vectorDiagram.Diagram;

            // The voltage and phase-current vectors are always drawn on phase A. The phase current
            // also takes its angle from the phase angle parameter, while the voltage vector has no
            // angle parameter.
            diagram.Vectors.Add(new VectorDiagramModel.VectorModel(diagram, VectorDiagramModel.VectorKind.Voltage, VectorDiagramModel.VectorPhase.A, "Напряжение", "U", null) {
                AmplitudeMaximum = voltage,
                AmplitudeParam = Params.Voltage
            });
            diagram.Vectors.Add(new VectorDiagramModel.VectorModel(diagram, VectorDiagramModel.VectorKind.Current, VectorDiagramModel.VectorPhase.A, "Ток фазы", "I", "L") {
                AmplitudeMaximum = current,
                AmplitudeParam = Params.Phase.Current,
                AngleParams = new[] { Params.Phase.Angle },
            });

            // With neutral control, the neutral current is drawn as a phase B vector with its own
            // angle parameter and the same current limit as the phase.
            if (netural) {
                diagram.Vectors.Add(new VectorDiagramModel.VectorModel(diagram, VectorDiagramModel.VectorKind.Current, VectorDiagramModel.VectorPhase.B, "Ток нейтрали", "I", "N") {
                    AmplitudeMaximum = current,
                    AmplitudeParam = Params.Netural.Current,
                    AngleParams = new[] { Params.Netural.Angle },
                });
            }

            var table = vectorDiagram.Table;

            table.Columns.Add("Фаза");

            var rows = table.Rows;

            // Each row is keyed by a parameter and starts with one cell for the phase column. Rows
            // appear in the table in the order they are added.
            var rowVoltage = new VectorDiagramModel.RowModel(Params.Voltage, new[] { new VectorDiagramModel.CellModel(Params.Voltage) });
            rows.Add(rowVoltage);

            var rowCurrent = new VectorDiagramModel.RowModel(Params.Phase.Current, new[] { new VectorDiagramModel.CellModel(Params.Phase.Current) });
            rows.Add(rowCurrent);

            var rowAngle = new VectorDiagramModel.RowModel(Params.Phase.Angle, new[] { new VectorDiagramModel.CellModel(Params.Phase.Angle) });
            rows.Add(rowAngle);

            var rowActivePower = new VectorDiagramModel.RowModel(Params.Phase.ActivePower, new[] { new VectorDiagramModel.CellModel(Params.Phase.ActivePower) });
            rows.Add(rowActivePower);

            var rowReactivePower = new VectorDiagramModel.RowModel(Params.Phase.ReactivePower, new[] { new VectorDiagramModel.CellModel(Params.Phase.ReactivePower) });
            // The reactive and full power rows are always built, because the neutral block below
            // adds a cell to them. They are placed in the table only when HasReactive is true.
            if (HasReactive) rows.Add(rowReactivePower);

            var rowFullPower = new VectorDiagramModel.RowModel(Params.Phase.FullPower, new[] { new VectorDiagramModel.CellModel(Params.Phase.FullPower) });
            if (HasReactive) rows.Add(rowFullPower);

            var rowCoeffPower = new VectorDiagramModel.RowModel(Params.Phase.CoeffPower, new[] { new VectorDiagramModel.CellModel(Params.Phase.CoeffPower) });
            rows.Add(rowCoeffPower);

            // The neutral column is added after all the phase cells, so each row gets its second
            // cell in the same column order. Voltage has no neutral value, so its row gets a null
            // cell to keep the columns aligned.
            if (netural) {
                table.Columns.Add("Нейтраль");

                rowVoltage.Cells.Add(null);
                rowCurrent.Cells.Add(new VectorDiagramModel.CellModel(Params.Netural.Current));
                rowAngle.Cells.Add(new VectorDiagramModel.CellModel(Params.Netural.Angle));
                rowActivePower.Cells.Add(new VectorDiagramModel.CellModel(Params.Netural.ActivePower));
                rowReactivePower.Cells.Add(new VectorDiagramModel.CellModel(Params.Netural.ReactivePower));
                rowFullPower.Cells.Add(new VectorDiagramModel.CellModel(Params.Netural.FullPower));
                rowCoeffPower.Cells.Add(new VectorDiagramModel.CellModel(Params.Netural.CoeffPower));
            }

            // Adds single values shown beside the diagram: this class's frequency, plus
            // temperature, battery voltage and serial number from the base meter parameters.
            var vectorParams = vectorDiagram.Params.Cells;

            vectorParams.Add(new VectorDiagramModel.CellModel(Params.Frequency));
            vectorParams.Add(new VectorDiagramModel.CellModel(ElectroMeterModel.Params.Temperature));
            vectorParams.Add(new VectorDiagramModel.CellModel(ElectroMeterModel.Params.BatteryVoltage));
            vectorParams.Add(new VectorDiagramModel.CellModel(ElectroMeterModel.Params.SerialNumber));
        }

        /// <summary>
        /// Создаёт драйвер для Пульсара
        /// </summary>
        /// <returns>Драйвер</returns>
        protected override PulsarDeviceDriver CreatePulsarDriver() {
            // Satisfies the base's driver factory with the one-phase driver, so base code that
            // asks for a driver gets the same type that CreateDriver returns.
            return CreateDriver();
        }
        /// <summary>
        /// Создаёт драйвер
        /// </summary>
        public OnePhaseElectroMeterDriver CreateDriver() {
            // Each call creates a new driver through the generic base factory. The relay commands
            // and identification each create their own drivers rather than sharing one.
            return CreateDriver<OnePhaseElectroMeterDriver>();
        }

        /// <summary>
        /// Выполнение задания для параметров
        /// </summary>
        /// <param name="source">Список заданий для параметров</param>
        protected override void ExecuteParamTask(IList<ParamTaskInfo> source) {
            // The six channels cover forward active, forward reactive Q1 and Q4, and reverse
            // active, Q2 and Q3. Whichever reading path runs receives this same list.
            var powerProfileChannels = new[] {
                Params.PowerProfileActiveParam,
                Params.PowerProfileReactiveQ1Param,
                Params.PowerProfileReactiveQ4Param,
                Params.ReversePowerProfileActiveParam,
                Params.ReversePowerProfileReactiveQ2Param,
                Params.ReversePowerProfileReactiveQ3Param,
            };

            // Profiles are read through a device function on hardware 29 from software 2.1, on
            // hardware 49 from 4.4, and on any hardware 115. Every other device reads them from
            // the archive. Only one of the two paths runs per call.
            if (IsPowerProfileFunctionSupport)
                ExecutePowerProfileFunctionReadingTasks(source, powerProfileChannels);
            else
                ExecutePowerProfileArchiveReadingTasks(source, powerProfileChannels);

            // Products 49 and 115 also handle the special month-archive tasks. The same products
            // get SpecialMonthDaySettings in ParamSet.
            if (Version.Product is 49 or 115) {
                ExecuteSpecialMonthArchiveTasks(source);
            }

            // The base runs last on the same task list, after the power-profile path and the
            // month-archive handler.
            base.ExecuteParamTask(source);
        }

        /// <summary>
        /// Возвращает маску ошибок
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<byte, string> GetErrorMask() {
            // Returns the shared static table, so the base and the error formatter decode error
            // bits the same way.
            return ErrorMask;
        }

        /// <summary>
        /// True when Version.Modification divided by ten equals one; if Modification is an integer,
        /// this holds for 10 through 19. The result feeds the dashboard row, the DLMS password
        /// parameters and the LCD version sum.
        /// </summary>
        bool IsDLMSSupport => Version.Modification / 10 == 1;
        /// <summary>
        /// A non-negative SoftwareCompare result is treated as 'at or above' the given version. Any
        /// hardware 115 qualifies without a version check.
        /// </summary>
        bool IsPowerProfileFunctionSupport =>
            (Version.IsHardwareEquals(29) && Version.SoftwareCompare(2, 1) >= 0) ||
            (Version.IsHardwareEquals(49) && Version.SoftwareCompare(4, 4) >= 0) ||
            Version.IsHardwareEquals(115);
        /// <summary>
        /// The schedule is Legacy only when none of Feature2_49, Feature_115 and Feature2_29 holds;
        /// any one of them selects the DLMS schedule kind.
        /// </summary>
        protected override TariffScheduleKind ScheduleKind => !Feature2_49 && !Feature_115 && !Feature2_29 ? TariffScheduleKind.Legacy : TariffScheduleKind.Dlms;

        protected override LcdVersionInfo LcdVersion {
            get {
                // Packs modification fields into one byte. Bit 0 is set for neutral control or any
                // later meter type, and bit 1 for any accuracy above Active. The low two bits of
                // the current-limit value go to bits 2 and 3, and its third bit goes to bit 7. The
                // interface value is shifted left by 4. For a current-limit value of 5 (0b101),
                // the two current lines add 4 and 128, giving 132 before the other flags.
                var baseTemperatureByte = 0;
                if (Modification.Meter >= ModificationInfo.MeterType.WireWithControl)
                    baseTemperatureByte |= 0x01;
                if (Modification.Accuracy > ModificationInfo.AccuracyType.Active)
                    baseTemperatureByte |= 0x02;
                baseTemperatureByte |= ((int)Modification.CurrentLimit & 0b11) << 2;
                baseTemperatureByte |= ((int)Modification.CurrentLimit & 0b100) << 5;
                baseTemperatureByte |= (int)Modification.Interface << 4;
                // Builds a second number as a sum: start at 1, add 3 with DLMS support and 3 with
                // neutral control, then add 1 for accuracy above Active and 1 more if that meter
                // also has a relay. A DLMS meter with neutral control, reactive accuracy and a
                // relay gives 1 + 3 + 3 + 1 + 1 = 9. An active-only meter with neither option
                // gives 1.
                var signalingByte = 1;
                if (IsDLMSSupport) signalingByte += 3;
                if (Modification.Meter >= ModificationInfo.MeterType.WireWithControl) signalingByte += 3;
                if (Modification.Accuracy > ModificationInfo.AccuracyType.Active) {
                    ++signalingByte;
                    signalingByte += Modification.Relay ? 1 : 0;
                }

                // Uses a target-typed new, passing the sum first and the packed byte second.
                return new(signalingByte, baseTemperatureByte);
            }
        }

        /// <summary>
        /// Возвращает общепринятое имя устройства
        /// </summary>
        public override String FriendlyName => GetFriendlyName(DeviceGroup.ElectroMeter, Manufacturer.Pulsar, "1Ф4Т");
        /// <summary>
        /// Возвращает модификацию устройства
        /// </summary>
        public ModificationInfo Modification => modification ??= TypeValueStorageHelper.Get<PropertyDeviceInfo, ModificationInfo>(Storage, modificationProperty) ?? throw new InvalidOperationException();
        /// <summary>
        /// Возвращает признак наличия реактивной энергии
        /// </summary>
        public bool HasReactive => (Modification.Accuracy == ModificationInfo.AccuracyType.Reactive || Modification.Accuracy == ModificationInfo.AccuracyType.ActiveReactiveBy2);

        /// <summary>
        /// Each Feature flag ties one hardware code to a minimum software version. The form
        /// '!(compare &lt; 0)' is the same test as 'compare &gt;= 0'. So Feature1_49 holds on
        /// hardware 49 from software 4.2, and Feature2_49 and Feature2_29 hold from 8.1 on hardware
        /// 49 and 29.
        /// </summary>
        bool Feature1_49 => Version.IsHardwareEquals(49) && !(Version.SoftwareCompare(4, 2) < 0);
        bool Feature2_49 => Version.IsHardwareEquals(49) && !(Version.SoftwareCompare(8, 1) < 0);
        /// <summary>
        /// These single-number SoftwareCompare calls set the thresholds for hardware 49 at 10, 11
        /// and 12, and for hardware 29 at 5 in Feature1_29.
        /// </summary>
        bool Feature3_49 => Version.IsHardwareEquals(49) && Version.SoftwareCompare(10) >= 0;
        bool Feature4_49 => Version.IsHardwareEquals(49) && Version.SoftwareCompare(11) >= 0;
        bool Feature5_49 => Version.IsHardwareEquals(49) && Version.SoftwareCompare(12) >= 0;
        bool Feature1_29 => Version.IsHardwareEquals(29) && Version.SoftwareCompare(5) >= 0;
        bool Feature2_29 => Version.IsHardwareEquals(29) && !(Version.SoftwareCompare(8, 1) < 0);
        /// <summary>
        /// Feature_115 has no software bound, so any hardware 115 gets every feature the 49 flags
        /// gate. Many checks in this class are written as some 49 flag or Feature_115.
        /// </summary>
        bool Feature_115 => Version.IsHardwareEquals(115);

        /// <summary>
        /// Возвращает набор параметров
        /// </summary>
        public override IEnumerable<ParamKindInfo> ParamSet {
            // This is an iterator, so nothing is evaluated until the sequence is enumerated. Every
            // enumeration re-checks Version, the modification and the stored energy-registration
            // type. Base parameters come first, then voltage, frequency and current unbalance; the
            // remaining blocks follow in the order below, each guarded by its own condition.
            get {
                foreach (var param in base.ParamSet)
                    yield return param;

                yield return Params.Voltage;
                yield return Params.Frequency;
                yield return Params.CurrentUnbalance;

                // Voltage deviation checks Version.Software directly, with no hardware check, so
                // any product at software 11 or above gets the three deviation values.
                if (Version.Software >= 11) {
                    foreach (var param in Params.VoltageDeviation)
                        yield return param;
                }

                // The phase and neutral blocks are both always listed, even on meters without
                // neutral control. Each block yields its tangent only for Feature5_49 or
                // Feature_115.
                foreach (var param in Params.Phase.GetParamSet(this))
                    yield return param;
                foreach (var param in Params.Netural.GetParamSet(this))
                    yield return param;

                foreach (var param in ElectroMeterModel.Params.TariffParameters.EnergyActive)
                    yield return param;
                foreach (var param in Params.PowerProfileActive)
                    yield return param;

                // With an interval archive, summed active energy and the active power profile also
                // get the archive kind chosen by IntervalArchiveType, looked up in
                // ArchiveValueKind.All.
                if (IntervalArchiveType != null) {
                    var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
                    yield return new ParamKindInfo(ElectroMeterModel.Params.TariffParameters.ArchiveSummActiveParam, kind);
                    yield return new ParamKindInfo(Params.PowerProfileActiveParam, kind);
                }

                // Any accuracy other than Active adds reactive energy and the Q1 and Q4 profiles.
                // With an interval archive, their archive kinds are added as well.
                if (Modification.Accuracy != ModificationInfo.AccuracyType.Active) {
                    foreach (var param in ElectroMeterModel.Params.TariffParameters.EnergyReactive)
                        yield return param;
                    foreach (var param in Params.PowerProfileReactive)
                        yield return param;

                    if (IntervalArchiveType != null) {
                        var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
                        yield return new ParamKindInfo(ElectroMeterModel.Params.TariffParameters.ArchiveSummReactiveQ1Param, kind);
                        yield return new ParamKindInfo(ElectroMeterModel.Params.TariffParameters.ArchiveSummReactiveQ4Param, kind);
                        yield return new ParamKindInfo(Params.PowerProfileReactiveQ1Param, kind);
                        yield return new ParamKindInfo(Params.PowerProfileReactiveQ4Param, kind);
                    }
                }

                foreach (var param in Params.JournalLimits.GetParameters(this))
                    yield return param;

                // Products 29, 49 and 115 get the bidirectional switch and the button-unlock
                // criterion. The reverse parameters follow only when the stored
                // energy-registration type is Bidirectional, the value identification writes into
                // the property scope.
                if (Version.Product is 29 or 49 or 115) {
                    foreach (var param in Params.BidirectionalAccountingParameters)
                        yield return param;
                    foreach (var param in Params.DisconnectingCriteria)
                        yield return param;

                    // Storage is read on every enumeration. A changed registration type therefore
                    // changes the list the next time ParamSet is enumerated.
                    if (TypeValueStorageHelper.Get<PropertyDeviceInfo, EnergyRegistrationType>(Storage, energyRegistrationTypeProperty) ==
                        EnergyRegistrationType.Bidirectional) {
                        foreach (var param in Params.BidirectionalAccountingKinds)
                            yield return param;
                        foreach (var param in Params.ReversePowerProfileActive)
                            yield return param;

                        if (IntervalArchiveType != null) {
                            var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
                            yield return new ParamKindInfo(Params.ReversePowerProfileActiveParam, kind);
                        }

                        if (Modification.Accuracy != ModificationInfo.AccuracyType.Active) {
                            foreach (var param in Params.ReversePowerProfileReactive)
                                yield return param;

                            if (IntervalArchiveType != null) {
                                var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
                                yield return new ParamKindInfo(Params.ReversePowerProfileReactiveQ2Param, kind);
                                yield return new ParamKindInfo(Params.ReversePowerProfileReactiveQ3Param, kind);
                            }
                        }
                    }
                }

                // These flags also gate the monthly consumption menu items and the average-power
                // time. Here they add the three reverse integral parameters with the interval
                // archive kind, whatever the registration type.
                if (Feature1_29 || Feature1_49 || Feature_115) {
                    if (IntervalArchiveType != null) {
                        var kind = ArchiveValueKind.All[IntervalArchiveType.Value];
                        foreach (var param in Params.BidirectionalAccountingParams)
                            yield return new ParamKindInfo(param, kind);
                    }
                }

                // Clock settings are offered on every device, while the special month day is
                // offered only on products 49 and 115.
                foreach (var param in Params.DateTimeSettings)
                    yield return param;

                if (Version.Product is 49 or 115)
                    yield return Params.SpecialMonthDaySettings;

                if (Feature1_29 || Feature1_49 || Feature_115)
                    yield return Params.AccumTimeAveragePowerKind;

                // DLMS passwords need both a DLMS modification and one of the three Feature1
                // flags.
                if (IsDLMSSupport) {
                    if (Feature1_29 || Feature1_49 || Feature_115) {
                        foreach (var param in Params.DlmsPasswords)
                            yield return param;
                    }
                }

                // Reverse tariff parameters come with product 49 from software 11.18, or with any
                // hardware 115. This line checks Version.Product, while the Feature flags use
                // IsHardwareEquals.
                if ((Version.Product == 49 && Version.SoftwareCompare(11, 18) >= 0) || Feature_115) {
                    foreach (var param in ElectroMeterModel.Params.TariffParameters.Reverse)
                        yield return param;
                }

                // The phase-only accounting switch is yielded last, gated like relay groups 7 to
                // 9.
                if (Feature5_49 || Feature_115) {
                    yield return Params.IsPhaseOnlyAccountingEnabled;
                }
            }
        }
        /// <summary>
        /// Supplies the visual-info value 2.7 and the model's ToString text through the
        /// IVisualParamProvider interface.
        /// </summary>
        ParamVisualInfo IVisualParamProvider.ParamProviderVisualInfo => new(2.7);
        string IVisualParamProvider.ParamProviderName => ToString();


        /// <summary>
        /// Builds the menu configuration. Most items take the running offset as their position,
        /// while some take fixed positions, so the order in which items are added must not change.
        /// System items take 0 to 5 and network items 6 to 12. The error list uses 29, GSM
        /// statistics 42 and current unbalance 28.
        /// </summary>
        protected override MenuConfigModel[] BuildMenuConfigurations() {
            var defaultMenuConfiguration = new MenuConfigModel("Общая конфигурация");
            var offset = 0;
            var group = new MenuGroup("Системные");

            // Each MenuItem receives its group, display name, position, identifier, short label
            // and a flag. The created object is not kept in a variable; it is passed the group it
            // belongs to.
            new MenuItem(group, "Тест индикатора", offset++, "31a1efd9-ab99-4a9b-9a9a-fd4a70e59425", "Тест", true);
            new MenuItem(group, "Версия ПО", offset++, "a0143f86-934b-47a8-987a-16fa64953982", "ПО", true);
            new MenuItem(group, "Текущая дата", offset++, "4943d2ee-a59d-45b4-9e14-81280b85fb90", "Дт", false);
            new MenuItem(group, "Текущее время", offset++, "3430a673-2c38-4c61-9883-bbabe0c7c01f", "Вр", false);
            new MenuItem(group, "Температура в корпусе", offset++, "a940855d-d52a-4c1f-9fb7-bce97265382d", "Тмп", true);
            new MenuItem(group, "Коэффициент коррекции часов", offset++, "4aa1d910-fb66-4fe8-ab12-585369e672e3", "КК", true);
            // Because && binds tighter than ||, this reads as: product 14 from software 8.2, or
            // product 29, 49 or 115.
            if (Version.Product == 14 && Version.SoftwareCompare(8, 2) >= 0 || Version.Product is 29 or 49 or 115) {
                new MenuItem(group, "Перечень ошибок", 29, "d4a79327-4ede-4a60-9378-d654604914a6", "Стат", false);
            }
            if (Feature5_49 || Feature_115) {
                new MenuItem(group, "Статистика GSM", 42, "c82c94ab-5e4e-4cd9-a34f-1efce5bca107", "GSM", false);
            }
            defaultMenuConfiguration.Groups.Add(group);

            group = new MenuGroup("Параметры сети");
            new MenuItem(group, "Действующее значение силы тока", offset++, "2f7693c8-a4f0-423a-8cfb-d1d218797bc8", "I", false);
            new MenuItem(group, "Действующее значение напряжения", offset++, "dfa61f3d-5efe-4dfb-a48a-b9a2729efad7", "U", false);
            new MenuItem(group, "Активная мощность", offset++, "bbd43fb5-1424-4d4b-a35d-62a4b2446622", "P", false);
            new MenuItem(group, "Реактивная мощность", offset++, "1db5aeff-9a54-4213-8269-77ea3bc89968", "Q", false);
            new MenuItem(group, "Полная мощность", offset++, "f3965bae-652e-45a2-a702-aa75ab4d6b29", "S", false);
            new MenuItem(group, "Частота сети", offset++, "facf58a5-8768-4fe0-b5b8-86026112f05b", "F", false);
            new MenuItem(group, "Коэффициент мощности", offset++, "b9e14d41-acea-451d-ae02-81e88c3ad7e0", "COS", false);
            if (Version.Product is 29 or 49 or 115)
                new MenuItem(group, "Небаланс токов", 28, "446c392e-f491-4526-a73d-4b7ecb2a1c81", "Небаланс", false);
            defaultMenuConfiguration.Groups.Add(group);

            // A local function that captures offset and adds one tariff group. It always consumes
            // three running positions: the active item takes one, and the two reactive items take
            // two more, or offset skips two when there is no reactive energy. Starting at 13, the
            // sum takes 13 to 15, and tariffs 1 to 4 take 16 to 18, 19 to 21, 22 to 24 and 25 to
            // 27.
            void AddTariffGroup(string shortName, string name, string g1, string g2, string g3, int monthIndex, string monthId, int reverseIndex = -1, string reverseId = "") {
                var group1 = new MenuGroup(name);

                new MenuItem(group1, "Активная энергия потребление", offset++, g1, $"A+{shortName}", true);
                if (HasReactive) {
                    // Under Feature5_49 or Feature_115, the two reactive items are labelled import
                    // and export. Otherwise they are labelled Q1 and Q4, using the same
                    // identifiers and positions.
                    if (Feature5_49 || Feature_115) {
                        new MenuItem(group1, "Реактивная энергия потребление", offset++, g2, $"R+{shortName}", true);
                        new MenuItem(group1, "Реактивная энергия генерация", offset++, g3, $"R-{shortName}", true);
                    }
                    else {
                        new MenuItem(group1, "Реактивная энергия Q1", offset++, g2, $"Q1+{shortName}", true);
                        new MenuItem(group1, "Реактивная энергия Q4", offset++, g3, $"Q4+{shortName}", true);
                    }
                }
                else {
                    offset += 2;
                }

                // Last-month consumption uses the fixed position passed in: 33 for the sum and 34
                // to 37 for tariffs 1 to 4.
                if (Feature1_29 || Feature1_49 || Feature_115) {
                    new MenuItem(group1, "Активная энергия потребление за последний месяц", monthIndex, monthId, $"МА+{shortName}", true);
                }
                // The default -1 marks a group without an export item. Only the four tariff calls
                // pass positions 38 to 41, and the item appears only with Feature5_49 or
                // Feature_115 and bidirectional registration.
                if (reverseIndex != -1) {
                    if (Feature5_49 || Feature_115) {
                        if (TypeValueStorageHelper.Get<PropertyDeviceInfo, EnergyRegistrationType>(Storage, energyRegistrationTypeProperty) ==
                            EnergyRegistrationType.Bidirectional) {
                            new MenuItem(group1, "Активная энергия генерация", reverseIndex, reverseId, $"А-{shortName}", true);
                        }
                    }
                }

                defaultMenuConfiguration.Groups.Add(group1);
            }

            // Call order sets the running offset ranges, so inserting or reordering a call shifts
            // the positions of every later tariff group.
            AddTariffGroup("Σ", "Сумма по тарифам", "2582bd67-f6f0-46ef-8b47-d283a106892a", "d7d0b43a-de8e-4b13-9084-bf6befbd6f23", "cffe897d-f0c1-4ec7-980e-f8e271b9f1f3", 33, "f9e12208-459a-48d1-a055-2aa1d7bed319");
            AddTariffGroup("Т1", "Тариф 1", "e2ec173d-c068-45a5-89d7-8bb59e28fc5d", "6df59ac7-2f57-4eb8-973f-64b6022af571", "b0d2fed6-3a08-4911-abc6-b628b4740536", 34, "3ae0dded-d4e8-4271-96c7-48f4517b4819", 38, "f4e69cfa-2aaa-4f1a-91f5-24fed79bb0f8");
            AddTariffGroup("Т2", "Тариф 2", "10d4b74d-acc2-439c-8d26-a233f9de3ee6", "06c91d43-c10a-4a72-8cf0-51dcd699c145", "7f9cb851-097c-43e8-97a3-bf20599e59e8", 35, "64763298-2c6d-4f09-9f3c-5c7575a441ab", 39, "139f41ed-d2ed-4986-9aef-1e2397dc0829");
            AddTariffGroup("Т3", "Тариф 3", "638d7554-c6cd-4a87-8e12-cb990033d32e", "8ef4753b-b9ba-407b-b873-937720be2453", "43b80a48-1f4c-4b53-8ae7-2cc080d08a5c", 36, "cb0dc0ad-0a15-4380-aa01-606b50428b29", 40, "b4b53f73-cc18-48d5-9164-334b82184fd0");
            AddTariffGroup("Т4", "Тариф 4", "578ba229-f7b4-4fbd-84ec-80c35994faa2", "e78ba9a8-5aa3-4f6c-b386-62e6aba5b251", "ea850e65-5ab5-4067-a03d-2759adf0b86e", 37, "01c77063-6f28-48e4-82ba-c1f2d62880e8", 41, "976798a6-9aee-4a11-96e2-b219aa033da0");

            // The sum export group uses fixed positions 30 to 32 and the same identifiers in both
            // branches. Only the group and item names differ between the Feature5_49 or
            // Feature_115 level and other products.
            if (Version.Product is 29 or 49 or 115) {
                if (TypeValueStorageHelper.Get<PropertyDeviceInfo, EnergyRegistrationType>(Storage, energyRegistrationTypeProperty) ==
                    EnergyRegistrationType.Bidirectional) {
                    if (Feature5_49 || Feature_115) {
                        group = new MenuGroup("Генерация по сумме тарифов");
                        new MenuItem(group, "Активная энергия генерация", 30, "4d1dcbac-a529-4b59-abc3-ed5f347004f7", "A-Σ", true);
                        if (HasReactive) {
                            new MenuItem(group, "Реактивная энергия Q2", 31, "7b43f0b1-ad28-49ac-b3cf-68a0f21abde8", "Q2-Σ", true);
                            new MenuItem(group, "Реактивная энергия Q3", 32, "7c882cfb-c0b7-4296-bbdc-0d789207bad8", "Q3-Σ", true);
                        }
                        defaultMenuConfiguration.Groups.Add(group);
                    }
                    else {
                        group = new MenuGroup("Реверс");
                        new MenuItem(group, "Выданная активная энергия по сумме тарифов", 30, "4d1dcbac-a529-4b59-abc3-ed5f347004f7", "A-Σ", true);
                        if (HasReactive) {
                            new MenuItem(group, "Реактивная энергия Q2 по сумме тарифов", 31, "7b43f0b1-ad28-49ac-b3cf-68a0f21abde8", "Q2-Σ", true);
                            new MenuItem(group, "Реактивная энергия Q3 по сумме тарифов", 32, "7c882cfb-c0b7-4296-bbdc-0d789207bad8", "Q3-Σ", true);
                        }
                        defaultMenuConfiguration.Groups.Add(group);
                    }
                }
            }

            // A device without the newer feature level gets this single default configuration.
            MenuConfigModel[] result = new[] { defaultMenuConfiguration };

            // With Feature5_49 or Feature_115, the result is replaced by two configurations,
            // button switching and automatic switching. Each is filled from the default by Assign,
            // and the default object itself is not returned.
            if (Feature5_49 || Feature_115) {
                result = new MenuConfigModel[2];

                {
                    var conf = new MenuConfigModel("Переключение по кнопке");
                    conf.Assign(defaultMenuConfiguration);
                    result[0] = conf;
                }

                {
                    var conf = new MenuConfigModel("Автоматическое переключение");
                    conf.Assign(defaultMenuConfiguration);
                    result[1] = conf;
                }
            }

            return result;
        }


        /// <summary>
        /// The factory node exposed as Info. It builds the model from storage and implements device
        /// and property identification.
        /// </summary>
        sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo {
            public PrivateFactoryInfoNode(String name, params PropertyDeviceInfo[] childs)
              : base(name, childs) {
            }

            /// <summary>
            /// The model constructor is private, so this override is the only way shown to build a
            /// model. Storage must already hold the modification, or the constructor throws.
            /// </summary>
            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) {
                return new OnePhaseElectroMeterModel(storage);
            }

            IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope) {
                // The shared identify step checks the device against product codes 29, 14, 49 and
                // 115 and the modification property. Any feedback other than success is returned
                // unchanged.
                var f = IdentifyDevice(context, propertyScope, modificationProperty, Info, 29, 14, 49, 115);
                if (!(f is SuccessIdentifyDeviceFeedback)) return f;
                // Product 14 returns the success feedback straight away. Products 29, 49 and 115
                // first read extra properties from the device.
                switch (propertyScope.Get(PulsarIotDeviceModel.VersionProperty).Product) {
                    case 29:
                    case 49:
                    case 115:
                        var device = (PulsarDeviceModel)context;
                        var driver = device.CreateDriver<OnePhaseElectroMeterDriver>();

                        // Inside DriverProcessing, the energy-registration type is read and stored
                        // in the scope, then the memory capacity is read. A non-null result from
                        // DriverProcessing makes the method return null instead of the success
                        // feedback.
                        if (device.DriverProcessing(() => {
                            Log.Message("Чтение типа регистрации энергии устройства «{0}»...", LoggerLevel.Debug, device);
                            var e = driver.NetEnergyRegistrationType;
                            var v = EnumHelper<EnergyRegistrationType>.FriendlyName(e);
                            Log.Message("Успешно прочитан тип регистрации энергии устройства «{0}»", LoggerLevel.Info, v);
                            propertyScope[energyRegistrationTypeProperty] = e;

                            Log.Message("Чтение объёма памяти устройства «{0}»...", LoggerLevel.Debug, device);
                            var m = driver.NetEepromCapacity;
                            Log.Message("Успешно прочитан объём памяти «{0}»", LoggerLevel.Info, EnumHelper.FriendlyName(m));

                            // The capacity enum is compared by its integer value. Values 0 and 1
                            // return here, so the interval archive type is never written to the
                            // scope for such devices.
                            if ((int)m < 2)
                                return;

                            Log.Message("Чтение типа интервального архива «{0}»...", LoggerLevel.Debug, device);
                            var intervalArchiveType = driver.NetIntervalArchiveType;
                            Log.Message("Успешно прочитан тип интервального архива «{0}»", LoggerLevel.Info, intervalArchiveType.GetDescription());
                            propertyScope[intervalArchiveTypeProperty] = intervalArchiveType;
                        }) != null)
                            return null;
                        return f;
                    default:
                        return f;
                }
            }

            /// <summary>
            /// Only the modification property can be identified; any other property throws
            /// NotSupportedException. The feedback stays null if the device reports no modification
            /// or the processing block never reaches the success line.
            /// </summary>
            IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property) {
                var device = (PulsarDeviceModel)context;
                var driver = device.CreateDriver<OnePhaseElectroMeterDriver>();

                IdentifyPropertyFeedback feedback = null;

                if (property == modificationProperty) {
                    device.DriverProcessing(() => {
                        Log.Message("Чтение модификации устройства «{0}»...", LoggerLevel.Debug, device);
                        var modification = driver.NetModification;
                        if (modification == null) {
                            Log.Message("Не удалось определить модификацию устройства!", LoggerLevel.Warning);
                            return;
                        }
                        feedback = new SuccessIdentifyPropertyFeedback(modification);
                        Log.Message("Успешно прочитана модификация «{0}»", LoggerLevel.Info, modification.FriendlyName);
                    });
                }
                else
                    throw new NotSupportedException();

                return feedback;
            }
        }
        /// <summary>
        /// Адаптер свойства модификации однофазного счётчика
        /// </summary>
        sealed class ModificationPropertyInfoNode : PropertyDeviceInfo<ModificationInfo> {
            /// <summary>
            /// Инициализирует объект класса
            /// </summary>
            /// <param name="name">Имя узла</param>
            public ModificationPropertyInfoNode(String name)
              : base(name) {
            }

            /// <summary>
            /// Сериализация свойства
            /// </summary>
            /// <param name="value">Значение свойства</param>
            /// <returns>Представление значения</returns>
            public override String SeriaizeGeneric(ModificationInfo value) {
                // A null modification serializes to an empty string; otherwise its ToString text
                // is stored. DeserializeGeneric reads that text back with ModificationInfo.Parse.
                if (value == null) return String.Empty;
                return value.ToString();
            }
            /// <summary>
            /// Разбор свойства
            /// </summary>
            /// <param name="data">Представление значения</param>
            /// <returns>Значение свойства</returns>
            public override ModificationInfo DeserializeGeneric(String data) {
                // When Parse returns null, the value falls back to DefaultValueGeneric instead of
                // passing the null on.
                return ModificationInfo.Parse(data) ?? DefaultValueGeneric;
            }
        }

        /// <summary>
        /// Holds static descriptors shared by every instance. Field initializers such as
        /// BidirectionalAccountingParameters, DisconnectingCriteria and DlmsPasswords run before
        /// the static constructor body, which is why that body can add to these lists.
        /// </summary>
        static class Params {
            /// <summary>
            /// Напряжение
            /// </summary>
            public static readonly ParamKindInfo Voltage;
            /// <summary>
            /// Отклонение напряжения
            /// </summary>
            public static readonly IList<ParamKindInfo> VoltageDeviation;
            /// <summary>
            /// Частота
            /// </summary>
            public static readonly ParamKindInfo Frequency;
            /// <summary>
            /// Фаза
            /// </summary>
            public static readonly PhaseBlock Phase;
            /// <summary>
            /// Нейтраль
            /// </summary>
            public static readonly PhaseBlock Netural;
            /// <summary>
            /// Дисбаланс тока
            /// </summary>
            public static readonly ParamKindInfo CurrentUnbalance;
            /// <summary>
            /// Профиль мощности активной энергии, получение
            /// </summary>
            public static readonly IList<ParamKindInfo> PowerProfileActive;
            /// <summary>
            /// Профиль мощности реактивной энергии, получение
            /// </summary>
            public static readonly IList<ParamKindInfo> PowerProfileReactive;
            /// <summary>
            /// Профиль мощности активной энергии, передача
            /// </summary>
            public static readonly IList<ParamKindInfo> ReversePowerProfileActive;
            /// <summary>
            /// Профиль мощности реактивной энергии, передача
            /// </summary>
            public static readonly IList<ParamKindInfo> ReversePowerProfileReactive;
            /// <summary>
            /// Reverse integral kinds, each descriptor with current, hour, day and month kinds.
            /// ParamSet lists them only for bidirectional registration.
            /// </summary>
            public static readonly IList<ParamKindInfo> BidirectionalAccountingKinds;
            /// <summary>
            /// The same three reverse descriptors without kinds. ParamSet pairs each with the
            /// interval archive kind.
            /// </summary>
            public static readonly IList<ParamDataInfo> BidirectionalAccountingParams;
            public static readonly IList<ParamKindInfo> BidirectionalAccountingParameters = new List<ParamKindInfo>();
            public static readonly IList<ParamKindInfo> DisconnectingCriteria = new List<ParamKindInfo>();
            /// <summary>
            /// Profile channels handed to ExecuteParamTask and paired with archive kinds in
            /// ParamSet.
            /// </summary>
            public static readonly ParamDataInfo PowerProfileActiveParam;
            public static readonly ParamDataInfo PowerProfileReactiveQ1Param;
            public static readonly ParamDataInfo PowerProfileReactiveQ4Param;
            public static readonly ParamDataInfo ReversePowerProfileActiveParam;
            public static readonly ParamDataInfo ReversePowerProfileReactiveQ2Param;
            public static readonly ParamDataInfo ReversePowerProfileReactiveQ3Param;

            public static readonly IList<ParamKindInfo> DateTimeSettings;
            public static readonly ParamKindInfo SpecialMonthDaySettings;
            public static readonly ParamKindInfo AccumTimeAveragePowerKind;

            public static readonly IList<ParamKindInfo> DlmsPasswords = new List<ParamKindInfo>();
            public static readonly ParamKindInfo IsPhaseOnlyAccountingEnabled;

            /// <summary>
            /// Состояние фазовых параметров
            /// </summary>
            public sealed class PhaseBlock {
                /// <summary>
                /// Инициализирует объект состояния фазовых параметров
                /// </summary>
                public PhaseBlock(ParamKindInfo current, ParamKindInfo activePower, ParamKindInfo reactivePower, ParamKindInfo fullPower, ParamKindInfo coeffPower, ParamKindInfo angle, ParamKindInfo tangent) {
                    Current = current;
                    ActivePower = activePower;
                    ReactivePower = reactivePower;
                    FullPower = fullPower;
                    CoeffPower = coeffPower;
                    Angle = angle;
                    Tangent = tangent;
                }

                /// <summary>
                /// Ток
                /// </summary>
                public ParamKindInfo Current { get; private set; }
                /// <summary>
                /// Активная мощность
                /// </summary>
                public ParamKindInfo ActivePower { get; private set; }
                /// <summary>
                /// Реактивная мощность
                /// </summary>
                public ParamKindInfo ReactivePower { get; private set; }
                /// <summary>
                /// Полная мощность
                /// </summary>
                public ParamKindInfo FullPower { get; private set; }
                /// <summary>
                /// Коэффициент мощности
                /// </summary>
                public ParamKindInfo CoeffPower { get; private set; }
                /// <summary>
                /// Угол
                /// </summary>
                public ParamKindInfo Angle { get; private set; }
                /// <summary>
                /// Тангенс
                /// </summary>
                public ParamKindInfo Tangent { get; private set; }

                /// <summary>
                /// Возвращает набор параметров фазы
                /// </summary>
                /// <param name="device">Запрашивающее устройство</param>
                /// <returns>Набор параметров фазы</returns>
                public IEnumerable<ParamKindInfo> GetParamSet(OnePhaseElectroMeterModel device) {
                    // Yields the six values in this order, adding the tangent only when the device
                    // has Feature5_49 or Feature_115. ParamSet emits them in this same order.
                    yield return Current;
                    yield return ActivePower;
                    yield return ReactivePower;
                    yield return FullPower;
                    yield return CoeffPower;
                    yield return Angle;
                    if (device.Feature5_49 || device.Feature_115) {
                        yield return Tangent;
                    }
                }
            }

            public static class JournalLimits {
                /// <summary>
                /// Common receives the current, power and power-factor limits, in that order. The
                /// rated voltage and the deviation threshold are kept apart because only some
                /// devices get them.
                /// </summary>
                public static List<ParamKindInfo> Common { get; } = new();
                public static ParamKindInfo RatedVoltageKindInfo { get; }
                public static ParamKindInfo ThresholdDeviationRatedVoltage { get; }

                /// <summary>
                /// Hangs a new group under the base meter's journal-limit group and registers each
                /// limit both as a child of that group and as a read-write kind. Ranges are current
                /// 0 to 100 A with three decimals, power 0 to 26000 W, rated voltage 220 to 230 V,
                /// threshold 5 to 30 percent and power factor 0 to 1.
                /// </summary>
                static JournalLimits() {
                    var commonGroup = new ParamGroupInfo("5e19587b-07e7-415d-bf75-431d1c4658dd", "Остальные лимиты");
                    ElectroMeterModel.Params.JournalLimits.VisualGroup.AddChilds(commonGroup);

                    var current = new DriverPropertyParamDataInfo("344725b7-a24e-4cb8-b77e-3cfe80638bd0", "Ток, максимум", ConfigValueGroup.Default,
                        new RealValueFormat(3, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(100))),
                        ValueUnit.Amp, new(1), "NetCurrentJournalLimit");
                    commonGroup.AddChilds(current);
                    Common.Add(new(current, CurrentValueKind.ReadWrite));

                    var power = new DriverPropertyParamDataInfo("6edf20db-d161-4333-9682-9830ad028095", "Мощность, максимум", ConfigValueGroup.Default,
                        new SignedValueFormat(range: new (ValueData.FromSigned(0), ValueData.FromSigned(26000))),
                        ValueUnit.Watt, new(1), "NetPowerJournalLimit");
                    commonGroup.AddChilds(power);
                    Common.Add(new(power, CurrentValueKind.ReadWrite));

                    var ratedVoltage = new DriverPropertyParamDataInfo("f2934901-9a25-4ef6-9d8e-a70d8de37001", "Номинальное напряжение", ConfigValueGroup.Default,
                        new UnsignedValueFormat(format: "D", range: new ValueRange(ValueData.FromUnsigned(220), ValueData.FromUnsigned(230))),
                        ValueUnit.Volt, new(1), "NetRatedVoltage");
                    commonGroup.AddChilds(ratedVoltage);
                    RatedVoltageKindInfo = new(ratedVoltage, CurrentValueKind.ReadWrite);

                    var thresholdDeviation = new DriverPropertyParamDataInfo("6985cf42-2beb-44af-fc74-0f9c00e3a8a5", "Порог от номинального напряжения", ConfigValueGroup.Default,
                        new SignedValueFormat(range: new (ValueData.FromSigned(5), ValueData.FromSigned(30))),
                        ValueUnit.Percent, new(1), "NetThresholdDeviationRatedVoltage");
                    commonGroup.AddChilds(thresholdDeviation);
                    ThresholdDeviationRatedVoltage = new(thresholdDeviation, CurrentValueKind.ReadWrite);

                    var powerFactor = new DriverPropertyParamDataInfo("b62c8727-0796-4331-aa55-3b3b1ab6d333", "Порог коэффициента мощности", ConfigValueGroup.Default,
                        new RealValueFormat(3, new ValueRange(ValueData.FromReal(0), ValueData.FromReal(1))),
                        ValueUnit.Empty, new(1), "NetJournalPowerCoefficientLimit");
                    commonGroup.AddChilds(powerFactor);
                    Common.Add(new(powerFactor, CurrentValueKind.ReadWrite));
                }
                /// <summary>
                /// The threshold and the rated voltage follow the common limits only with
                /// Feature3_49 or Feature_115, the same level that adds the error dashboard.
                /// </summary>
                public static IEnumerable<ParamKindInfo> GetParameters(OnePhaseElectroMeterModel device) {
                    foreach (var pair in Common)
                        yield return pair;
                    if (device.Feature3_49 || device.Feature_115) {
                        yield return ThresholdDeviationRatedVoltage;
                        yield return RatedVoltageKindInfo;
                    }
                }
            }

            /// <summary>
            /// Runs once, before Params is first used. Descriptors are created and added to
            /// parameter groups. Each DriverPropertyParamDataInfo is given the driver property path
            /// it reads, for example 'NetPhase' then 'Voltage'.
            /// </summary>
            static Params() {
                #region Фаза

                {
                    // The 'Сеть' group holds voltage, frequency and current unbalance, plus a
                    // nested voltage-deviation group.
                    var pgroup = new ParamGroupInfo("87703b8d-9bcd-43ad-a9f5-2a3bd6bd3b21", "Сеть");

                    var voltage = new DriverPropertyParamDataInfo("6036dd70-f6a0-4bcd-b8b9-b1855449b3b0", "Напряжение", AccountValueGroup.Instant,
                        RealValueFormat.Rank2, ValueUnit.Volt, new(1.1, null),
                        "NetPhase", "Voltage"
                    );
                    pgroup.AddChilds(voltage);
                    Voltage = new(voltage, CurrentValueKind.ReadOnly);

                    var frequency = new DriverPropertyParamDataInfo("efe7554d-acb2-4670-9872-beaa73971b86", "Частота", AccountValueGroup.Instant,
                        RealValueFormat.Rank2, ValueUnit.Freq, new(1, null),
                        "NetCommon", "Frequency"
                    );
                    pgroup.AddChilds(frequency);
                    Frequency = new(frequency, CurrentValueKind.ReadOnly);

                    var currentUnbalance = new DriverPropertyParamDataInfo("05777e4c-105d-4974-b735-5efc815299a8", "Небаланс тока", AccountValueGroup.Instant,
                        RealValueFormat.Rank1, ValueUnit.Amp, new(1.1, null),
                        "NetCurrentUnbalance"
                    );
                    pgroup.AddChilds(currentUnbalance);
                    CurrentUnbalance = new(currentUnbalance, CurrentValueKind.ReadOnly);

                    // The positive, negative and established deviation values are collected into
                    // one list, which ParamSet yields from software 11.
                    var voltageDeviation = new List<ParamKindInfo>();

                    var pgroup2 = new ParamGroupInfo("b4538ff4-dd60-4fe0-b5b4-ba2eb7f70125", "Отклонение напряжения");
                    pgroup.AddChilds(pgroup2);

                    var positive = new DriverPropertyParamDataInfo("e780a53f-e33e-4814-9e61-5d5bb57b86ba", "Положительное", AccountValueGroup.Instant,
                        RealValueFormat.Rank2, ValueUnit.Percent, new(1.3, null),
                        "NetCommon", "VoltageDeviation", "Positive"
                    );
                    pgroup2.AddChilds(positive);
                    voltageDeviation.Add(new(positive, CurrentValueKind.ReadOnly));

                    var negative = new DriverPropertyParamDataInfo("e53cf551-9b5d-4088-be6a-106a5a28ba4d", "Отрицательное", AccountValueGroup.Instant,
                        RealValueFormat.Rank2, ValueUnit.Percent, new(1.3, null),
                        "NetCommon", "VoltageDeviation", "Negative"
                    );
                    pgroup2.AddChilds(negative);
                    voltageDeviation.Add(new(negative, CurrentValueKind.ReadOnly));

                    var established = new DriverPropertyParamDataInfo("145310d5-71f4-4906-afef-6655a094f147", "Установившееся", AccountValueGroup.Instant,
                        RealValueFormat.Rank2, ValueUnit.Percent, new(1.35, null),
                        "NetCommon", "VoltageDeviation", "Established"
                    );
                    pgroup2.AddChilds(established);
                    voltageDeviation.Add(new(established, CurrentValueKind.ReadOnly));

                    VoltageDeviation = voltageDeviation;

                    // The phase block is built by a local function that calls Build on the group
                    // factory and then reads the first ParamKinds Instance of each factory. In
                    // both the phase and the neutral block, Build is called before any Instance is
                    // read.
                    Func<PhaseBlock> f;
                    {
                        var tgroup = new ParamGroupInfoFactory() {
                            Name = "Фаза",
                            IdText = "59546541-fbff-4c0b-a350-cfa6442d1b70"
                        };

                        var tcurrent = new DriverPropertyParamDataInfoFactory() {
                            Name = "Ток",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = ValueUnit.Amp,
                            VisualInfo = new(0.7, null),
                            PropertyNames = new[] { "NetPhase", "Current" },
                            IdText = "13824a0d-4149-4fd0-87b6-ac6a08a987ab",
                        };
                        // Each factory gets exactly one read-only kind, which is why the block
                        // reads ParamKinds[0].
                        tcurrent.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup.Childs.Add(tcurrent);

                        var tangle = new DriverPropertyParamDataInfoFactory() {
                            Name = "Угол",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank1,
                            Unit = ValueUnit.Degree,
                            VisualInfo = new(0.7, null),
                            PropertyNames = new[] { "NetPhase", "Angle" },
                            IdText = "59894f6f-c235-4acd-91a5-62bf148314e5",
                        };
                        tangle.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup.Childs.Add(tangle);

                        var tgroup2 = new ParamGroupInfoFactory() {
                            Name = "Мощность",
                            IdText = "02bcbc90-cab9-4214-abe5-bc2e0b029230",
                        };
                        tgroup.Childs.Add(tgroup2);

                        var tcoeff = new DriverPropertyParamDataInfoFactory() {
                            Name = "Коэффициент",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = ValueUnit.Empty,
                            VisualInfo = new(1.1, null),
                            PropertyNames = new[] { "NetPhase", "CoeffPower" },
                            IdText = "49420909-930d-49aa-b7a5-ed6f4f06d222",
                        };
                        tcoeff.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tcoeff);

                        var tactive = new DriverPropertyParamDataInfoFactory() {
                            Name = "Актив",
                            Group = AccountValueGroup.Instant,
                            Format = SignedValueFormat.Default,
                            Unit = ValueUnit.Watt,
                            VisualInfo = new(1, null),
                            PropertyNames = new[] { "NetPhase", "ActivePower" },
                            IdText = "f198073e-ef47-4f2a-9c0a-3ce1f52968d2",
                        };
                        tactive.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tactive);

                        var treactive = new DriverPropertyParamDataInfoFactory() {
                            Name = "Реактив",
                            Group = AccountValueGroup.Instant,
                            Format = SignedValueFormat.Default,
                            Unit = ValueUnit.War,
                            VisualInfo = new(1, null),
                            PropertyNames = new[] { "NetPhase", "ReactivePower" },
                            IdText = "34b3bb04-a6ee-4cbe-b8c8-6c76493d974a",
                        };
                        treactive.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(treactive);

                        var tfull = new DriverPropertyParamDataInfoFactory() {
                            Name = "Полная",
                            Group = AccountValueGroup.Instant,
                            Format = SignedValueFormat.Default,
                            Unit = ValueUnit.WA,
                            VisualInfo = new(1, null),
                            PropertyNames = new[] { "NetPhase", "FullPower" },
                            IdText = "927c748c-7a8a-43e7-bab2-c0a135a772ba",
                        };
                        tfull.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tfull);

                        var tangent = new DriverPropertyParamDataInfoFactory() {
                            Name = "Коэффициент tgf",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = ValueUnit.Empty,
                            VisualInfo = new(2.5, null),
                            PropertyNames = new[] { "NetPhase", "Tangent" },
                            IdText = "24156659-d9e3-4ac0-9fcf-129461d9d1a1",
                        };
                        tangent.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tangent);

                        f = () => {
                            tgroup.Build();
                            return new(
                                tcurrent.ParamKinds[0].Instance, tactive.ParamKinds[0].Instance,
                                treactive.ParamKinds[0].Instance, tfull.ParamKinds[0].Instance, tcoeff.ParamKinds[0].Instance,
                                tangle.ParamKinds[0].Instance, tangent.ParamKinds[0].Instance
                            );

                        };
                    }
                    // The local function is invoked at once. The neutral block below performs the
                    // same steps inline.
                    Phase = f();

                    {
                        // Mirrors the phase block, with 'NetNetural' property paths and separate
                        // identifiers for every group and parameter.
                        var tgroup = new ParamGroupInfoFactory() {
                            Name = "Нейтраль",
                            IdText = "17f15395-5407-4474-921b-2882fd3aa8aa"
                        };

                        var tcurrent = new DriverPropertyParamDataInfoFactory() {
                            Name = "Ток",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = ValueUnit.Amp,
                            VisualInfo = new(0.7, null),
                            PropertyNames = new[] { "NetNetural", "Current" },
                            IdText = "21cb264d-fc45-4046-88a4-da4d2aa4f419",
                        };
                        tcurrent.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup.Childs.Add(tcurrent);

                        var tangle = new DriverPropertyParamDataInfoFactory() {
                            Name = "Угол",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank1,
                            Unit = ValueUnit.Degree,
                            VisualInfo = new(0.7, null),
                            PropertyNames = new[] { "NetNetural", "Angle" },
                            IdText = "bd45c86e-d415-4405-951c-4ef47256a47d",
                        };
                        tangle.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup.Childs.Add(tangle);

                        var tgroup2 = new ParamGroupInfoFactory() {
                            Name = "Мощность",
                            IdText = "cf7a1185-1abd-4d77-b566-8b8302845689",
                        };
                        tgroup.Childs.Add(tgroup2);

                        var tcoeff = new DriverPropertyParamDataInfoFactory() {
                            Name = "Коэффициент",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = ValueUnit.Empty,
                            VisualInfo = new(1.1, null),
                            PropertyNames = new[] { "NetNetural", "CoeffPower" },
                            IdText = "7e0e1e65-1dc4-40ed-9220-9351fd175242",
                        };
                        tcoeff.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tcoeff);

                        var tactive = new DriverPropertyParamDataInfoFactory() {
                            Name = "Актив",
                            Group = AccountValueGroup.Instant,
                            Format = SignedValueFormat.Default,
                            Unit = ValueUnit.Watt,
                            VisualInfo = new(1, null),
                            PropertyNames = new[] { "NetNetural", "ActivePower" },
                            IdText = "d2a97f12-0749-4596-9365-01fb4bb4fc41",
                        };
                        tactive.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tactive);

                        var treactive = new DriverPropertyParamDataInfoFactory() {
                            Name = "Реактив",
                            Group = AccountValueGroup.Instant,
                            Format = SignedValueFormat.Default,
                            Unit = ValueUnit.War,
                            VisualInfo = new(1, null),
                            PropertyNames = new[] { "NetNetural", "ReactivePower" },
                            IdText = "e82e6106-9e59-457e-a43f-b7f2ef04f79d",
                        };
                        treactive.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(treactive);

                        var tfull = new DriverPropertyParamDataInfoFactory() {
                            Name = "Полная",
                            Group = AccountValueGroup.Instant,
                            Format = SignedValueFormat.Default,
                            Unit = ValueUnit.WA,
                            VisualInfo = new(1, null),
                            PropertyNames = new[] { "NetNetural", "FullPower" },
                            IdText = "c82b918a-88ab-4da2-8a9b-826d203fd2a4",
                        };
                        tfull.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tfull);

                        var tangent = new DriverPropertyParamDataInfoFactory() {
                            Name = "Коэффициент tgf",
                            Group = AccountValueGroup.Instant,
                            Format = RealValueFormat.Rank3,
                            Unit = ValueUnit.Empty,
                            VisualInfo = new(2.5, null),
                            PropertyNames = new[] { "NetNetural", "Tangent" },
                            IdText = "e2ce26a3-34ae-4962-8533-2cdee5e73d26",
                        };
                        tangent.ParamKinds.Add(new() {
                            ValueKind = CurrentValueKind.ReadOnly,
                        });
                        tgroup2.Childs.Add(tangent);

                        tgroup.Build();
                        // Arguments follow the PhaseBlock constructor order: current, active,
                        // reactive, full, coefficient, angle, tangent. All of them share one type,
                        // so swapping two would compile and silently mislabel values.
                        Netural = new(
                            tcurrent.ParamKinds[0].Instance, tactive.ParamKinds[0].Instance,
                            treactive.ParamKinds[0].Instance, tfull.ParamKinds[0].Instance, tcoeff.ParamKinds[0].Instance,
                            tangle.ParamKinds[0].Instance, tangent.ParamKinds[0].Instance
                        );
                    }
                    #endregion

                    // Forward profile channels are instant descriptors tied to the tariff-sum
                    // channels, each offered as hour and day archives. Active goes into one list,
                    // and Q1 and Q4 go into the other.
                    var activeProfileKinds = new List<ParamKindInfo>();
                    var reactiveProfileKinds = new List<ParamKindInfo>();

                    PowerProfileActiveParam = new PulsarDeviceModel.ChannelParamDataInfo(
                        "89ca6fc0-0cbc-4970-8df0-a86c033dfd3e",
                        "Актив", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.Watt,
                        new(1), ElectroMeterDriver.Channels.TariffSumm.Active
                    );
                    activeProfileKinds.AddRange(new[] {
                        new ParamKindInfo(PowerProfileActiveParam, ArchiveValueKind.Hour1),
                        new ParamKindInfo(PowerProfileActiveParam, ArchiveValueKind.Day1)
                    });

                    PowerProfileReactiveQ1Param = new PulsarDeviceModel.ChannelParamDataInfo(
                        "00acb89b-41ac-4c39-81b4-19fc26b893ae",
                        "Реактив Q1", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War,
                        new(1.2), ElectroMeterDriver.Channels.TariffSumm.ReactiveQ1
                    );
                    reactiveProfileKinds.AddRange(new[] {
                        new ParamKindInfo(PowerProfileReactiveQ1Param, ArchiveValueKind.Hour1),
                        new ParamKindInfo(PowerProfileReactiveQ1Param, ArchiveValueKind.Day1)
                    });

                    PowerProfileReactiveQ4Param = new PulsarDeviceModel.ChannelParamDataInfo(
                        "10e197d9-bba6-4ace-9fc8-04560ebfcbb8",
                        "Реактив Q4", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War,
                        new(1.2), ElectroMeterDriver.Channels.TariffSumm.ReactiveQ4
                    );
                    reactiveProfileKinds.AddRange(new[] {
                        new ParamKindInfo(PowerProfileReactiveQ4Param, ArchiveValueKind.Hour1),
                        new ParamKindInfo(PowerProfileReactiveQ4Param, ArchiveValueKind.Day1)
                    });

                    // The lists are copied to arrays, so the static IList fields hold fixed-size
                    // collections.
                    PowerProfileActive = activeProfileKinds.ToArray();
                    PowerProfileReactive = reactiveProfileKinds.ToArray();

                    #region Мощность
                    {
                        // A 'Мощность' group is created to hold the three forward profile
                        // descriptors; the group object itself is not stored.
                        var pgroup3 = new ParamGroupInfo("4b231335-d7a3-4332-91c0-ac9fc83e81c7", "Мощность");
                        pgroup3.AddChilds(PowerProfileActiveParam, PowerProfileReactiveQ1Param, PowerProfileReactiveQ4Param);
                    }
                    #endregion

                    #region Мощность реверс
                    {
                        // Sets up reverse integral energy for the active, Q2 and Q3 channels. Each
                        // gets a read-only current kind, then hour, day and month archive kinds,
                        // in that order.
                        var tgroup = new ParamGroupInfoFactory() {
                            IdText = "aa596c18-d64a-4014-b01d-551c68cf0594",
                            Name = "Реверс",
                        };

                        var tfw1 = new PulsarDeviceModel.ChannelParamDataInfoFactory() {
                            IdText = "47ee1fd9-1626-4445-92da-5b6b1330b847",
                            ChannelInfo = ElectroMeterDriver.Channels.Reverse.Active,
                            Name = "Актив",
                            Group = AccountValueGroup.Integral,
                            Format = RealValueFormat.Rank2,
                            Unit = ValueUnit.KWattH,
                            VisualInfo = new(1.3, null),
                            ParamKinds = {
                                new ParamKindInfoFactory() { ValueKind = CurrentValueKind.ReadOnly } ,
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Hour1 },
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Day1 },
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Month1 }
                            }
                        };
                        tgroup.Childs.Add(tfw1);

                        var tfw2 = new PulsarDeviceModel.ChannelParamDataInfoFactory() {
                            IdText = "3dcb4662-c49e-4a1d-8a9c-aa72ab79598f",
                            ChannelInfo = ElectroMeterDriver.Channels.Reverse.ReactiveQ2,
                            Name = "Реактив Q2",
                            Group = AccountValueGroup.Integral,
                            Format = RealValueFormat.Rank2,
                            Unit = ValueUnit.KWarH,
                            VisualInfo = new(1.3, null),
                            ParamKinds = {
                                new ParamKindInfoFactory() { ValueKind = CurrentValueKind.ReadOnly } ,
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Hour1 },
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Day1 },
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Month1 }
                            }
                        };
                        tgroup.Childs.Add(tfw2);

                        var tfw3 = new PulsarDeviceModel.ChannelParamDataInfoFactory() {
                            IdText = "017035ec-7ce6-43c3-a6c8-8c1896051a66",
                            ChannelInfo = ElectroMeterDriver.Channels.Reverse.ReactiveQ3,
                            Name = "Реактив Q3",
                            Group = AccountValueGroup.Integral,
                            Format = RealValueFormat.Rank2,
                            Unit = ValueUnit.KWarH,
                            VisualInfo = new(1.3, null),
                            ParamKinds = {
                                new ParamKindInfoFactory() { ValueKind = CurrentValueKind.ReadOnly } ,
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Hour1 },
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Day1 },
                                new ParamKindInfoFactory() { ValueKind = ArchiveValueKind.Month1 }
                            }
                        };
                        tgroup.Childs.Add(tfw3);

                        tgroup.Build();

                        // After Build, the three descriptors and their twelve kinds are taken out.
                        // The kinds list follows descriptor order, then kind order, so index 4 is
                        // the current value of Q2.
                        BidirectionalAccountingParams = new ParamDataInfo[] { tfw1.Instance, tfw2.Instance, tfw3.Instance };
                        BidirectionalAccountingKinds = new[] {
                            tfw1.ParamKinds[0].Instance, tfw1.ParamKinds[1].Instance, tfw1.ParamKinds[2].Instance, tfw1.ParamKinds[3].Instance,
                            tfw2.ParamKinds[0].Instance, tfw2.ParamKinds[1].Instance, tfw2.ParamKinds[2].Instance, tfw2.ParamKinds[3].Instance,
                            tfw3.ParamKinds[0].Instance, tfw3.ParamKinds[1].Instance, tfw3.ParamKinds[2].Instance, tfw3.ParamKinds[3].Instance,
                        };
                    }
                    #endregion

                    // Reverse profile descriptors mirror the forward ones on the reverse channels:
                    // active with hour and day kinds, and Q2 and Q3 likewise.
                    var reverseActiveProfileKinds = new List<ParamKindInfo>();
                    var reverseReactiveProfileKinds = new List<ParamKindInfo>();

                    ReversePowerProfileActiveParam = new PulsarDeviceModel.ChannelParamDataInfo(
                        "66fab19d-e431-4c0c-822c-f5a58fd32244",
                        "Актив", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.Watt,
                        new(1), ElectroMeterDriver.Channels.Reverse.Active
                    );
                    reverseActiveProfileKinds.AddRange(new[] {
                        new ParamKindInfo(ReversePowerProfileActiveParam, ArchiveValueKind.Hour1),
                        new ParamKindInfo(ReversePowerProfileActiveParam, ArchiveValueKind.Day1)
                    });

                    ReversePowerProfileReactiveQ2Param = new PulsarDeviceModel.ChannelParamDataInfo(
                        "9ac38c01-cb8e-4baa-bb41-1cce756f933a",
                        "Реактив Q2", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War,
                        new(1.2), ElectroMeterDriver.Channels.Reverse.ReactiveQ2
                    );
                    reverseReactiveProfileKinds.AddRange(new[] {
                        new ParamKindInfo(ReversePowerProfileReactiveQ2Param, ArchiveValueKind.Hour1),
                        new ParamKindInfo(ReversePowerProfileReactiveQ2Param, ArchiveValueKind.Day1)
                    });

                    ReversePowerProfileReactiveQ3Param = new PulsarDeviceModel.ChannelParamDataInfo(
                        "76e0d5e5-21c6-41a7-9ee5-0c2e12fa8bc0",
                        "Реактив Q3", AccountValueGroup.Instant, RealValueFormat.Rank0, ValueUnit.War,
                        new(1.2), ElectroMeterDriver.Channels.Reverse.ReactiveQ3
                    );
                    reverseReactiveProfileKinds.AddRange(new[] {
                        new ParamKindInfo(ReversePowerProfileReactiveQ3Param, ArchiveValueKind.Hour1),
                        new ParamKindInfo(ReversePowerProfileReactiveQ3Param, ArchiveValueKind.Day1)
                    });

                    ReversePowerProfileActive = reverseActiveProfileKinds.ToArray();
                    ReversePowerProfileReactive = reverseReactiveProfileKinds.ToArray();

                    #region Мощность реверс
                    {
                        var pgroup3 = new ParamGroupInfo("57429307-ebd0-498a-ac74-3c7122127d08", "Мощность реверс");
                        pgroup3.AddChilds(ReversePowerProfileActiveParam, ReversePowerProfileReactiveQ2Param, ReversePowerProfileReactiveQ3Param);
                    }
                    #endregion

                    #region Учет только по фазе
                    {
                        // Registered in the shared parameter group of the base device model and
                        // offered read-write. ParamSet yields it last, for Feature5_49 or
                        // Feature_115.
                        var pparam = new DriverPropertyParamDataInfo("f399f501-174b-49c7-ab38-95526ae7ddda", "Учет только по фазе", ConfigValueGroup.Default,
                            BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetIsPhaseOnlyAccountingEnabled");
                        PulsarDeviceModel.SharedParamGroup.AddChilds(pparam);

                        IsPhaseOnlyAccountingEnabled = new(pparam, CurrentValueKind.ReadWrite);
                    }
                    #endregion

                    #region Двунаправленный учет
                    {
                        // Its driver property is NetEnergyRegistrationType, the same value
                        // identification reads to decide whether registration is bidirectional.
                        var pparam = new DriverPropertyParamDataInfo("010749ea-b167-4592-adf3-1b0389dad231", "Двунаправленный учет", ConfigValueGroup.Default,
                            BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetEnergyRegistrationType");
                        PulsarDeviceModel.SharedParamGroup.AddChilds(pparam);
                        BidirectionalAccountingParameters.Add(new(pparam, CurrentValueKind.ReadWrite));
                    }
                    #endregion

                    #region Включение потребителя кнопкой
                    {
                        // Added to DisconnectingCriteria, which ParamSet offers for products 29,
                        // 49 and 115.
                        var pparam = new DriverPropertyParamDataInfo("1a9c1840-0dee-4aa5-b0d1-1f01f9f3d6cd", "Включение потребителя кнопкой", ConfigValueGroup.Default,
                            BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetSwitchingCustomerByUnlockButton");
                        PulsarDeviceModel.SharedParamGroup.AddChilds(pparam);
                        DisconnectingCriteria.Add(new(pparam, CurrentValueKind.ReadWrite));
                    }
                    #endregion

                    #region День архивирования месячного архива
                    {
                        // The choices are 0, meaning not used, followed by days 28 down to 1,
                        // inserted in that descending order after 0.
                        var tinfo = new Dictionary<int, string>() {
                            { 0, "Не используется" },
                        };
                        for (int i = 28; i > 0; --i)
                            tinfo.Add(i, i.ToString());

                        var pparam = new DriverPropertyParamDataInfo("384ffe4d-3c16-4f8d-862a-c359b69f0905", "День архивирования месячного архива", ConfigValueGroup.Default,
                            new VariantValueFormat(tinfo), ValueUnit.Empty, new(1), "NetMonthArchiveDay");
                        PulsarDeviceModel.SharedParamGroup.AddChilds(pparam);

                        SpecialMonthDaySettings = new(pparam, CurrentValueKind.ReadWrite);
                    }
                    #endregion

                    #region Время накопления средней мощности
                    {
                        // Average-power accumulation time in seconds, with the range 1 to 600. It
                        // is offered under the same flags as the monthly consumption menu items.
                        var pparam = new DriverPropertyParamDataInfo("0abf7940-b866-4c9c-8a6e-dacd1bcffd00", "Время накопления средней мощности", ConfigValueGroup.Default,
                            new UnsignedValueFormat(format: "D", range: new ValueRange(ValueData.FromUnsigned(1), ValueData.FromUnsigned(600))), ValueUnit.Second, new(1), "NetAccumTimeAveragePower");
                        PulsarDeviceModel.SharedParamGroup.AddChilds(pparam);

                        AccumTimeAveragePowerKind = new(pparam, CurrentValueKind.ReadWrite);
                    }
                    #endregion

                    #region Настройка часов реального времени
                    {
                        // Three clock settings: the daylight-saving switch, the summer shift from
                        // 0 to 255 minutes, and the time zone over the full signed 16-bit range in
                        // minutes.
                        DateTimeSettings = new List<ParamKindInfo>();
                        var pgroup3 = new ParamGroupInfo("6b674eb6-987d-4dde-8fd6-b1fadc2b528b", "Настройка часов реального времени");

                        var pparam = new DriverPropertyParamDataInfo("ff91135b-0aa6-4514-a8a5-970e8f7628a6", "Автоперехода на зимнее/летнее время", ConfigValueGroup.Default,
                            BoolValueFormat.OnOff, ValueUnit.Empty, new(1), "NetDaylightSwitchEnable");
                        pgroup3.AddChilds(pparam);
                        DateTimeSettings.Add(new(pparam, CurrentValueKind.ReadWrite));

                        pparam = new DriverPropertyParamDataInfo("2f1fd66a-6e1d-44b3-864b-01fc8ec38a27", "Сдвиг летнего времени", ConfigValueGroup.Default,
                            new SignedValueFormat(range: new(ValueData.FromSigned(0), ValueData.FromSigned(255))), ValueUnit.Minute, new(1), "NetDaylightSummerTimeShift");
                        pgroup3.AddChilds(pparam);
                        DateTimeSettings.Add(new(pparam, CurrentValueKind.ReadWrite));

                        pparam = new DriverPropertyParamDataInfo("3c24dbaa-b541-4933-ab52-dd5c8352463c", "Часовой пояс", ConfigValueGroup.Default,
                            new SignedValueFormat(range: new(ValueData.FromSigned(short.MinValue), ValueData.FromSigned(short.MaxValue))), ValueUnit.Minute, new(1), "NetDaylightTimezone");
                        pgroup3.AddChilds(pparam);
                        DateTimeSettings.Add(new(pparam, CurrentValueKind.ReadWrite));
                    }
                    #endregion

                    #region Пароли DLMS/СПОДЭС
                    {
                        // Both passwords are write-only text values, so they can be sent to the
                        // device but have no read kind. ParamSet adds them for DLMS modifications
                        // that have one of the three Feature1 flags.
                        var pgroup3 = new ParamGroupInfo("bea673a8-c269-46c5-a292-74e013d17ec5", "DLMS/СПОДЭС");
                        {
                            var p = new DriverPropertyParamDataInfo("cd96415e-c400-47a4-a18b-9eca9c6b352d", "Пароль LLS", ConfigValueGroup.Default,
                                TextValueFormat.Default, ValueUnit.Empty, new(1.0), "NetDlmsLlsPassword");
                            pgroup3.AddChilds(p);
                            DlmsPasswords.Add(new(p, CurrentValueKind.WriteOnly));
                        }
                        {
                            var p = new DriverPropertyParamDataInfo("b027a027-7e7a-465e-9717-170b529b3b48", "Пароль HLS", ConfigValueGroup.Default,
                                TextValueFormat.Default, ValueUnit.Empty, new(1.0), "NetDlmsHlsPassword");
                            pgroup3.AddChilds(p);
                            DlmsPasswords.Add(new(p, CurrentValueKind.WriteOnly));
                        }
                    }
                    #endregion
                }
            }
        }
    }
}
