/*
 * Exposes the interaction factories that a source offers, as an enumerable sequence.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
	public interface IInteractionSource
	{
		IEnumerable<IInteractionFactory> Factories { get; }
	}
}
