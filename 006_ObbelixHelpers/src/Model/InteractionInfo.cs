/*
 * Describes what a factory produces and accepts: the produced type, the required type of each
 * context item, and whether only one context item is allowed. Single and Multiple are the two
 * shared instances for each type pair. Equality compares all three parts.
 */
namespace Obbelix.Helpers.Model
{
  public class InteractionInfo<TInstanceType, TContextType> : IInteractionInfo
  {
    #region Static fields

    public static IInteractionInfo Single = new InteractionInfo<TInstanceType, TContextType>() { IsSingleContext = true };
    public static IInteractionInfo Multiple = new InteractionInfo<TInstanceType, TContextType>() { IsSingleContext = false };

    #endregion

    /// <summary>
    /// Protected, so outside code uses Single, Multiple or a derived type.
    /// </summary>
    protected InteractionInfo()
    {
    }

    public override bool Equals(object other)
    {
      if (other == this)
        return true;

      var otherI = other as InteractionInfo<TInstanceType, TContextType>;
      if (otherI == null)
        return false;

      return otherI.InstanceType == InstanceType && otherI.ContextType == ContextType && otherI.IsSingleContext == IsSingleContext;
    }

    public override int GetHashCode()
    {
      return InstanceType.GetHashCode() ^ ContextType.GetHashCode() ^ IsSingleContext.GetHashCode();
    }

    #region IInteractionInfo members

    public System.Type InstanceType
    {
      get { return typeof(TInstanceType); }
    }

    public System.Type ContextType
    {
      get { return typeof(TContextType); }
    }

    public bool IsSingleContext { get; protected set; }

    #endregion
  }
}
