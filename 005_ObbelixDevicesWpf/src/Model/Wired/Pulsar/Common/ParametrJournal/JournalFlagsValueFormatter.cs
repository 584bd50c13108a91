/*
 * Turns a decimal or 0x-prefixed hex number into a comma-separated list of descriptions for its
 * set bits. Each key in Flags is either a single bit index or an inclusive "start-end" range.
 * Format parses the text, FormatFlags filters Flags through IsFlagSet, and CreateMask builds the
 * mask for range keys. If the text does not parse or no described flag matches, the original text
 * is returned, and Unit is copied through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;

//Отображает битовую маску согласно описанным флагам.
public sealed class JournalFlagsValueFormatter : IJournalParameterValueFormatter
{
    //Создаёт formatter для Journal parameters defined by bit flags.
    public JournalFlagsValueFormatter(IReadOnlyDictionary<string, string> flags, string unit)
    {
        Flags = flags;
        Unit = unit;
    }

    //Возвращает Flags.
    public IReadOnlyDictionary<string, string> Flags { get; }

    //Возвращает Unit.
    public string Unit { get; }

    //Возвращает Format.
    public JournalParameterValue Format(string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        return new JournalParameterValue
        {
            Value = TryParseUnsigned(value, out var number) ? FormatFlags(number, value) : value,
            Unit = Unit
        };
    }

    //Выполняет Format Flags.
    private string FormatFlags(ulong number, string sourceValue)
    {
        // Descriptions follow the dictionary's enumeration order. Blank descriptions are dropped,
        // so a set bit with empty text adds nothing.
        var setFlagDescriptions = Flags
            .Where(flag => IsFlagSet(number, flag.Key))
            .Select(flag => flag.Value)
            .Where(description => !string.IsNullOrWhiteSpace(description))
            .ToArray();

        // With number 5 and keys "0"→"A" and "2"→"B", the result is "A, B". With no match, the
        // input such as "0x0" is kept as it is.
        return setFlagDescriptions.Length == 0
            ? sourceValue
            : string.Join(", ", setFlagDescriptions);
    }

    //Выполняет Is Flag Set.
    private static bool IsFlagSet(ulong number, string key)
    {
        // A key containing a dash, such as "4-7", is tested as a range. If either side fails to
        // parse, the key falls through to the single-bit check below.
        var separatorIndex = key.IndexOf("-", StringComparison.Ordinal);
        if (separatorIndex >= 0
            && int.TryParse(
                key.Substring(0, separatorIndex),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var start)
            && int.TryParse(
                key.Substring(separatorIndex + 1),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var end))
        {
            var mask = CreateMask(start, end);
            // A range matches if any of its bits is set. An invalid range gives mask 0 and never
            // matches.
            return mask != 0 && (number & mask) != 0;
        }

        // Keys outside 0..63 are rejected here because C# masks a ulong shift count to six bits,
        // so 1UL << 64 would test bit 0.
        if (!int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bit)
            || bit < 0
            || bit >= 64)
        {
            return false;
        }

        return (number & (1UL << bit)) != 0;
    }

    //Выполняет Create Mask.
    private static ulong CreateMask(int start, int end)
    {
        // A negative start, reversed bounds or a start past bit 63 give an empty mask.
        if (start < 0 || end < start || start >= 64)
        {
            return 0;
        }

        // The end is clipped to 63. For "4-7", length is 4, so 0xF shifted left by 4 gives 0xF0. A
        // length of 64 (start 0, end ≥ 63) needs its own branch, since 1UL << 64 wraps to 1.
        var length = Math.Min(end, 63) - start + 1;
        return length == 64 ? ulong.MaxValue << start : ((1UL << length) - 1) << start;
    }

    //Выполняет Try Parse Unsigned.
    private static bool TryParseUnsigned(string value, out ulong number)
    {
        // The "0x" prefix is matched case-insensitively, and the rest is parsed as hex. Any other
        // text is parsed as a decimal integer.
        return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? ulong.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number)
            : ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
    }
}
