/*
 * Request to write Data to a current parameter. The constructor throws unless the kind is a
 * CurrentValueKind marked writeable, and the data is stored as given.
 */
using System;
using Obbelix.Devices.Wpf.Info.Params;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Tasks
{
    public sealed class WriteCurrentParamTaskInfo : CurrentParamTaskInfo
    {
        public WriteCurrentParamTaskInfo(ParamKindInfo paramKind, ValueData data)
            : base(paramKind)
        {
            if (!base.ValueKind.IsWriteable)
            {
                throw new ArgumentException("paramKind");
            }
        
            Data = data;
        }
        
        public ValueData Data
        {
            get;
            private set;
        }
    }
}
