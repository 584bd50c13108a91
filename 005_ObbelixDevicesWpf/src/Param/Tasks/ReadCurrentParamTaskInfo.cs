/*
 * Task to read a current value. Construction fails unless the parameter's current value kind is
 * readable.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public sealed class ReadCurrentParamTaskInfo : CurrentParamTaskInfo
    {
        public ReadCurrentParamTaskInfo(ParamKindInfo paramKind) : base(paramKind)
        {
            if (!ValueKind.IsReadable)
                throw new ArgumentException("paramKind");
        }
    }
}
