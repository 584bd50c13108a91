/*
 * Contract for a parameter source that lists its parameter kinds and creates a Task for given task
 * infos, taking a result callback and a task job.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbelix.Devices.Wpf.Info.Params;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Tasks
{
    public interface IParamProvider
    {
        IEnumerable<ParamKindInfo> ParamSet
        {
            get;
        }
        
        Task CreateParamTask(ParamTaskResultCallback callback, ITaskJobBase taskJob, params ParamTaskInfo[] taskInfo);
    }
}
