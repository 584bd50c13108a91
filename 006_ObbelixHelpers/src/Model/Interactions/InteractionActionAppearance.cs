/*
 * Immutable appearance of an action: a required header, an importance flag that defaults to false,
 * and an optional break group object.
 */
namespace Obbelix.Helpers.Model.Interactions
{
	public class InteractionActionAppearance : IInteractionActionAppearance
	{
		public InteractionActionAppearance(IIconicHeader header, bool isImportant = false, object breakGroup = null)
		{
			if (header == null)
				throw new System.ArgumentNullException("header");

			Header = header;
			IsImportant = isImportant;
			BreakGroup = breakGroup;
		}

		#region IInteractionActionAppearance

		public IIconicHeader Header { get; private set; }
		public bool IsImportant { get; private set; }
		public object BreakGroup { get; private set; }
		#endregion
	}
}
