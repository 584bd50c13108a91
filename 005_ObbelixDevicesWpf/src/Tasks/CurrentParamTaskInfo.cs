/*
 * Base for tasks on current value kinds: the constructor throws unless the kind's ValueKind is a
 * CurrentValueKind, so the hiding ValueKind property can always cast.
 */
using System;
using Obbelix.Devices.Wpf.Info.Params;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Tasks
{
    public abstract class CurrentParamTaskInfo : ParamTaskInfo
    {
        protected CurrentParamTaskInfo(ParamKindInfo paramKind)
            : base(paramKind)
        {
            if (!(ParamKind.ValueKind is CurrentValueKind))
            {
                throw new ArgumentException("paramKind");
            }
        }

        public new CurrentValueKind ValueKind
        {
            get
            {
                return (CurrentValueKind)base.ValueKind;
            }
        }
    }
}
