/*
 * Holds a fixed table of journal parameters, one JournalParameter per numeric code, each carrying
 * a display name, raw data type, optional unit, firmware version, search-visibility flag and value
 * formatter. The table is built once as a single list passed to the JournalParameterCatalog
 * constructor and exposed through one static property, so every caller shares the same catalog
 * instance. Three formatter kinds appear: simple ones taking data type, pattern string and unit;
 * enum ones mapping decimal-string raw values to labels; and flags ones mapping bit numbers or bit
 * ranges to labels. Entries run in ascending code order with no code repeated.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    /// <summary>
    /// A static class that cannot be instantiated; its sole member is Catalog, so any new parameter
    /// is added as another initializer in the list below rather than through code. Most entries
    /// name firmware version 1.0. The exceptions are codes 4947 and 4949 at 1.5, codes 519 and 520
    /// at 1.6, and codes 704 to 706 at 1.7. Three entries set IsVisibleInSearch to false: codes
    /// 4946, 57344 and 57348. Every other entry sets it to true. Any rule that uses these two
    /// properties lives outside this class.
    /// </summary>
    public static class GeneratedJournalParameterCatalog
    {
        /// <summary>
        /// The get-only auto-property with an initializer is assigned once, during type
        /// initialization before first use, and has no setter, so the catalog reference can never
        /// be swapped. If any constructor called inside this initializer throws, the first access
        /// raises TypeInitializationException and every later access to the type fails the same
        /// way. Because the list is built inline and handed straight to JournalParameterCatalog,
        /// nothing else holds a reference to it. Whether the catalog copies or wraps the list is
        /// decided in that class.
        /// </summary>
        public static JournalParameterCatalog Catalog { get; } = new JournalParameterCatalog(new List<JournalParameter>
        {
            new JournalParameter
            {
                // Each entry keeps two pairings that a maintainer must preserve by hand. For a
                // simple formatter, its first argument repeats DataType and its third argument
                // repeats Unit. Code 7, for example, has DataType UInt32 and Unit "ч", and its
                // formatter is (UInt32, null, "ч"). Enum and flags formatters take null as their
                // last argument, and those entries have Unit null. Code 4946 is a UInt64 split
                // into four queues of 5 plus 11 bits. Its bit ranges are 0-4 and 5-15, then 16-20
                // and 21-31, and so on up to 53-63, which fills exactly 64 bits.
                Code = 1,
                Name = "Сетевой адрес",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, null, null),
            },
            new JournalParameter
            {
                Code = 3,
                Name = "Заводской номер",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, null, null),
            },
            new JournalParameter
            {
                Code = 4,
                Name = "Количество сбросов",
                DataType = ParameterDataType.UInt16,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, null, null),
            },
            new JournalParameter
            {
                Code = 7,
                Name = "Время работы с ошибками",
                DataType = ParameterDataType.UInt32,
                Unit = "ч",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, null, "ч"),
            },
            new JournalParameter
            {
                Code = 8,
                Name = "Наработка с ошибками. Маска",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, null, null),
            },
            new JournalParameter
            {
                Code = 12,
                Name = "Версия ЖКИ",
                DataType = ParameterDataType.UInt64,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt64, null, null),
            },
            new JournalParameter
            {
                Code = 13,
                Name = "Накопленные ошибки",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, null, null),
            },
            new JournalParameter
            {
                Code = 66,
                Name = "Калибровка напряжения батареи.\nСмещение",
                DataType = ParameterDataType.Int16,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Int16, "X.0", null),
            },
            new JournalParameter
            {
                Code = 67,
                Name = "Калибровка напряжения батареи.\nКоэффициент x1000",
                DataType = ParameterDataType.UInt16,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, "X.0", null),
            },
            new JournalParameter
            {
                Code = 69,
                Name = "Нижний порог контроля суперконденсатора",
                DataType = ParameterDataType.UInt16,
                Unit = "мВ",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, null, "мВ"),
            },
            new JournalParameter
            {
                Code = 70,
                Name = "Верхний порог контроля суперконденсатора",
                DataType = ParameterDataType.UInt16,
                Unit = "мВ",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, null, "мВ"),
            },
            new JournalParameter
            {
                Code = 71,
                Name = "Калибровка напряжения суперконденсатора.\nСмещение",
                DataType = ParameterDataType.Int16,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Int16, "X.0", null),
            },
            new JournalParameter
            {
                Code = 72,
                Name = "Калибровка напряжения суперконденсатора.\nКоэффициент x1000",
                DataType = ParameterDataType.UInt16,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, "X.0", null),
            },
            new JournalParameter
            {
                Code = 73,
                Name = "Время задержки установки ошибок батареи",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", null),
            },
            new JournalParameter
            {
                Code = 96,
                Name = "Часовой кварц, вывод частоты",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Стоп",["1"]="Запуск",}, null),
            },
            new JournalParameter
            {
                Code = 128,
                Name = "Размер EEPROM",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["6"]="1М",["7"]="2М",}, null),
            },
            new JournalParameter
            {
                Code = 129,
                Name = "Архивируемые каналы, маска",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, null, null),
            },
            new JournalParameter
            {
                Code = 130,
                Name = "Глубина архивирования",
                DataType = ParameterDataType.UInt64,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt64, null, null),
            },
            new JournalParameter
            {
                Code = 131,
                Name = "День формирования месячного архива",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, null, null),
            },
            new JournalParameter
            {
                Code = 132,
                Name = "Час формирования суточного архива",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, null, null),
            },
            new JournalParameter
            {
                Code = 133,
                Name = "Количество EEPROM",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, null, null),
            },
            new JournalParameter
            {
                Code = 145,
                Name = "Количество знаков после запятой в показаниях объёма",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, "X.0", null),
            },
            new JournalParameter
            {
                Code = 146,
                Name = "Режим гаснущего дисплея",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, "X.0", null),
            },
            new JournalParameter
            {
                Code = 147,
                Name = "Контрастность дисплея",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, "X.0", null),
            },
            new JournalParameter
            {
                Code = 161,
                Name = "Импульсный выход 1, вес импульса",
                DataType = ParameterDataType.Float32,
                Unit = "л/имп.",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.6", "л/имп."),
            },
            new JournalParameter
            {
                Code = 162,
                Name = "Импульсный выход 1, длительность \nимпульса и паузы",
                DataType = ParameterDataType.UInt16,
                Unit = "мС",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, null, "мС"),
            },
            new JournalParameter
            {
                Code = 163,
                Name = "Импульсный выход 1, коррекция",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Положительное",["1"]="Отрицательное",}, null),
            },
            new JournalParameter
            {
                Code = 164,
                Name = "Импульсный выход 1, диагностика",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["1"]="Запуск",}, null),
            },
            new JournalParameter
            {
                Code = 241,
                Name = "Время отключения оптического порта",
                DataType = ParameterDataType.UInt8,
                Unit = "сек",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, "X.0", "сек"),
            },
            new JournalParameter
            {
                Code = 242,
                Name = "Включение оптического порта",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Отключить",["1"]="Включить",}, null),
            },
            new JournalParameter
            {
                Code = 254,
                Name = "Подстановочное значение максимального расхода",
                DataType = ParameterDataType.Float32,
                Unit = "м3/ч",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", "м3/ч"),
            },
            new JournalParameter
            {
                Code = 255,
                Name = "Подстановочное значение минимального расхода",
                DataType = ParameterDataType.Float32,
                Unit = "м3/ч",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", "м3/ч"),
            },
            new JournalParameter
            {
                Code = 257,
                Name = "Вес импульса или\nМасштабирующий коэффициент расхода",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.4", null),
            },
            new JournalParameter
            {
                Code = 259,
                Name = "Нижний порог контроля расхода",
                DataType = ParameterDataType.Float32,
                Unit = "м3/ч",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", "м3/ч"),
            },
            new JournalParameter
            {
                Code = 260,
                Name = "Верхний порог контроля расхода",
                DataType = ParameterDataType.Float32,
                Unit = "м3/ч",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", "м3/ч"),
            },
            new JournalParameter
            {
                Code = 261,
                Name = "Нижний порог чувствительности расхода",
                DataType = ParameterDataType.Float32,
                Unit = "м3/ч",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", "м3/ч"),
            },
            new JournalParameter
            {
                Code = 262,
                Name = "Команда тестового пролива",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Стоп",["1"]="Старт",}, null),
            },
            new JournalParameter
            {
                Code = 266,
                Name = "Линеаризация расхода",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Откл",["1"]="Вкл",}, null),
            },
            new JournalParameter
            {
                Code = 267,
                Name = "Точка линеаризации X0",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 268,
                Name = "Коэффициент линеаризации Y0",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 269,
                Name = "Точка линеаризации X1",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 270,
                Name = "Коэффициент линеаризации Y1",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 271,
                Name = "Точка линеаризации X2",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 272,
                Name = "Коэффициент линеаризации Y2",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 273,
                Name = "Точка линеаризации X3",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 274,
                Name = "Коэффициент линеаризации Y3",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 275,
                Name = "Точка линеаризации X4",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 276,
                Name = "Коэффициент линеаризации Y4",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 277,
                Name = "Точка линеаризации X5",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 278,
                Name = "Коэффициент линеаризации Y5",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 279,
                Name = "Точка линеаризации X6",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 280,
                Name = "Коэффициент линеаризации Y6",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 281,
                Name = "Точка линеаризации X7",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 282,
                Name = "Коэффициент линеаризации Y7",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 283,
                Name = "Точка линеаризации X8",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 284,
                Name = "Коэффициент линеаризации Y8",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 285,
                Name = "Точка линеаризации X9",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 286,
                Name = "Коэффициент линеаризации Y9",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 287,
                Name = "Точка линеаризации X10",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 288,
                Name = "Коэффициент линеаризации Y10",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 289,
                Name = "Точка линеаризации X11",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 290,
                Name = "Коэффициент линеаризации Y11",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 291,
                Name = "Точка линеаризации X12",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 292,
                Name = "Коэффициент линеаризации Y12",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 293,
                Name = "Точка линеаризации X13",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 294,
                Name = "Коэффициент линеаризации Y13",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 295,
                Name = "Точка линеаризации X14",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 296,
                Name = "Коэффициент линеаризации Y14",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 297,
                Name = "Точка линеаризации X15",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 298,
                Name = "Коэффициент линеаризации Y15",
                DataType = ParameterDataType.Float32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.3", null),
            },
            new JournalParameter
            {
                Code = 312,
                Name = "Нижний порог контроля температуры",
                DataType = ParameterDataType.Float32,
                Unit = "°C",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.2", "°C"),
            },
            new JournalParameter
            {
                Code = 313,
                Name = "Верхний порог контроля температуры",
                DataType = ParameterDataType.Float32,
                Unit = "°C",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.2", "°C"),
            },
            new JournalParameter
            {
                Code = 315,
                Name = "Подстановочная температура газа",
                DataType = ParameterDataType.Float32,
                Unit = "°C",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.2", "°C"),
            },
            new JournalParameter
            {
                Code = 318,
                Name = "Нижнее замещающее значение температуры",
                DataType = ParameterDataType.Float32,
                Unit = "°C",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.2", "°C"),
            },
            new JournalParameter
            {
                Code = 319,
                Name = "Верхнее замещающее значение температуры",
                DataType = ParameterDataType.Float32,
                Unit = "°C",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.Float32, "X.2", "°C"),
            },
            new JournalParameter
            {
                Code = 320,
                Name = "Время задержки установки ошибки температуры",
                DataType = ParameterDataType.UInt32,
                Unit = "сек",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", "сек"),
            },
            new JournalParameter
            {
                Code = 494,
                Name = "Обратная полярность управление клапаном",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, "X.6", null),
            },
            new JournalParameter
            {
                Code = 495,
                Name = "Время переключения клапана",
                DataType = ParameterDataType.UInt16,
                Unit = "мс",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt16, "X.3", "мс"),
            },
            new JournalParameter
            {
                Code = 496,
                Name = "Состояние клапана",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Открыть",["1"]="Закрыть",}, null),
            },
            new JournalParameter
            {
                Code = 497,
                Name = "Закрытие клапана - полный разряд батареи",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 498,
                Name = "Закрытие клапана - вскрытие батарейного отсека",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 500,
                Name = "Использовать подстановочное значение расхода",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 501,
                Name = "Закрытие клапана - предельный расход",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 502,
                Name = "Время определения ошибки предельного расхода",
                DataType = ParameterDataType.UInt32,
                Unit = "мин",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", "мин"),
            },
            new JournalParameter
            {
                Code = 503,
                Name = "Внеочередной сеанс связи - предельный расход",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 504,
                Name = "Внеочередной сеанс связи - вскрытие батарейного отсека",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 505,
                Name = "Внеочередной сеанс связи - температура газа ниже рабочего диапазона",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 506,
                Name = "Внеочередной сеанс связи - температура газа выше рабочего диапазона",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 507,
                Name = "Запретить работу клапана",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Разрешить работу клапана",["1"]="Запретить работу клапана",}, null),
            },
            new JournalParameter
            {
                Code = 508,
                Name = "Накопленные причины вызовов радиопередачи",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalFlagsValueFormatter(new Dictionary<string, string>{["0"]="Расписание",["1"]="Запрос пользователя",["2"]="Открытие клапана",["3"]="Закрытие клапана",["4"]="Неисправность клапана",["5"]="Сброс контроллера",["6"]="Магнитное поле",["7"]="Вскрытие корпуса прибора",["8"]="Вскрытие батарейного отсека",["9"]="Предельный расход",["10"]="Температура газа ниже диапазона измерений",["11"]="Температура газа выше диапазона измерений",["12"]="Датчик температуры неисправен",["13"]="Сигнализатор загазованности — предельная концентрация",["14"]="Сигнализатор загазованности — неисправность",["13-31"]="Резерв",}, null),
            },
            new JournalParameter
            {
                Code = 511,
                Name = "Закрытие клапана - обнаружено внешнее магнитное поле",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 512,
                Name = "Время определения ошибки магнитного поля",
                DataType = ParameterDataType.UInt32,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", null),
            },
            new JournalParameter
            {
                Code = 513,
                Name = "Флаг успешного окончания радиопередачи",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["1"]="Сервер получил все данные",}, null),
            },
            new JournalParameter
            {
                Code = 514,
                Name = "Внеочередной сеанс связи - вскрытие корпуса",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 515,
                Name = "Закрытие клапана - вскрытие корпуса",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 516,
                Name = "Время определения ошибки минимального расхода",
                DataType = ParameterDataType.UInt32,
                Unit = "мин",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", "мин"),
            },
            new JournalParameter
            {
                Code = 517,
                Name = "Закрытие клапана — сигнализатор загазованности (предельная концентрация)",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 518,
                Name = "Внеочередной сеанс связи — сигнализатор загазованности (предельная концентрация)",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 519,
                Name = "Закрытие клапана — сигнализатор загазованности (неисправность)",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 6),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 520,
                Name = "Внеочередной сеанс связи — сигнализатор загазованности (неисправность)",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 6),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не использовать",["1"]="Использовать",}, null),
            },
            new JournalParameter
            {
                Code = 704,
                Name = "Сброс системы сигнализаторов",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 7),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, "X.0", null),
            },
            new JournalParameter
            {
                Code = 705,
                Name = "Сигнализаторы CH. Состояние",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 7),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не подключены",["1"]="Дежурное состояние",["2"]="Порог I",["3"]="Порог II",["4"]="Неисправность",["5"]="Нет связи",}, null),
            },
            new JournalParameter
            {
                Code = 706,
                Name = "Сигнализаторы CO. Состояние",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 7),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Не подключены",["1"]="Дежурное состояние",["2"]="Порог I",["3"]="Порог II",["4"]="Неисправность",["5"]="Нет связи",}, null),
            },
            new JournalParameter
            {
                Code = 768,
                Name = "Время установки ошибки датчика вскрытия",
                DataType = ParameterDataType.UInt32,
                Unit = "сек",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", "сек"),
            },
            new JournalParameter
            {
                Code = 769,
                Name = "Время снятия ошибки датчика вскрытия",
                DataType = ParameterDataType.UInt32,
                Unit = "сек",
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt32, "X.0", "сек"),
            },
            new JournalParameter
            {
                Code = 4870,
                Name = "Выбор активной конфигурации",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["1"]="Первая конфигурация",["2"]="Вторая конфигурация",}, null),
            },
            new JournalParameter
            {
                Code = 4872,
                Name = "Номер конфигурации для чтения/записи",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["1"]="Первая конфигурация",["2"]="Вторая конфигурация",}, null),
            },
            new JournalParameter
            {
                Code = 4896,
                Name = "Очистить журнал событий",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, null, null),
            },
            new JournalParameter
            {
                Code = 4944,
                Name = "Разрешение работы календаря",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Отключен",["1"]="Включен",}, null),
            },
            new JournalParameter
            {
                Code = 4946,
                Name = "Конфигурация очереди попыток",
                DataType = ParameterDataType.UInt64,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = false,
                ValueFormatter = new JournalFlagsValueFormatter(new Dictionary<string, string>{["0-4"]="Очередь 1: Количество попыток",["5-15"]="Очередь 1: Задержка между попытками",["16-20"]="Очередь 2: Количество попыток",["21-31"]="Очередь 2: Задержка между попытками",["32-36"]="Очередь 3: Количество попыток",["37-47"]="Очередь 3: Задержка между попытками",["48-52"]="Очередь 4: Количество попыток",["53-63"]="Очередь 4: Задержка между попытками",}, null),
            },
            new JournalParameter
            {
                Code = 4947,
                Name = "Разрешение радиоэфира",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 5),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Отключено",["1"]="Включено",}, null),
            },
            new JournalParameter
            {
                Code = 4949,
                Name = "Разрешение логирования",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 5),
                IsVisibleInSearch = true,
                ValueFormatter = new JournalEnumValueFormatter(new Dictionary<string, string>{["0"]="Отключено",["1"]="Включено",}, null),
            },
            new JournalParameter
            {
                Code = 57344,
                Name = "Пароль (старый | новый)",
                DataType = ParameterDataType.UInt64,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = false,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt64, null, null),
            },
            new JournalParameter
            {
                Code = 57348,
                Name = "Уровень доступа",
                DataType = ParameterDataType.UInt8,
                Unit = null,
                Version = new FirmwareVersion(1, 0),
                IsVisibleInSearch = false,
                ValueFormatter = new JournalSimpleValueFormatter(ParameterDataType.UInt8, null, null),
            },
        });
    }
}
