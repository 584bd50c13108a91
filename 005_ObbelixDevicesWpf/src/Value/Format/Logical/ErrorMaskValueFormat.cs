/*
 * Turns a map from bit number to error text into bit masks and shows a value as a count of active
 * errors, with the Russian noun in the matching plural form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Devices.Wpf.Value.Format.Logical
{
    /// <summary>Описывает список ошибок задаваемых маской.</summary>
    public class ErrorMaskValueFormat : MaskValueFormat
    {
        /// <summary>Создать описание ошибок по маске.</summary>
        /// <param name="masks">Код маски ошибки в виде номера бита и значения ошибки.</param>
        public ErrorMaskValueFormat(IDictionary<byte, string> masks)
            : base(ConvertErrorMask(masks), "ошибок нет", ",")
        { }

        public override string GetShortTextValue(ValueData source)
        {
            UInt64 value = source.Unsigned;
            // Counts the distinct texts of mask entries whose bits are all set: with bits 0 and 3
            // mapped to two different texts, the value 9 gives 2 ошибки.
            List<string> errors = mask.Where(i => (i.Key & value) == i.Key)
                .Select(i => i.Value).Distinct().ToList();
            return String.Format("{0} {1}", errors.Count, FormatErrorWord(errors.Count));
        }

        private static IDictionary<UInt64, string> ConvertErrorMask(IDictionary<byte, string> masks)
        {
            // The key is a bit number turned into a single-bit mask: key 3 becomes 8.
            return masks.ToDictionary(p => 1UL << p.Key, p => p.Value);
        }

        private static string FormatErrorWord(int count)
        {
            // The teens are checked first: 11 and 112 give ошибок, 1 and 21 give ошибка, 3 gives
            // ошибки, and 0 and 25 give ошибок.
            if (count % 100 >= 11 && count % 100 <= 19) return "ошибок";
            int reminder = count % 10;
            if (reminder == 1) return "ошибка";
            else if (reminder == 2 || reminder == 3 || reminder == 4) return "ошибки";
            return "ошибок";
        }
    }
}
