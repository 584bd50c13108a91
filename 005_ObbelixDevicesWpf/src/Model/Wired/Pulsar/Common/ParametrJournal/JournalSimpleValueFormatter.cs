/*
 * Renders a raw journal value as text according to DataType. Format calls FormatCore, which
 * dispatches to a parser for each type family. Each parser uses the invariant culture and, on
 * success, prints through ApplyFormat using DisplayFormat as rewritten by NormalizeFormat. Text
 * that fails to parse, or a type not listed, is returned unchanged, and Unit is copied into the
 * result.
 */
using System;
using System.Globalization;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;

//Отображает обычное значение по формату и типу параметра.
public sealed class JournalSimpleValueFormatter : IJournalParameterValueFormatter
{
    //Создаёт formatter для простых параметров журнала.
    public JournalSimpleValueFormatter(ParameterDataType dataType, string format, string unit)
    {
        DataType = dataType;
        DisplayFormat = format;
        Unit = unit;
    }

    //Возвращает Data Type.
    public ParameterDataType DataType { get; }

    //Возвращает Display Format.
    public string DisplayFormat { get; }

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
            Value = FormatCore(value),
            Unit = Unit
        };
    }

    //Выполняет Format Core.
    private string FormatCore(string value)
    {
        // All widths within a family share one parser, and the width is not checked, so a UInt8
        // given "300" still prints 300.
        switch (DataType)
        {
            case ParameterDataType.UInt8:
            case ParameterDataType.UInt16:
            case ParameterDataType.UInt32:
            case ParameterDataType.UInt64:
                return FormatUnsigned(value);

            case ParameterDataType.Int8:
            case ParameterDataType.Int16:
            case ParameterDataType.Int32:
            case ParameterDataType.Int64:
                return FormatSigned(value);

            case ParameterDataType.Float32:
            case ParameterDataType.Float64:
                return FormatDecimal(value);

            case ParameterDataType.Bool:
                return FormatBool(value);

            default:
                return value;
        }
    }

    //Выполняет Format Unsigned.
    private string FormatUnsigned(string value)
    {
        // Unsigned values also accept 0x-prefixed hex, so "0x1F" is formatted as 31.
        return TryParseUnsigned(value, out var number) ? ApplyFormat(number) : value;
    }

    //Выполняет Format Signed.
    private string FormatSigned(string value)
    {
        // Signed values accept decimal only. A "0x" prefix fails to parse and the text is returned
        // raw.
        return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
            ? ApplyFormat(number)
            : value;
    }

    //Выполняет Format Decimal.
    private string FormatDecimal(string value)
    {
        // Floats are parsed as decimal, and NumberStyles.Float allows exponents, so "1.5E3"
        // becomes 1500. NaN, infinity and values beyond decimal's range fail and come back raw.
        return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            ? ApplyFormat(number)
            : value;
    }

    //Выполняет Format Bool.
    private static string FormatBool(string value)
    {
        // bool.TryParse ignores case, so "TRUE" is normalised to "True".
        if (bool.TryParse(value, out var boolValue))
        {
            return boolValue ? "True" : "False";
        }

        // Numeric input maps zero to "False" and anything else to "True", so "0x02" gives "True".
        // DisplayFormat is never applied to booleans.
        return TryParseUnsigned(value, out var number)
            ? number == 0 ? "False" : "True"
            : value;
    }

    //Выполняет Apply Format.
    private string ApplyFormat(IFormattable value)
    {
        // With no usable format, the value prints in its default invariant form.
        var nativeFormat = NormalizeFormat(DisplayFormat);
        return nativeFormat == null
            ? value.ToString(null, CultureInfo.InvariantCulture)
            : value.ToString(nativeFormat, CultureInfo.InvariantCulture);
    }

    //Выполняет Normalize Format.
    private static string NormalizeFormat(string sourceFormat)
    {
        if (string.IsNullOrWhiteSpace(sourceFormat))
        {
            return null;
        }

        var format = sourceFormat.Trim();
        // Any text after the first dot that parses as an integer triggers the rewrite. A pattern
        // such as "0.00" therefore becomes "F0", because "00" parses as 0.
        var separatorIndex = format.IndexOf(".", StringComparison.Ordinal);
        // A format such as "X.3" becomes "F3", so 12.5 prints as "12.500". The precision is
        // taken from the text after the first dot, which must be an integer.
        if (separatorIndex >= 0
            && separatorIndex + 1 < format.Length
            && int.TryParse(
                format.Substring(separatorIndex + 1),
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out var precision))
        {
            return string.Format(CultureInfo.InvariantCulture, "F{0}", precision);
        }

        // Any other format is passed to ToString as a .NET format string after trimming, so "X4"
        // prints 255 as "00FF".
        return format;
    }

    //Выполняет Try Parse Unsigned.
    private static bool TryParseUnsigned(string value, out ulong number)
    {
        // Same rule as for flags: a case-insensitive "0x" prefix means hex, otherwise the text is
        // parsed as a decimal integer.
        return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? ulong.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number)
            : ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
    }
}
