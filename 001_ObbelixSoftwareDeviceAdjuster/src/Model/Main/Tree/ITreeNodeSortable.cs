namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree
{
    /// <summary>
    /// Порядок узлов разных видов при сортировке: группы идут первыми.
    /// </summary>
    internal enum TreeNodePriority
    {
        Group,
        Device
    }

    /// <summary>
    /// Узел дерева, который может участвовать в сортировке.
    /// </summary>
    internal interface ITreeNodeSortable : ITreeNodeBase
    {
        /// <summary>
        /// Возвращает приоритет узла при сортировке.
        /// </summary>
        TreeNodePriority Priority { get; }
    }
}
