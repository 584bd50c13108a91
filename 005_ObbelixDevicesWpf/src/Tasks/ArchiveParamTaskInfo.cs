/*
 * Base for tasks on archive value kinds: the constructor throws unless the kind's ValueKind is an
 * ArchiveValueKind, so the hiding ValueKind property can always cast.
 */
using System;
using Obbelix.Devices.Wpf.Info.Params;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Tasks
{
    public abstract class ArchiveParamTaskInfo : ParamTaskInfo
    {
        protected ArchiveParamTaskInfo(ParamKindInfo paramKind)
            : base(paramKind)
        {
            if (!(ParamKind.ValueKind is ArchiveValueKind))
            {
                throw new ArgumentException("paramKind");
            }
        }

        public new ArchiveValueKind ValueKind
        {
            get
            {
                return (ArchiveValueKind)base.ValueKind;
            }
        }
    }
}
