namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    /// <summary>
    /// Turns one raw journal string into the value shown in a table cell; each parameter kind can
    /// supply its own formatter.
    /// </summary>
    public interface IJournalParameterValueFormatter
    {
        /// <summary>
        /// Форматирует данные журнала в готовую строку для вывода в ячейку
        /// </summary>
        JournalParameterValue Format(string value);
    }
}
