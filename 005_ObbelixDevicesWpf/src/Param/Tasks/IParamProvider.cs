using System.Collections.Generic;
using System.Threading.Tasks;
using Obbelix.Protocols;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    /// <summary>
    /// Source of a set of parameters together with the task that reads or writes them.
    /// </summary>
    public interface IParamProvider
    {
        /// <summary>
        /// Параметры, с которыми работает провайдер
        /// </summary>
        IEnumerable<ParamKindInfo> ParamSet { get;  }

        /// <summary>
        /// Создает задачу чтения/записи параметров
        /// </summary>
        Task CreateParamTask(global::Obbelix.Helpers.Model.ITaskJobBase taskJob, params ParamTaskInfo[] taskInfo);
    } 
}
