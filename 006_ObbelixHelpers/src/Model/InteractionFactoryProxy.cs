/*
 * Adapts a factory that expects contexts of another type so that it can be driven with
 * TInstanceType items. Each item is mapped through a selector before the wrapped factory sees it.
 * The proxy's info reports TInstanceType as the context type and keeps the wrapped instance type
 * and single-context flag, so CheckContext on the proxy accepts the unmapped items.
 */
using System;

namespace Obbelix.Helpers.Model
{
  public sealed class InteractionFactoryProxy<TInstanceType> : IInteractionFactory, IEquatable<IInteractionFactory>
  {
    #region Nested Types

    private sealed class InteractionInfoProxy : IInteractionInfo
    {
      readonly IInteractionInfo original;

      public InteractionInfoProxy(IInteractionInfo original)
      {
        if (original == null)
          throw new ArgumentNullException("original");
        this.original = original;
      }

      public Type InstanceType
      {
        get { return this.original.InstanceType; }
      }

      public Type ContextType
      {
        get { return typeof(TInstanceType); }
      }

      public bool IsSingleContext
      {
        get { return this.original.IsSingleContext; }
      }
    }

    #endregion

    readonly IInteractionInfo info;
    readonly IInteractionFactory original;
    readonly Func<TInstanceType, object> selector;
    public InteractionFactoryProxy(IInteractionFactory original, Func<TInstanceType, object> selector)
    {
      if (original == null)
        throw new ArgumentNullException("original");
      if (selector == null)
        throw new ArgumentNullException("selector");

      this.original = original;
      this.selector = selector;
      this.info = new InteractionInfoProxy(original.Info);
    }

    /// <summary>
    /// The selector is not part of equality: proxies of the same TInstanceType over equal wrapped
    /// factories compare equal.
    /// </summary>
    public bool Equals(IInteractionFactory other)
    {
      var otherI = other as InteractionFactoryProxy<TInstanceType>;
      if (otherI == null)
        return false;

      return original.Equals(otherI.original);
    }

    public override bool Equals(object obj)
    {
      var otherI = obj as InteractionFactoryProxy<TInstanceType>;
      return otherI != null && Equals(otherI);
    }

    public override int GetHashCode()
    {
      return original.GetHashCode();
    }

    #region IInteractionFactory members

    public IInteractionInfo Info
    {
      get { return info; }
    }

    public IInteraction Allocate(params object[] context)
    {
      // Each item must be a TInstanceType or the cast throws, and the selector must not yield
      // null. Example: an empty context maps to an empty array, the wrapped info rejects it, and
      // null is returned.
      var tempContext = new object[context.Length];
      for (int i = 0; i < context.Length; i++)
      {
        var tempInstace = (TInstanceType)context[i];
        tempContext[i] = selector(tempInstace);
        if (tempContext[i] == null)
          throw new ArgumentException("context");
      }

      // The mapped values can still fail the wrapped info's type check, and then null is returned
      // instead of allocating.
      if (!original.Info.CheckContext(tempContext))
        return null;
      return original.Allocate(tempContext);
    }
    #endregion
  }
}
