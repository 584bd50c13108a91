/*
 * Describes a tool by its iconic header and the source of its interactions.
 */
namespace Obbelix.Helpers.Model
{
	public interface IVisualTool
	{
		IIconicHeader Header { get; }
		IInteractionSource InteractionSource { get; }
	}
}
