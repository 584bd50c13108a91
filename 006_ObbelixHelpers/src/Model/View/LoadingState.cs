/*
 * Enumerates loading states, and the values follow declaration order, so Idle is 0 and Done is 7.
 */
namespace Obbelix.Helpers.Model.View
{
	public enum LoadingState
	{
		Idle,
		Read,
		Write,
		None,
		Reading,
		Writing,
		Updating,
		Done
	}
}
