/*
 * Base for parameter tasks whose parameter kind carries an ArchiveValueKind. The constructor
 * rejects any other kind, so the cast in ValueKind always succeeds.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public abstract class ArchiveParamTaskInfo : ParamTaskInfo
    {
        protected ArchiveParamTaskInfo(ParamKindInfo paramKind) : base(paramKind)
        {
            if (!(ParamKind.ValueKind is ArchiveValueKind))
                throw new ArgumentException("paramKind");
        }

        public new ArchiveValueKind ValueKind
        {
            get { return (ArchiveValueKind) ParamKind.ValueKind; }
        }
    }
}
