namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree
{
    /// <summary>
    /// Узел дерева, который может быть отредактирован на месте.
    /// </summary>
    internal interface ITreeNodeEditable : ITreeNodeBase
    {
    }
}
