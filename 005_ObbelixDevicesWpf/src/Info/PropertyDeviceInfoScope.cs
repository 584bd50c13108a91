/*
 * Stores device property values as serialized text keyed by property, keeping only values that
 * differ from each property's default. PropertyDeviceInfoScope is a free-form bag used during
 * identification. PropertyDeviceInfoStorage binds such a bag to one factory, accepts only that
 * factory's AllProperties, and reads and writes itself as XML Property elements with Id and Value
 * attributes. CreateDevice hands a storage back to its factory to build the model.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    public class PropertyDeviceInfoScope : ITypeValueStorage<PropertyDeviceInfo>
    {
        /// <summary>
        /// Holds only non-default, non-empty serialized text. An absent key means the property has
        /// its default value.
        /// </summary>
        protected readonly IDictionary<PropertyDeviceInfo, string> values;

        protected internal PropertyDeviceInfoScope()
        {
            values = new Dictionary<PropertyDeviceInfo, string>();
        }

        public ICollection<PropertyDeviceInfo> Properties => values.Keys;

        public virtual object this[PropertyDeviceInfo property]
        {
            get
            {
                // A missing entry is deserialized from empty text, which typed parsers turn into
                // their default. For example, an IntPropertyDeviceInfo with default 5 reads back
                // 5.
                if (!values.TryGetValue(property, out var serializedValue))
                {
                    serializedValue = string.Empty;
                }

                return property.Deserialize(serializedValue);
            }
            set
            {
                var isContains = values.ContainsKey(property);

                void remove() => values.Remove(property);

                // Setting the default value removes the entry. For example, setting 0 on a uint
                // property whose default is 0 leaves no key.
                if (Equals(property.DefaultValue, value))
                {
                    if (isContains)
                    {
                        remove();
                    }
                    return;
                }

                var serializedValue = property.Seriaize(value);
                if (serializedValue == null)
                {
                    throw new InvalidOperationException("serialization error");
                }

                // Empty text, which the nullable wrapper produces for null, also counts as absent.
                if (serializedValue.Length <= 0)
                {
                    if (isContains)
                    {
                        remove();
                    }
                    return;
                }

                if (isContains)
                {
                    values[property] = serializedValue;
                }
                else
                {
                    values.Add(property, serializedValue);
                }
            }
        }

        /// <summary>
        /// Clears first, then copies through the indexers. Values are therefore deserialized and
        /// re-serialized, and a storage target throws on properties its factory does not own.
        /// </summary>
        public void Assign(PropertyDeviceInfoScope source)
        {
            values.Clear();
            foreach(var property in source.Properties)
            {
                this[property] = source[property];
            }
        }

        /// <summary>
        /// The copy is always a plain scope, whatever the runtime type of this, and later changes
        /// to it do not touch the source.
        /// </summary>
        public PropertyDeviceInfoScope DuplicateScope()
        {
            var retval = new PropertyDeviceInfoScope();
            retval.Assign(this);
            return retval;
        }
    }

    public sealed class PropertyDeviceInfoStorage : PropertyDeviceInfoScope, IXmlStorageObject
    {
        public PropertyDeviceInfoStorage(FactoryDeviceInfo factory)
        {
            if (factory is null)
            {
                throw new ArgumentNullException(nameof(factory));
            }

            Factory = factory;
        }

        /// <summary>
        /// Unlike Assign, properties the factory does not own are skipped silently instead of
        /// throwing.
        /// </summary>
        public PropertyDeviceInfoStorage(FactoryDeviceInfo factory, PropertyDeviceInfoScope source) : this(factory)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            foreach (var property in source.Properties)
            {
                if(IsOurProperty(property))
                {
                    this[property] = source[property];
                }
            }
        }

        public FactoryDeviceInfo Factory { get; private set; }

        private bool IsOurProperty(PropertyDeviceInfo property)
        {
            if (property is null)
            {
                throw new ArgumentNullException(nameof(property));
            }

            // Linear search over the cached AllProperties. Array.IndexOf compares with Equals.
            return Array.IndexOf(Factory.AllProperties, property) >= 0;
        }

        private void CheckPropertyIndexer(PropertyDeviceInfo property)
        {
            if (!IsOurProperty(property))
            {
                throw new ArgumentOutOfRangeException(nameof(property));
            }
        }

        /// <summary>
        /// Every read and write checks membership, so a foreign property throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override object this[PropertyDeviceInfo property]
        {
            get
            {
                CheckPropertyIndexer(property);
                return base[property];
            }
            set
            {
                CheckPropertyIndexer(property);
                base[property] = value;
            }
        }

        void IXmlStorageObject.LoadFromXmlElementNotify(System.Xml.XmlElement element)
        {
            // Loading replaces all values. Elements lacking an attribute, with an Id that is not a
            // Guid, or with an Id outside the factory's AllProperties are skipped. The text is
            // stored raw, without the default check the indexer applies. Two elements with the
            // same Id make Add throw ArgumentException.
            values.Clear();
            foreach (System.Xml.XmlElement item in XmlHelper.GetChildElements(element, XML_PROPERTY_NODE_NAME))
            {
                var idAttr = XmlHelper.FindChildAttribute(item, XML_ID_ATTR_NAME);
                var valueAttr = XmlHelper.FindChildAttribute(item, XML_VALUE_ATTR_NAME);
                if (idAttr == null || valueAttr == null || !Guid.TryParse(idAttr.InnerText, out var id))
                {
                    continue;
                }

                var property = Array.Find(Factory.AllProperties, p => p.Id == id);
                if(property != null)
                {
                    values.Add(property, valueAttr.InnerText);
                }
            }
        }

        void IXmlStorageObject.SaveToXmlElementNotify(System.Xml.XmlElement element)
        {
            // Writes one Property element per stored entry. Properties at their default produce no
            // element and read back as defaults.
            foreach (var item in values)
            {
                var propertyElement = XmlHelper.CreateChildElement(element, XML_PROPERTY_NODE_NAME);
                var idAttr = XmlHelper.CreateChildAttribute(propertyElement, XML_ID_ATTR_NAME);
                var valueAttr = XmlHelper.CreateChildAttribute(propertyElement, XML_VALUE_ATTR_NAME);

                idAttr.InnerText = item.Key.Id.ToString();
                valueAttr.InnerText = item.Value;
            }
        }


        private const string XML_PROPERTY_NODE_NAME = "Property";
        private const string XML_ID_ATTR_NAME = "Id";
        private const string XML_VALUE_ATTR_NAME = "Value";
    }

    public static class PropertyDeviceInfoStorageHelper
    {
        /// <summary>
        /// The storage is passed back to its own factory, so the Create membership check always
        /// passes.
        /// </summary>
        public static Devices.Wpf.Model.BaseDeviceModel CreateDevice(this PropertyDeviceInfoStorage storage) => storage.Factory.Create(storage);
    }
}
