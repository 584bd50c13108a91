/*
 * Request to read a current parameter; the constructor throws unless the kind is a
 * CurrentValueKind that is marked readable.
 */
using System;
using Obbelix.Devices.Wpf.Info.Params;

namespace Obbelix.Devices.Wpf.Tasks
{
    public sealed class ReadCurrentParamTaskInfo : CurrentParamTaskInfo
    {
        public ReadCurrentParamTaskInfo(ParamKindInfo paramKind)
            : base(paramKind)
        {
            if (!base.ValueKind.IsReadable)
            {
                throw new ArgumentException("paramKind");        
            }
        }
    }
}
