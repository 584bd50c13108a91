using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
	public interface IInteractionFactory
	{
		/// <summary>
		/// The instance and context type pair that Allocate accepts.
		/// </summary>
		IInteractionInfo Info { get; }
		IInteraction Allocate(params object[] context);
	}
}
