/*
 * Archive read task covering a time range. The constructor requires start to be no later than end,
 * so equal bounds are accepted and a reversed range throws ArgumentOutOfRangeException.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public sealed class ReadArchiveParamTaskInfo : ArchiveParamTaskInfo
    {
        public ReadArchiveParamTaskInfo(ParamKindInfo paramKind, DateTime startDateTime, DateTime endDateTime) : base(paramKind)
        {
            if (startDateTime > endDateTime)
                throw new ArgumentOutOfRangeException();
            EndDateTime = endDateTime;
            StartDateTime = startDateTime;
        }

        public DateTime StartDateTime { get; private set; }
        public DateTime EndDateTime { get; private set; }
    }
}
