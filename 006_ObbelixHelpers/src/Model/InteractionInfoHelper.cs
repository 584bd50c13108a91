/*
 * Accepts a context only when it is non-empty, has at most one item if the info is single-context,
 * and every item is an instance of ContextType. A null item fails that instance test.
 */
using System.Linq;
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
  public static class InteractionInfoHelper
  {
    public static bool CheckContext(this IInteractionInfo info, IList<object> context)
    {
      var count = context.Count;
      if (count <= 0)
        return false;

      if (info.IsSingleContext && count > 1)
        return false;

      var ctxType = info.ContextType;
      return count == context.Count((ctx) => ctxType.IsInstanceOfType(ctx));
    }
  }
}
