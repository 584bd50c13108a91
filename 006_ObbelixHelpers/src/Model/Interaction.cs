/*
 * Base for interactions that records the non-null factory which produced them. Only derived types
 * can construct it.
 */
namespace Obbelix.Helpers.Model
{
  public class Interaction : IInteraction
  {
    protected Interaction(IInteractionFactory sourceFactory)
    {
      if (sourceFactory == null)
        throw new System.ArgumentNullException("sourceFactory");

      SourceFactory = sourceFactory;
    }

    #region IInteraction

    public IInteractionFactory SourceFactory { get; private set; }
    #endregion
  }
}
