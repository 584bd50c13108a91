/*
 * Merges the factories of several interaction sources into one set, so factories that compare
 * equal appear once. UniqueFactories uses a HashSet, which relies on the factories' Equals and
 * GetHashCode.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
	public static class InteractionSourceHelper
	{
		#region Static fields

		public static readonly IList<IInteractionFactory> EmptyInteractions = new IInteractionFactory[0];

		#endregion

		public static void AppendUniqueFactories(ISet<IInteractionFactory> dest, params IInteractionSource[] sources)
		{
			foreach (var src in sources)
			{
				foreach (var act in src.Factories)
					dest.Add(act);
			}
		}

		public static ISet<IInteractionFactory> UniqueFactories(params IInteractionSource[] sources)
		{
			var result = new HashSet<IInteractionFactory>();
			AppendUniqueFactories(result, sources);
			return result;
		}
	}
}
