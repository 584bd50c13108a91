/*
 * Task to write Data to a current value. Construction fails with ArgumentException unless the
 * parameter's current value kind is writeable.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public sealed class WriteCurrentParamTaskInfo : CurrentParamTaskInfo
    {
        public WriteCurrentParamTaskInfo(ParamKindInfo paramKind, ValueData data) : base(paramKind)
        {
            if (!ValueKind.IsWriteable)
                throw new ArgumentException("paramKind");
            Data = data;
        }

        public ValueData Data { get; private set; }
    }
}
