/*
 * Base for parameter tasks whose parameter kind carries a CurrentValueKind. The constructor
 * rejects any other kind, so the cast in ValueKind always succeeds.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public abstract class CurrentParamTaskInfo : ParamTaskInfo
    {
        protected CurrentParamTaskInfo(ParamKindInfo paramKind) : base(paramKind)
        {
            if (!(ParamKind.ValueKind is CurrentValueKind))
                throw new ArgumentException("paramKind");
        }

        public new CurrentValueKind ValueKind
        {
            get { return (CurrentValueKind)ParamKind.ValueKind; }
        }
    }
}
