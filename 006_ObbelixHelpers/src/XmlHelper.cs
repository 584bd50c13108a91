/*
 * Declares two attribute types that carry no data, plus XmlNode extensions for building and
 * searching DOM trees. Element names are matched ignoring case through the private
 * ElementNameEquals, which GetChildElements and FindChildElement rely on. New elements and
 * attributes are created from the node's owner document and attached at once.
 * FindElementOrAttribute tries an attribute before a child element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Obbelix.Helpers
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class XmlAllowNullAttribute : BaseAttribute
	{
		#region Constructors
		public XmlAllowNullAttribute() { }
		#endregion
	}

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XmlIgnoreCollectionAttribute : BaseAttribute
    {
        #region Constructors
        public XmlIgnoreCollectionAttribute() { }
        #endregion
    }

    public static class XmlHelper
    {
        #region Static methods
        #region Element names methods
        /// <summary>
        /// Ordinal comparison ignoring case, so "Item" matches "ITEM". The public overloads return
        /// false for any null node or name before getting here.
        /// </summary>
        private static bool ElementNameEquals(string name1, string name2)
		{
			return String.Compare(name1, name2, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static bool ElementNameEquals(XmlNode node1, XmlNode node2)
		{
			return (node1 != null) && (node2 != null) && ElementNameEquals(node1.Name, node2.Name);
		}

		public static bool ElementNameEquals(XmlNode node1, string name2)
		{
			return (node1 != null) && (name2 != null) && ElementNameEquals(node1.Name, name2);
		}

		#region Serialization
		public static string GetPrefferedXmlName(this Type type)
		{
			// атрибут имени
			XmlRootAttribute attr = type.GetAttribute<XmlRootAttribute>();
			if (attr == null)
				return type.Name;

			// используем явное имя
			return attr.ElementName;
		}
        #endregion
        #endregion

        #region Creating methods
        /// <summary>
        /// A document node's OwnerDocument is null, so this throws for one; that is why the
        /// XmlDocument overload of CreateChildElement uses the document directly.
        /// </summary>
        private static XmlDocument CheckDocument(this XmlNode node)
		{
			XmlDocument doc = node.OwnerDocument;
			if (doc == null)
				throw new InvalidOperationException("owner document is not assigned");

			return doc;
		}

		public static XmlElement CreateChildElement(this XmlElement node, string name)
		{
			XmlDocument doc = node.CheckDocument();
            XmlElement result = doc.CreateElement(name);
			node.AppendChild(result);

			return result;
		}

        /// <summary>
        /// XmlDocument accepts only one root element, so AppendChild throws if a root already
        /// exists.
        /// </summary>
        public static XmlElement CreateChildElement(this XmlDocument doc, string name)
		{
			XmlElement result = doc.CreateElement(name);
			doc.AppendChild(result);

			return result;
        }
        #endregion

        #region Search methods
        /// <summary>
        /// Only element children count, so text and comment nodes are skipped. A null or empty name
        /// returns all of them, and the result is a new list.
        /// </summary>
        public static IList<XmlElement> GetChildElements(this XmlNode element, string name = null)
        {
            // выбор элементов
            IEnumerable<XmlElement> elements = element.ChildNodes
                .OfType<XmlElement>();

            // выбор условия
            return string.IsNullOrEmpty(name) ?
                elements.ToList() :
                elements.Where(e => ElementNameEquals(e, name)).ToList();
        }

        /// <summary>
        /// Index is zero-based among matching children: name "item" with index 1 returns the second
        /// item element, or null when there are fewer.
        /// </summary>
        public static XmlElement FindChildElement(this XmlNode node, string name = null, int index = 0)
        {
            // проверка диапазона
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");

            // множество поиска
            IList<XmlElement> searches = node.GetChildElements(name);

            if (index >= searches.Count)
                return null;

            // поиск элемента
            return searches[index];
        }

        public static bool IsEmpty(this XmlElement node)
        {
            return !node.HasChildNodes &&
                !node.HasAttributes && String.IsNullOrEmpty(node.InnerText);
        }
        #endregion

        #region Xml-Attributes base
        public static XmlAttribute CreateChildAttribute(this XmlElement node, string name)
        {

            XmlDocument doc = node.CheckDocument();
            XmlAttribute result = doc.CreateAttribute(name);
            node.Attributes.Append(result);

            return result;
        }

        /// <summary>
        /// GetAttributeNode matches the name exactly, unlike the case-insensitive element lookup.
        /// </summary>
        public static XmlAttribute FindChildAttribute(this XmlElement node, string name)
        {
            return node.GetAttributeNode(name);
        }

        /// <summary>
        /// An attribute wins over a child element of the same name. Because the attribute match is
        /// case-sensitive and the element match is not, "Id" can miss an attribute named id yet
        /// find an element named ID.
        /// </summary>
        public static XmlNode FindElementOrAttribute(this XmlElement node, string name)
        {
            // попытка через аттрибут
            XmlAttribute attr = node.FindChildAttribute(name);
            if (attr != null)
                return attr;

            // попытка через элемент
            XmlElement elem = node.FindChildElement(name);
            if (elem != null)
                return elem;

            // весьма плохо
            return null;
        }
        #endregion
        #endregion
    }
}
