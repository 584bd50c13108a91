/*
 * Describes an interaction by its instance type, context type and single-context flag.
 */
using System;

namespace Obbelix.Helpers.Model
{
	public interface IInteractionInfo
	{
		Type InstanceType { get; }
		Type ContextType { get; }
		bool IsSingleContext { get; }
	}
}
