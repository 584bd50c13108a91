namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;

//Отображает значение события вместе с единицей измерения параметра.
public sealed class JournalParameterValue
{
    //Возвращает или задаёт Unit.
    public string Unit { get; set; }

    //Возвращает или задаёт Value.
    public string Value { get; set; } = string.Empty;
}
