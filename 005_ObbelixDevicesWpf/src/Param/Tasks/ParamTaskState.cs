/*
 * Lists the states of a parameter read/write task; Initial is 0, the enum's default value.
 */
using Obbelix.Devices.Wpf.Param;
using Obbelix.Helpers.Model;
using Obbelix.Protocols;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    /// <summary>
    /// Состояние задачи чтения/записи
    /// </summary>
    public enum ParamTaskState
    {
        Initial,

        Running,

        Complete,

        Interrupted,
    }
}
