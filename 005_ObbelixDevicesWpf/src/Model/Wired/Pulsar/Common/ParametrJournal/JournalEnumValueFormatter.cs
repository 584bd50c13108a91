using System;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;

//Отображает строковый enum-код из протокола как человеко-читаемое значение по карте ключей.
public sealed class JournalEnumValueFormatter : IJournalParameterValueFormatter
{
    //Создаёт formatter для Journal parameters defined by enum.
    public JournalEnumValueFormatter(IReadOnlyDictionary<string, string> values, string unit)
    {
        Values = values;
        Unit = unit;
    }

    //Возвращает Values.
    public IReadOnlyDictionary<string, string> Values { get; }

    //Возвращает Unit.
    public string Unit { get; }

    //Возвращает Format.
    public JournalParameterValue Format(string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        // Codes missing from Values are shown unchanged, so an unmapped code still appears as its
        // raw text.
        return new JournalParameterValue
        {
            Value = Values.TryGetValue(value, out var formattedValue) ? formattedValue : value,
            Unit = Unit
        };
    }
}
