/*
 * Request to read an archive parameter over the time range from StartDateTime to EndDateTime.
 */
using System;
using Obbelix.Devices.Wpf.Info.Params;

namespace Obbelix.Devices.Wpf.Tasks
{
    public sealed class ReadArchiveParamTaskInfo : ArchiveParamTaskInfo
    {
        /// <summary>
        /// A start later than the end throws; equal times are accepted and give a zero-length
        /// range.
        /// </summary>
        public ReadArchiveParamTaskInfo(ParamKindInfo paramKind, DateTime startDateTime, DateTime endDateTime)
            : base(paramKind)
        {
            if (startDateTime > endDateTime)
            {
                throw new ArgumentOutOfRangeException();
            }
        
            EndDateTime = endDateTime;
            StartDateTime = startDateTime;
        }
        
        public DateTime StartDateTime
        {
            get;
            private set;
        }
        
        public DateTime EndDateTime
        {
            get;
            private set;
        }
    }
}
