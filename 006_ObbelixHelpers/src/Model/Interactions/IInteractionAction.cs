/*
 * Declares a command-backed interaction with its appearance and nested groups, and the appearance
 * contract of header, importance flag and break group.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Obbelix.Helpers.Model.Interactions
{
	public interface IInteractionAction : IInteraction
	{
		ICommand Command { get; }
		IInteractionActionAppearance Appearance { get; }
		IList<IInteractionActionAppearance> NestedGroups { get; }
	}

	public interface IInteractionActionAppearance
	{
		IIconicHeader Header { get; }
		bool IsImportant { get; }
		object BreakGroup { get; } /* Группа, после которой происходил разбив */
	}
}
