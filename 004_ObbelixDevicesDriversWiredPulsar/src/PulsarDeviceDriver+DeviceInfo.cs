/*
 * Identifies a device by its numeric type code and the protocol generation that reported it. It
 * converts that pair to and from a "code:generation" string and maps known codes to display names.
 * A DeviceInfo never changes after construction, because both properties are set only in the
 * constructor. The constructor throws on a negative code, while Parse returns null on any
 * malformed input. As a result, values built in code fail fast and stored strings that cannot be
 * read come back as null. GetComplexName is a plain lookup in a static table keyed by the type
 * code.
 */
using System;
using System.Collections.Generic;
using Obbelix.Connections.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    partial class PulsarDeviceDriver
    {
        /// <summary>
        /// NetInfo produces Iot when the parameter read answers and Legacy when it has to fall back
        /// to the older adapter.
        /// </summary>
        public enum GenerationType
        {
            Legacy = 0,
            Iot = 1,
            /// <summary>
            /// The older name, so DeviceInfo strings saved as "312:IoT" still parse.
            /// </summary>
            IoT = Iot
        }

        /// <summary>
        /// Serialisable as "code:generation", e.g. "312:Iot"; Parse reverses ToString.
        /// </summary>
        public sealed class DeviceInfo
        {
            private const string STRING_SEPARATOR = ":";
            /// <summary>
            /// Split takes a string array, so the separator is wrapped once here and reused by
            /// every Parse call.
            /// </summary>
            private static readonly string[] STRING_SEPARATORS = { STRING_SEPARATOR };

            /// <summary>
            /// The constructor is internal, so only this assembly creates instances. Parse checks
            /// the code before calling it, so Parse never triggers this exception.
            /// </summary>
            internal DeviceInfo(int legacyTypeCode, GenerationType generation)
            {
                if (legacyTypeCode < 0)
                {
                    throw new ArgumentOutOfRangeException("legacyTypeCode");
                }

                this.LegacyTypeCode = legacyTypeCode;
                this.Generation = generation;
            }

            public int LegacyTypeCode { get; private set; }
            public GenerationType Generation { get; private set; }

            public override string ToString()
            {
                // For example, code 312 with Iot gives "312:Iot", which Parse turns back into an
                // equal pair.
                return String.Format("{0}{1}{2}", this.LegacyTypeCode, DeviceInfo.STRING_SEPARATOR, this.Generation);
            }

            /// <summary>
            /// Parse returns null instead of throwing for null or empty input, a wrong token count,
            /// a code that is not a number or is negative, and a generation name that EnumHelper
            /// cannot map. For example, "312:Iot" splits into "312" and "Iot" and yields code 312
            /// with Iot. "312" alone gives one token and returns null, and "1:2:Iot" gives three
            /// tokens and also returns null.
            /// </summary>
            public static DeviceInfo Parse(string data)
            {
                if (String.IsNullOrEmpty(data))
                {
                    return null;
                }

                // Empty entries are dropped, so "12::Iot" still yields two tokens.
                var tokens = data.Split(DeviceInfo.STRING_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);

                if (tokens.Length != 2)
                {
                    return null;
                }

                int legacyTypeCode;

                // TryParse uses the default integer style, so leading or trailing white space and
                // a sign are accepted. A string such as "-5:Iot" therefore parses to -5 and is
                // rejected by the second test.
                if (!Int32.TryParse(tokens[0], out legacyTypeCode) || (legacyTypeCode < 0))
                {
                    return null;
                }

                // The helper returns a nullable value, and an empty result means the name matched
                // no GenerationType member.
                var generation = EnumHelper<GenerationType>.Parse(tokens[1]);

                if (!generation.HasValue)
                {
                    return null;
                }

                return new DeviceInfo(legacyTypeCode, generation.Value);
            }

            public string GetComplexName()
            {
                string result;
                // When the code is missing from the table, TryGetValue leaves result null. So an
                // unknown code, such as 5, gives null rather than an exception.
                ComplexFriendlyNames.TryGetValue(this.LegacyTypeCode, out result);
                return result;
            }

            /// <summary>
            /// The keys are type codes and are not contiguous. The table is read only through
            /// lookup and is exposed as a read-only dictionary so it cannot be changed.
            /// </summary>
            private static readonly IReadOnlyDictionary<int, string> ComplexFriendlyNames = new Dictionary<int, string>
            {
                { 1, "Пульсар6" },
                { 2, "Пульсар10" },
                { 3, "Пульсар16" },
                { 4, "Пульсар16РМ" },
                { 12, "Пульсар10-М" },
                { 98, "Пульсар водосчётчик RS485" },
                { 99, "Пульсар16РМ-М" },
                { 101, "Пульсар16-М" },
                { 112, "Пульсар256-М" },
                { 114, "Пульсар2" },
                { 120, "Пульсар24РМ-М" },
                { 132, "Пульсар1 Ради" },
                { 145, "Пульсар2 GSM" },
                { 148, "Пульсар_АЦП10-М" },
                { 153, "Пульсар4М" },
                { 154, "Пульсар2М" },
                { 166, "Пульсар2М_GPRS" },
                { 171, "Пульсар24РМ_КВ" },
                { 172, "Пульсар6М" },
                { 179, "Пульсар16МТ2" },
                { 180, "Пульсар4 GSM " },
                { 187, "Пульсар 2/8/10 НС" },
                { 192, "Пульсар теплосчётчик" },
                { 196, "Пульсар1 радио" },
                { 213, "Пульсар10 Modbus" },
                { 224, "Пульсар16 Modbus" },
                { 226, "Пульсар2GSM+2A" },
                { 252, "Пульсар2 GPRS" },
                { 271, "Пульсар теплосчётчик v3" },
                { 275, "Пульсар2 радио" },
                { 280, "Пульсар теплосчётчик ультразвуковой v1" },
                { 284, "Пульсар теплосчётчик M-Bus" },
                { 289, "Пульсар теплосчётчик v4" },
                { 297, "Пульсар модуль счетчика воды v6" },
                { 299, "Пульсар УРТ v2.1" },
                { 302, "Пульсар приёмник распределителей тепла" },
                { 303, "Пульсар распределитель тепла v1" },
                { 308, "Пульсар теплосчётчик ультразвуковой v2" },
                { 309, "Пульсар IoT приёмник" },
                { 311, "Пульсар_GPRS_V2" },
                { 312, "Пульсар IoT счетчик импульсов 2K v1" },
                { 313, "Пульсар_GPRS_V3" },
                { 318, "Пульсар теплосчётчик v8" },
                { 319, "Пульсар модуль счетчика воды v1.1" },
                { 320, "Пульсар теплосчётчик v9" },
                { 322, "Пульсар теплосчётчик M-Bus v8" },
                { 323, "Пульсар УРТ v2.2" },
                { 324, "Пульсар IoT модуль счетчика воды v1" },
                { 326, "Пульсар счетчик импульсов 2K v1" },
                { 327, "Пульсар IoT УРТ v2.2" },
                { 335, "Пульсар приёмный модуль USB Радиолинк" },
                { 338, "Пульсар модуль счетчика воды v1.9" },
                { 339, "Пульсар счетчик импульсов 2K v7" },
                { 341, "Пульсар теплосчётчик ультразвуковой v29" },
                { 342, "Пульсар теплосчётчик ультразвуковой v40" },
                { 345, "Пульсар IoT компактный теплосчетчик v1" },
                { 350, "Пульсар теплосчётчик ультразвуковой v31" },
                { 351, "Пульсар теплосчётчик ультразвуковой v42" },
                { 352, "Пульсар теплосчётчик механический v15" },
                { 353, "Пульсар УРТ v2.3" },
                { 354, "Пульсар счетчик импульсов 3K v1" },
                { 355, "Пульсар IoT счетчик импульсов 3K v1" },
                { 365, "Пульсар электросчетчик 1Ф1Т v1" },
                { 366, "Пульсар электросчетчик 1Ф4Т v1" },
                { 371, "Пульсар счетчик воды электронный v1" },
                { 378, "Пульсар теплосчётчик ультразвуковой v37" },
                { 379, "Пульсар электросчетчик 3Ф4Т v1" },
                { 381, "Пульсар IoT счетчик воды электронный v1" },
                { 385, "Пульсар модуль счетчика воды Mini v1" },
                { 386, "Пульсар IoT модуль счетчика воды Mini v1" },
                { 387, "Пульсар термогигрометр v1" },
                { 398, "Пульсар Детектор газа" },
                { 399, "Пульсар IoT электросчетчик 1Ф4Т v1" },
                { 400, "Пульсар IoT электросчетчик 3Ф4Т v1" },
                { 404, "Пульсар Сигнализатор загазованности v1" },
                { 405, "Пульсар теплосчётчик ОД ультразвуковой v46" },
                { 407, "Пульсар счетчик воды электронный v2" },
                { 408, "Пульсар модуль счетчика воды v1.20" },
                { 409, "Пульсар теплосчетчик ультразвуковой v46" },
                { 410, "Пульсар IoT счетчик воды электронный v2" },
                { 415, "Пульсар счетчик импульсов 3K v2" },
                { 417, "Пульсар счетчик воды ЭМ v1" },
                { 419, "Пульсар водосчетчик стандартный УЗ" },
                { 420, "Пульсар теплосчетчик стандартный" },
                { 421, "Пульсар электросчетчик 1Ф4Т v2" },
                { 424, "Пульсар счетчик импульсов 10/16K v1" },
                { 427, "Пульсар счетчик импульсов 6K v1" },
                { 428, "Пульсар тепловычислитель ТВ1" },
                { 435, "Пульсар счетчик газа стандартный" },
                { 437, "Пульсар электросчетчик 3Ф4Т v2" },
                { 438, "Пульсар теплосчётчик общедомовой стандартный v1" },
                { 439, "Пульсар водосчетчик стандартный" },
                { 444, "Пульсар электросчётчик 1Ф4Т (СПОДЭС v1)" },
                { 446, "Пульсар электросчётчик 3Ф4Т (СПОДЭС v1)" },
                { 447, "Пульсар IoT водосчетчик стандартный" },
                { 454, "Пульсар модуль счетчика воды Mini v2" },
                { 459, "Пульсар IoT водосчетчик стандартный v2" },
                { 463, "Пульсар счётчик газа диафрагменный v1" },
                { 467, "Пульсар ЭМР" },
                { 469, "Пульсар модем GSM v1" },
                { 470, "Пульсар IoT теплосчетчик стандартный" },
                { 472, "Пульсар сигнализатор загазованности v2" },
                { 478, "Счётчик импульсов-регистратор 3K/6K GSM/NBIoT" },
                { 479, "Пульсар водосчетчик стандартный с ДВ" },
                { 494, "Модем 4G+2G (NB-IoT)" },
                { 495, "Пульсар счётчик газа диафрагменный СМАРТ" }
            };
        }
    }
}
