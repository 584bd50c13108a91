namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree
{
    /// <summary>
    /// Узел дерева, который может переходить из одного контейнера в другой.
    /// </summary>
    internal interface ITreeNodeMovable : ITreeNodeBase
    {
        /// <summary>
        /// Вызывается после смены родительского контейнера (null - узел извлечён).
        /// </summary>
        void ParentChanged(ITreeNodeContainer newParent);

        /// <summary>
        /// Определяет, может ли узел быть помещён в указанный контейнер.
        /// </summary>
        bool IsCanParentChange(ITreeNodeContainer newParent);
    }
}
