namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// A visual tool that holds other tools as its children.
	/// </summary>
	public interface IVisualToolNode : IVisualTool, ITreeNode<IVisualToolNode>
	{
	}
}
