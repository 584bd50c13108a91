using System.Xml;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Lets an object add to or read from its own element when XmlStorage saves or loads it.
    /// </summary>
    public interface IXmlStorageObject
    {
        void LoadFromXmlElementNotify(XmlElement element);
        void SaveToXmlElementNotify(XmlElement element);
    }
}
