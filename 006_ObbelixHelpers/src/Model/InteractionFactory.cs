/*
 * Base for factories that create interactions from a context list, described by an
 * IInteractionInfo. Callers go through the explicitly implemented IInteractionFactory members,
 * which forward to the protected abstract Allocate. Default wraps a delegate, and Static always
 * hands back one fixed instance. Equality combines the info with an equality token, so factories
 * from separate calls compare equal only when both were given equal tokens.
 */
using System;
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
  public abstract class InteractionFactory : IInteractionFactory, IEquatable<IInteractionFactory>
  {
    #region Nested Types

    private sealed class InteractionFactoryImpl : InteractionFactory
    {
      readonly InteractionAllocator allocator;

      public InteractionFactoryImpl(InteractionAllocator allocator, IInteractionInfo info, object equalComparer = null)
        : base(info, equalComparer)
      {
        if (allocator == null)
          throw new ArgumentNullException("allocator");
        this.allocator = allocator;
      }

      protected override IInteraction Allocate(params object[] context)
      {
        return allocator(context);
      }
    }

    /// <summary>
    /// Receives the params array that was passed to Allocate, seen as a list.
    /// </summary>
    public delegate IInteraction InteractionAllocator(IList<object> context);

    #endregion

    protected abstract IInteraction Allocate(params object[] context);

    public static IInteractionFactory Default(InteractionAllocator allocator, IInteractionInfo info, object equalComparer = null)
    {
      return new InteractionFactoryImpl(allocator, info, equalComparer);
    }

    public static IInteractionFactory Static<TInstanceType>(TInstanceType obj) where TInstanceType : IInteraction
    {
      // No token is passed, so each call to Static yields a factory that is equal only to itself.
      // Its info is single-context, and its context type is the instance type itself.
      return Default(
          (context) => obj,
          InteractionInfo<TInstanceType, TInstanceType>.Single,
          null);
    }

    protected InteractionFactory(IInteractionInfo info, object equalComparer = null)
    {
      if (info == null)
        throw new ArgumentNullException("info");

      // A fresh plain object as token makes this factory equal only to itself, since distinct
      // plain objects compare by reference.
      if (equalComparer == null)
        equalComparer = new object();
      this.equalComparer = equalComparer;

      this.info = info;
    }

    private readonly object equalComparer;
    private readonly IInteractionInfo info;

    #region IInteractionFactory

    IInteractionInfo IInteractionFactory.Info
    {
      get { return info; }
    }

    IInteraction IInteractionFactory.Allocate(params object[] context)
    {
      return Allocate(context);
    }
    #endregion

    #region IEquatable<IInteractionFactory> members

    public bool Equals(IInteractionFactory other)
    {
      var otherI = other as InteractionFactory;
      return
        otherI != null &&
        other.Info.Equals(info) &&
        otherI.equalComparer.Equals(equalComparer);
    }

    #endregion

    #region object overrides

    public sealed override bool Equals(object obj)
    {
      var otherI = obj as InteractionFactory;
      return otherI != null && Equals(otherI);
    }

    public sealed override int GetHashCode()
    {
      // Combines the same two parts that Equals compares, so equal factories hash alike.
      return info.GetHashCode() ^ equalComparer.GetHashCode();
    }

    #endregion
  }
}
