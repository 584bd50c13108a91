/*
 * Allocates from every factory whose info accepts the context, in the factories' order, and drops
 * any null result. The list is empty when no factory applies.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Helpers.Model
{
  public static class InteractionFactoryHelper
  {
    public static List<IInteraction> AllocateMany(this IEnumerable<IInteractionFactory> factories, params object[] context)
    {
      var result = new List<IInteraction>();
      foreach (var factory in factories.Where((f) => f.Info.CheckContext(context)))
      {
        var action = factory.Allocate(context);
        if (action != null)
          result.Add(action);
      }
      return result;
    }
  }
}
