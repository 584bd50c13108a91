using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
	public interface IInteractionFactory
	{
		/// <summary>
		/// Lists every instance and context type pair that Create accepts.
		/// </summary>
		IEnumerable<IInteractionInfo> Support();
		IInteraction Create(Type instanceType, object context);
	}
}
