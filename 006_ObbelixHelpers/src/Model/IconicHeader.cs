/*
 * Immutable header that pairs required display content with an optional icon key. Its text form is
 * the content's own ToString.
 */
namespace Obbelix.Helpers.Model
{
  public class IconicHeader : IIconicHeader
  {
    public IconicHeader(object content, string iconKey = null)
    {
      if (content == null)
        throw new System.ArgumentNullException("content");

      Content = content;
      IconKey = iconKey;
    }

    public override string ToString()
    {
      return Content.ToString();
    }

    #region IIconicHeader members

    public object Content { get; private set; }
    public string IconKey { get; private set; }

    #endregion
  }
}
