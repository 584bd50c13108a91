using tainicom.TreeViewEx;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree
{
    /// <summary>
    /// Узел дерева, который может быть удалён.
    /// </summary>
    internal interface ITreeNodeRemoveable : ITreeNodeBase, IRemoveableDataContext
    {
    }
}
