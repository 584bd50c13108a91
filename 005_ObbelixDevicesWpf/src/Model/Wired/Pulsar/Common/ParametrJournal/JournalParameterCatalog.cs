using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal;

//Хранит все параметры журнала и выбирает подходящую запись для кода и прошивки.
public sealed class JournalParameterCatalog
{
    //Создаёт каталог параметров.
    public JournalParameterCatalog(IReadOnlyList<JournalParameter> parameters)
    {
        Parameters = parameters;
    }

    //Возвращает Parameters.
    public IReadOnlyList<JournalParameter> Parameters { get; }

    //Находит наиболее подходящую запись параметра по его коду.
    public JournalParameter FindByCode(ushort code, FirmwareVersion firmwareVersion)
    {
        // Hidden entries are excluded here, so FormatValue never uses an entry with
        // IsVisibleInSearch false.
        return FindByCode(code, firmwareVersion, includeHidden: false);
    }

    //Находит наиболее подходящую запись параметра по его коду, включая скрытые параметры.
    public JournalParameter FindByCode(ushort code, FirmwareVersion firmwareVersion, bool includeHidden)
    {
        // Only entries whose Version is not newer than the firmware qualify, and the newest of
        // those wins. With entries for 1.0 and 2.0 and firmware 1.5, the 1.0 entry is used.
        return Parameters
            .Where(parameter => parameter.Code == code && parameter.Version.CompareTo(firmwareVersion) <= 0)
            .Where(parameter => includeHidden || parameter.IsVisibleInSearch)
            .OrderByDescending(parameter => parameter.Version)
            .FirstOrDefault();
    }

    //Отображает значение записи по коду и версии прошивки.
    public JournalParameterValue FormatValue(ushort code, FirmwareVersion firmwareVersion, string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        // Returns null when no entry matches the code and firmware, so callers must handle a
        // missing result.
        return FindByCode(code, firmwareVersion)?.FormatValue(value);
    }
}
