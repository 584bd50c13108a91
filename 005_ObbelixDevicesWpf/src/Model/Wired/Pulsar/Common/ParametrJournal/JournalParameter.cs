using System;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;

//Описывает один параметр журнала с его кодом, типом, единицей измерения и formatter-логикой.
public sealed class JournalParameter
{
    //Возвращает или задаёт Code.
    public ushort Code { get; set; }

    //Возвращает или задаёт Name.
    public string Name { get; set; } = string.Empty;

    //Возвращает или задаёт Data Type.
    public ParameterDataType DataType { get; set; }

    //Возвращает или задаёт Unit.
    public string Unit { get; set; }

    //Возвращает или задаёт Version.
    public FirmwareVersion Version { get; set; }

    //Возвращает или задаёт Value Formatter.
    public IJournalParameterValueFormatter ValueFormatter { get; set; } = new JournalSimpleValueFormatter(ParameterDataType.Unknown, null, null);

    //Возвращает или задаёт Is Visible In Search.
    public bool IsVisibleInSearch { get; set; }

    //Отображает значение параметра через его formatter.
    public JournalParameterValue FormatValue(string value)
        => ValueFormatter.Format(value);
}
