using System.ComponentModel;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    /// <summary>
    /// Чтение/запись с графическим интерфейсом
    /// </summary>
    public interface IVisualParamProvider : IParamProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Visual settings used to show this provider in the interface.
        /// </summary>
        ParamVisualInfo ParamProviderVisualInfo { get; }

        /// <summary>
        /// Провайдер параметров доступен на чтение/запись
        /// </summary>
        bool IsParamProviderAccessible { get; set; }

        /// <summary>
        /// Имя, отображаемое в заголовке вкладки
        /// </summary>
        string ParamProviderName { get; }
    }   
}
