/*
 * Base description of a task on one parameter kind. The kind is required and fixed, and ValueKind
 * reads through to it so subclasses can check or narrow it.
 */
using System;
using Obbelix.Devices.Wpf.Info.Params;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Tasks
{
    public abstract class ParamTaskInfo
    {
        protected ParamTaskInfo(ParamKindInfo paramKind)
        {
            if (paramKind == null)
            {
                throw new ArgumentNullException("paramKind");
            }
            
            ParamKind = paramKind;
        }

        public ParamKindInfo ParamKind
        {
            get;
            private set;
        }

        public ValueKind ValueKind
        {
            get
            {
                return ParamKind.ValueKind;
            }
        }
    }
}
