using Obbelix.Helpers.Model;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree
{
    /// <summary>
    /// Узел дерева объектов программы.
    /// </summary>
    internal interface ITreeNodeBase : ITreeNode<ITreeNodeBase>, IInteractionSource
    {
        /// <summary>
        /// Возвращает отображение узла.
        /// </summary>
        object Content { get; }

        /// <summary>
        /// Возвращает ключ иконки узла.
        /// </summary>
        string IconKey { get; }
    }
}
