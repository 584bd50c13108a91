using System.Collections.Generic;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree
{
    /// <summary>
    /// Узел дерева, содержащий изменяемый список дочерних узлов.
    /// </summary>
    internal interface ITreeNodeContainer : ITreeNodeBase
    {
        /// <summary>
        /// Возвращает дочерние узлы.
        /// </summary>
        new IList<ITreeNodeBase> Childs { get; }
    }
}
