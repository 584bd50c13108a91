/*
 * Delegate that receives a task result along with its provider and task info.
 */
using Obbelix.Devices.Wpf.Info.Params;

namespace Obbelix.Devices.Wpf.Tasks
{
    public delegate void ParamTaskResultCallback(IParamProvider sender, ParamTaskInfo taskInfo,
        ParamTaskResult result);
}
