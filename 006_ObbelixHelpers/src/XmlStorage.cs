/*
 * Maps objects to and from XML by reflection. Instance properties and fields marked with
 * XmlElement, XmlAttribute or XmlArray become child elements, attributes or list containers. Each
 * value is tried in turn as a primitive (enum, primitive, string, Guid), then as a struct, then as
 * a class. Color, Rectangle, Font, Point and DateTime values go through a nested proxy; other
 * classes are written as IList<T> items, if they are lists, followed by their own marked members.
 * When a runtime type differs from the declared one, an InstanceType attribute records its full
 * name so loading can use that type. Loading fills the existing object and its nested objects in
 * place, and the public Save/Load methods wrap this for elements, documents, streams and files.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Collections;
using System.Globalization;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Obbelix.Helpers
{
	public static class XmlStorage
	{
		/// <summary>
		/// Convert with a non-null value copies that value into the proxy's fields and returns
		/// null; Convert(null) builds a new value from the fields. With this two-way contract,
		/// SerializeProxy and DeserializeProxy can handle the proxy as an ordinary object whose
		/// XmlAttribute fields become attributes.
		/// </summary>
		private abstract class CustomTypeProxy
		{
			public abstract object Convert(object value);
		}

		/// <summary>
		/// The generic argument only marks the served type: CreateProxy reads it from each proxy's
		/// BaseType to pick the proxy for a value type.
		/// </summary>
		private abstract class CustomTypeProxy<T> : CustomTypeProxy
		{
		}

		/// <summary>
		/// Only R, G and B are stored; alpha is not written, and FromArgb(R, G, B) rebuilds a fully
		/// opaque color.
		/// </summary>
		private sealed class ColorProxy : CustomTypeProxy<Color>
		{
			[XmlAttribute]
			public int R;

			[XmlAttribute]
			public int G;

			[XmlAttribute]
			public int B;

			public override object Convert(object value)
			{
				if (value == null) {
					return Color.FromArgb(R, G, B);
				} else {
					Color color = (Color)value;
					R = color.R;
					G = color.G;
					B = color.B;
					return null;
				}
			}
		}

		/// <summary>
		/// Left and Top equal the rectangle's X and Y, so the four fields rebuild the same
		/// rectangle.
		/// </summary>
		private sealed class RectangleProxy : CustomTypeProxy<Rectangle>
		{
			[XmlAttribute]
			public int Left;

			[XmlAttribute]
			public int Top;

			[XmlAttribute]
			public int Width;

			[XmlAttribute]
			public int Height;

			public override object Convert(object value)
			{
				if (value == null) {
					return new Rectangle(Left, Top, Width, Height);
				} else {
					Rectangle rect = (Rectangle)value;
					Left = rect.Left;
					Top = rect.Top;
					Width = rect.Width;
					Height = rect.Height;
					return null;
				}
			}
		}

		/// <summary>
		/// Stores the six arguments of the Font constructor used in Convert(null); EmSize is taken
		/// from font.Size, which is measured in Unit, so the size and unit pair stays consistent.
		/// </summary>
		private sealed class FontProxy : CustomTypeProxy<Font>
		{
			[XmlAttribute]
			public string Name;

			[XmlAttribute]
			public float EmSize;

			[XmlAttribute]
			public FontStyle Style;

			[XmlAttribute]
			public GraphicsUnit Unit;

			[XmlAttribute]
			public byte CharSet;

			[XmlAttribute]
			public bool Vertical;

			public override object Convert(object value)
			{
				if (value == null) {
					return new Font(Name, EmSize, Style, Unit, CharSet, Vertical);
				} else {
					var font = (Font)value;
					Name = font.Name;
					Style = font.Style;
					EmSize = font.Size;
					Unit = font.Unit;
					CharSet = font.GdiCharSet;
					Vertical = font.GdiVerticalFont;
					return null;
				}
			}
		}

		private sealed class PointProxy : CustomTypeProxy<Point>
		{
			[XmlAttribute]
			public int X;

			[XmlAttribute]
			public int Y;

			public override object Convert(object value)
			{
				if (value == null) {
					return new Point(X, Y);
				} else {
					Point pnt = (Point)value;
					X = pnt.X;
					Y = pnt.Y;
					return null;
				}
			}
		}

		/// <summary>
		/// Only calendar parts down to milliseconds are kept; Kind and sub-millisecond ticks are
		/// lost.
		/// </summary>
		private sealed class DateTimeProxy : CustomTypeProxy<DateTime>
		{
			[XmlAttribute]
			public int Year;

			[XmlAttribute]
			public int Month;

			[XmlAttribute]
			public int Day;

			[XmlAttribute]
			public int Hour;

			[XmlAttribute]
			public int Minute;

			[XmlAttribute]
			public int Second;

			[XmlAttribute]
			public int Millisecond;

			public override object Convert(object value)
			{
				if (value == null) {
					try {
						return new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
					} catch (ArgumentOutOfRangeException) {
						return default(DateTime);
					}
				} else {
					DateTime date = (DateTime)value;
					Year = date.Year;
					Month = date.Month;
					Day = date.Day;
					Hour = date.Hour;
					Minute = date.Minute;
					Second = date.Second;
					Millisecond = date.Millisecond;
					return null;
				}
			}
		}

		/// <summary>
		/// Holds the full name of a runtime type that differs from the declared type; loading
		/// resolves it through ReflectionHelper.FindType.
		/// </summary>
		private const string INSTANCE_TYPE_ATTR_NAME = "InstanceType";

		/// <summary>
		/// Non-public members are seen only by the private member walks; the public *Members
		/// methods call GetProperties()/GetFields() with default flags and so see public members
		/// only.
		/// </summary>
		private const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Lookup table for CreateProxy; a proxy type takes effect only once it is listed here.
		/// </summary>
		private static readonly Type[] knownProxies = new Type[] { typeof(ColorProxy), typeof(RectangleProxy), typeof(FontProxy), typeof(PointProxy), typeof(DateTimeProxy) };

		private static CustomTypeProxy CreateProxy(Type valueType)
		{
			// Example: for typeof(Point), PointProxy's BaseType is CustomTypeProxy<Point>, its
			// generic argument matches, and a fresh PointProxy is created. Only exact matches
			// count, so a type with no entry gets null.
			Type proxyType = knownProxies.FirstOrDefault(t => t.BaseType.GetGenericArguments()[0] == valueType);
			return proxyType == null ? null : (CustomTypeProxy)Activator.CreateInstance(proxyType);
		}

		/// <summary>
		/// A name from an attribute wins unless it is null, empty or whitespace; in that case the
		/// member's own name is used.
		/// </summary>
		private static string FilterAttributeName(MemberInfo info, string name = null)
		{
			return string.IsNullOrWhiteSpace(name) ? info.Name : name;
		}

		private static string GetRootElementName(object obj)
		{
			return XmlHelper.GetPrefferedXmlName(obj.GetType());
		}

		/// <summary>
		/// Get-only properties still qualify when their type is a class, because loading fills the
		/// existing instance in place. Indexers are excluded since GetValue would need index
		/// arguments.
		/// </summary>
		private static bool IsPropertySerializable(PropertyInfo info)
		{
			return info.CanRead && (info.CanWrite || info.PropertyType.IsClass) && info.GetIndexParameters().Length == 0;
		}

		private static bool IsFieldSerializable(FieldInfo info)
		{
			// Every instance field qualifies here, but SerializeMember and DeserializeMember act
			// only on fields that carry one of the Xml attributes.
			return !info.IsStatic;
		}

		/// <summary>
		/// Returns T of an IList&lt;T&gt;, not the interface itself. A class is checked through its
		/// interfaces, while an interface type counts only if it is IList&lt;T&gt; itself. Structs
		/// give null. For List&lt;int&gt; the result is typeof(int).
		/// </summary>
		private static Type GetIListInterface(Type type)
		{
			if (type.IsClass) {
				Type iListType = type.GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IList<>));
				return iListType == null ? null : iListType.GetGenericArguments()[0];
			} else if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>)) {
				return type.GetGenericArguments()[0];
			} else {
				return null;
			}
		}

		private static void SerializeError()
		{
			throw new InvalidOperationException("invalid value or type");
		}

		/// <summary>
		/// Properties are written before fields. Members without an Xml attribute are passed to
		/// SerializeMember, which writes nothing for them.
		/// </summary>
		private static void SerializeClassMembers(Type type, object value, XmlElement dest)
		{
			PropertyInfo[] properties = type.GetProperties(BINDING_FLAGS);
			for (int i = 0; i < properties.Length; ++i) {
				PropertyInfo info = properties[i];
				if (IsPropertySerializable(info)) {
					SerializeMember(info, info.PropertyType, info.GetValue(value, null), dest);
				}
			}

			FieldInfo[] fields = type.GetFields(BINDING_FLAGS);
			for (int i = 0; i < fields.Length; ++i) {
				FieldInfo info = fields[i];
				if (IsFieldSerializable(info)) {
					SerializeMember(info, info.FieldType, info.GetValue(value), dest);
				}
			}
		}

		/// <summary>
		/// Returning false lets the caller fall through to the struct and class handlers. Null or
		/// whitespace-only text is not written, so such strings leave the node empty.
		/// </summary>
		private static bool SerializePrimitive(object value, XmlNode dest, string itemName = null, Type type = null)
		{
			Action<string> serialize = delegate(string v)
			{
				if (!string.IsNullOrWhiteSpace(v))
					dest.InnerText = v;
			};

			// A non-null itemName means a list is expected, so primitive handling declines.
			if (itemName != null) return false;
			// With no declared type, the runtime type is used, so value must then be non-null.
			if (type == null) type = value.GetType();
			if (type.IsEnum) {
				// GetName returns null for a value with no single matching name, such as a
				// combination of flags. The "G" format then writes a comma-separated list, which
				// DeserializePrimitive reads back only for [Flags] enums.
				serialize(Enum.GetName(type, value) ?? Enum.Format(type, value, "G"));
				return true;
			}
			if (type.IsPrimitive) {
				// Invariant culture keeps the text locale-independent, e.g. 1.5 is always written
				// "1.5".
				serialize(Convert.ToString(value, CultureInfo.InvariantCulture));
				return true;
			}
			if (type == typeof(string)) {
				serialize((string)value);
				return true;
			}
			if (type == typeof(Guid)) {
				dest.InnerText = value.ToString();
				return true;
			}

			// Reached when the declared type is not primitive, such as object. A primitive runtime
			// value is then written with InstanceType: an object member holding 5 gets text "5"
			// and InstanceType "System.Int32". The valueType == type check stops the recursive
			// call from repeating itself.
			if (value == null) return false;
			var valueType = value.GetType();
			if (valueType == type) return false;
			if (!SerializePrimitive(value, dest, null, valueType)) return false;
			XmlHelper.CreateChildAttribute((XmlElement)dest, INSTANCE_TYPE_ATTR_NAME).InnerText = valueType.FullName;
			return true;
		}

		/// <summary>
		/// The proxy is filled from the value and then serialized in its place, so its XmlAttribute
		/// fields appear as attributes on dest.
		/// </summary>
		private static bool SerializeProxy(Type type, object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			CustomTypeProxy proxy = CreateProxy(type);
			if (proxy == null) return false;
			proxy.Convert(value);
			SerializeMemberToElement(proxy, dest, itemName, isReadOnly);
			return true;
		}

		/// <summary>
		/// Order matters: proxy first, then the IXmlStorageObject notification, then list items,
		/// then the object's own marked members. A list subclass can therefore carry both items and
		/// properties.
		/// </summary>
		private static bool SerializeClass(Type type, object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			if (type.IsValueType || value == null) return false;

			if (SerializeProxy(type, value, dest, itemName, isReadOnly)) return true;

			(value as IXmlStorageObject)?.SaveToXmlElementNotify(dest);

			var success = SerializeCollection(type, value, dest, itemName, isReadOnly);

			// A named item list was requested but the type is not a usable list (not IList<T>, or
			// marked XmlIgnoreCollection).
			if (!success && itemName != null)
				SerializeError();

			SerializeClassMembers(type, value, dest);
			return true;
		}

		/// <summary>
		/// XmlIgnoreCollection opts a list type out of item writing, leaving only its members. Each
		/// item becomes a child named itemName or the preferred XML name of T, and items whose
		/// runtime type is not T get InstanceType.
		/// </summary>
		private static bool SerializeCollection(Type type, object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			if (ReflectionHelper.GetAttribute<XmlIgnoreCollectionAttribute>(type) != null) return false;
			Type itemType = GetIListInterface(type);
			if (itemType == null) return false;
			IList list = (IList)value;
			IList<XmlElement> newItems = null;
			// Trailing items of fixed-size lists such as arrays that serialize to nothing are
			// removed afterwards, so the positions of the remaining items are kept.
			if (list.IsFixedSize) newItems = new List<XmlElement>();
			foreach (object item in list) {
				XmlElement child = XmlHelper.CreateChildElement(dest, itemName ?? XmlHelper.GetPrefferedXmlName(itemType));
				SerializeMemberToElement(item, child, null, isReadOnly);
				if (newItems != null) newItems.Add(child);
				Type itemType2 = item.GetType();
				if (itemType != itemType2) {
					XmlHelper.CreateChildAttribute(child, INSTANCE_TYPE_ATTR_NAME).InnerText = itemType2.FullName;
				}
			}
			// Example: a string[] {"x", "", ""} first writes three children; the last two are
			// empty and removed, leaving one. On load, index 0 is filled and indexes 1 and 2 keep
			// their current values.
			if (newItems != null) {
				for (int i = newItems.Count - 1; i >= 0; i--) {
					if (!XmlHelper.IsEmpty(newItems[i])) break;
					dest.RemoveChild(newItems[i]);
				}
			}
			return true;
		}

		/// <summary>
		/// Handles non-primitive structs without an item name. Color, Rectangle, Point and DateTime
		/// use their proxy; other structs write their marked members from the boxed value.
		/// </summary>
		private static bool SerializeStruct(Type type, object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			if (!type.IsValueType || type.IsPrimitive || itemName != null || value == null) return false;

			if (SerializeProxy(type, value, dest, itemName, isReadOnly)) return true;

			SerializeClassMembers(type, value, dest);
			return true;
		}

		/// <param name="value">contains null for nullable types</param>
		private static bool SerializeMemberToElement(Type type, object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			// For Nullable<T>, a null value writes nothing and counts as success. The empty
			// element left behind is read back as null by DeserializeMemberFromElement.
			var underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType != null) {
				if (value == null) return true;
				type = underlyingType;
				// The value is converted to the underlying type before dispatch, so the handlers
				// see a plain T.
				value = DataHelper.ChangeType(value, type);
			}
			// For writable members, a runtime type more derived than the declared one is recorded
			// and its members are written. Read-only members keep the declared type, so only the
			// declared type's members are saved for them.
			if (value != null && !isReadOnly) {
				Type valueType = value.GetType();
				if (type != valueType) {
					type = valueType;
					XmlHelper.CreateChildAttribute(dest, INSTANCE_TYPE_ATTR_NAME).InnerText = valueType.FullName;
				}
			}
			// Handlers are tried in this order, each returning false for values it does not take;
			// false from all three is reported as failure.
			return SerializePrimitive(value, dest, itemName, type) || SerializeStruct(type, value, dest, itemName, isReadOnly) || SerializeClass(type, value, dest, itemName, isReadOnly);
		}

		/// <summary>
		/// The runtime type is used as the declared type, so no InstanceType is written at this
		/// level; value must be non-null.
		/// </summary>
		private static void SerializeMemberToElement(object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			if (!SerializeMemberToElement(value.GetType(), value, dest, itemName, isReadOnly)) SerializeError();
		}

		private static bool SerializeMemberToAttribute(Type type, object value, XmlAttribute dest, string itemName)
		{
			return SerializePrimitive(value, dest, itemName, type);
		}

		private static bool SerializeMemberToArray(Type type, object value, XmlElement dest, string itemName, bool isReadOnly)
		{
			return SerializeCollection(type, value, dest, itemName, isReadOnly);
		}

		/// <summary>
		/// Only one attribute kind applies, checked as XmlElement, then XmlAttribute, then
		/// XmlArray; members with none are skipped. A null value is skipped under XmlAllowNull.
		/// Otherwise a null value for a non-string class member makes every handler decline, and
		/// saving throws.
		/// </summary>
		private static void SerializeMember(MemberInfo info, Type type, object value, XmlElement dest)
		{
			bool serializeError = false;
			// The XmlArrayItem name travels down as itemName; a non-null itemName makes the
			// primitive and struct handlers decline, so it only works on list members.
			XmlArrayItemAttribute itemAttr = ReflectionHelper.GetAttribute<XmlArrayItemAttribute>(info);
			string itemName = (itemAttr == null) ? null : itemAttr.ElementName;
			if (value == null && ReflectionHelper.GetAttribute<XmlAllowNullAttribute>(info) != null) return;

			XmlElementAttribute elemAttr = ReflectionHelper.GetAttribute<XmlElementAttribute>(info);
			if (elemAttr != null) {
				serializeError = !SerializeMemberToElement(type, value, XmlHelper.CreateChildElement(dest, FilterAttributeName(info, elemAttr.ElementName)),
					itemName, ReflectionHelper.IsReadOnlyMember(info));
			} else {
				XmlAttributeAttribute attrAttr = ReflectionHelper.GetAttribute<XmlAttributeAttribute>(info);
				if (attrAttr != null) {
					serializeError = !SerializeMemberToAttribute(type, value, XmlHelper.CreateChildAttribute(dest, FilterAttributeName(info, attrAttr.AttributeName)), itemName);
				} else {
					XmlArrayAttribute arrAttr = ReflectionHelper.GetAttribute<XmlArrayAttribute>(info);
					if (arrAttr != null) {
						// XmlArray goes straight to the collection handler, bypassing proxies, the
						// notification hook and the member walk.
						serializeError = !SerializeMemberToArray(type, value, XmlHelper.CreateChildElement(dest, FilterAttributeName(info, arrAttr.ElementName)),
							itemName, ReflectionHelper.IsReadOnlyMember(info));
					}
				}
			}

			if (serializeError) SerializeError();
		}

		/// <summary>
		/// Thrown for unusable text, unknown enum names, InstanceType names that cannot be resolved
		/// or assigned, and values that no handler accepts.
		/// </summary>
		private static void DeserializeError()
		{
			throw new InvalidOperationException("invalid value or type");
		}

		/// <summary>
		/// Each member's current value is passed by ref, so nested objects and lists are filled in
		/// place. The result is written back only when data was found, and for properties only when
		/// writable; get-only list properties are still loaded this way. For a struct, value is the
		/// box, and SetValue updates that box.
		/// </summary>
		private static void DeserializeClassMembers(Type type, ref object value, XmlElement source)
		{
			foreach (PropertyInfo info in type.GetProperties(BINDING_FLAGS)) {
				if (IsPropertySerializable(info)) {
					object obj = info.GetValue(value, null);
					if (DeserializeMember(info, info.PropertyType, source, ref obj)) {
						if (info.CanWrite) info.SetValue(value, obj, null);
					}
				}
			}
			foreach (FieldInfo info in type.GetFields(BINDING_FLAGS)) {
				if (IsFieldSerializable(info)) {
					object obj = info.GetValue(value);
					if (DeserializeMember(info, info.FieldType, source, ref obj)) {
						info.SetValue(value, obj);
					}
				}
			}
		}

		private static bool DeserializePrimitive(ref object value, XmlNode source, string itemName = null, Type type = null)
		{
			if (source == null || itemName != null) return false;
			type = type ?? value.GetType();
			// Names are matched case-sensitively first. Only [Flags] enums fall back to Enum.Parse
			// for combined values, and empty text or an unknown name throws.
			if (type.IsEnum) {
				string name = source.InnerText;
				string[] names = Enum.GetNames(type);
				if (!string.IsNullOrEmpty(name)) {
					for (int i = 0; i < names.Length; ++i) {
						if (name == names[i]) {
							value = Enum.GetValues(type).GetValue(i);
							return true;
						}
					}
					if (type.IsDefined(typeof(FlagsAttribute), false)) {
						value = Enum.Parse(type, name);
						return true;
					}
				}
				DeserializeError();
			}
			if (type.IsPrimitive) {
				string s = source.InnerText;
				// Empty text throws, while text that fails to convert, e.g. "abc" for int, returns
				// false; the callers turn that false into the same error.
				if (string.IsNullOrEmpty(s)) DeserializeError();
				try {
					value = Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
				} catch {
					return false;
				}
				return true;
			}
			// A string always succeeds, and empty text gives "", which is how saving leaves
			// whitespace-only strings.
			if (type == typeof(string)) {
				value = source.InnerText;
				return true;
			}
			if (type == typeof(Guid)) {
				value = new Guid(source.InnerText);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A fresh proxy is filled from the element, and Convert(null) then replaces value with a
		/// newly built instance instead of filling the old one.
		/// </summary>
		private static bool DeserializeProxy(Type type, ref object value, XmlElement source, string itemName)
		{
			CustomTypeProxy proxy = CreateProxy(type);
			if (proxy == null) return false;
			object tempValue = proxy;
			DeserializeMemberFromElement(ref tempValue, source, itemName);
			value = proxy.Convert(null);
			return true;
		}

		private static bool DeserializeClass(Type type, ref object value, XmlElement source, string itemName)
		{
			// value must already be an instance: nested class members are never created here, only
			// list items in DeserializeCollection.
			if (source == null || value == null || type.IsValueType) return false;

			if (DeserializeProxy(type, ref value, source, itemName)) return true;

			(value as IXmlStorageObject)?.LoadFromXmlElementNotify(source);

			var success = DeserializeCollection(type, ref value, source, itemName);

			if (!success && itemName != null)
				DeserializeError();

			DeserializeClassMembers(type, ref value, source);
			return true;
		}

		/// <summary>
		/// Lists that are not fixed-size are cleared and refilled. Fixed-size lists such as arrays
		/// are overwritten slot by slot, so an array of length 2 with three matching children loads
		/// only the first two.
		/// </summary>
		private static bool DeserializeCollection(Type type, ref object value, XmlElement source, string itemName)
		{
			Type itemType = GetIListInterface(type);
			if (source == null || itemType == null) return false;
			IList list = (IList)value;
			if (!list.IsFixedSize) list.Clear();

			int i = 0;
			foreach (XmlElement child in XmlHelper.GetChildElements(source, itemName ?? XmlHelper.GetPrefferedXmlName(itemType))) {
				if (list.IsFixedSize && i >= list.Count) break;

				Type type2 = itemType;
				XmlAttribute instanceTypeAttr = XmlHelper.FindChildAttribute(child, INSTANCE_TYPE_ATTR_NAME);
				if (instanceTypeAttr != null) {
					type2 = ReflectionHelper.FindType(instanceTypeAttr.InnerText);
					// A recorded item type must be assignable to T, otherwise loading fails.
					if (type2 == null || !itemType.IsAssignableFrom(type2)) DeserializeError();
				}

				// Starting values: value-type slots of fixed lists reuse the slot, strings start
				// empty, and non-null slots of fixed lists are filled in place. All other items
				// are created by Activator.CreateInstance, which needs a parameterless
				// constructor.
				object item;
				if (list.IsFixedSize && type2.IsValueType) {
					item = list[i];
				} else if (type2 == typeof(string)) {
					item = string.Empty;
				} else if (list.IsFixedSize && list[i] != null) {
					item = list[i];
				} else {
					item = Activator.CreateInstance(type2);
				}

				DeserializeMemberFromElement(ref item, child, null);

				if (list.IsFixedSize) {
					// Read-only fixed-size lists are never assigned, so only items filled in place
					// keep loaded data.
					if (!list.IsReadOnly) list[i] = item;
					if (++i >= list.Count) break;
				} else {
					// IList.Add returns -1 when the item was not inserted, which ends loading.
					if (list.Add(item) < 0) break;
				}
			}
			return true;
		}

		private static bool DeserializeStruct(Type type, ref object value, XmlElement source, string itemName)
		{
			if (source == null || value == null || itemName != null || !type.IsValueType || type.IsPrimitive) return false;

			if (DeserializeProxy(type, ref value, source, itemName)) return true;

			DeserializeClassMembers(type, ref value, source);
			return true;
		}

		/// <remarks>Note: the type must be not null</remarks>
		private static bool DeserializeMemberFromElement(Type type, ref object value, XmlElement source, string itemName)
		{
			// An element with no child nodes and no attributes means null, matching what saving
			// writes for a null Nullable<T>; otherwise a default T is created and loaded.
			var underlyingType = Nullable.GetUnderlyingType(type);
			if (underlyingType != null) {
				if (source.ChildNodes.Count <= 0 && source.Attributes.Count <= 0) {
					value = null;
					return true;
				}
				type = underlyingType;
				value = Activator.CreateInstance(type);
			}
			XmlAttribute instanceTypeAttr = XmlHelper.FindChildAttribute(source, INSTANCE_TYPE_ATTR_NAME);
			// An unresolvable name throws. A resolved type replaces the declared one only when
			// assignable to it. Example: an object member with InstanceType "System.Int32" and
			// text "5" loads the int 5.
			if (instanceTypeAttr != null) {
				Type type2 = ReflectionHelper.FindType(instanceTypeAttr.InnerText);
				if (type2 == null) DeserializeError();
				if (type.IsAssignableFrom(type2)) type = type2;
			}
			return DeserializePrimitive(ref value, source, itemName, type) || DeserializeStruct(type, ref value, source, itemName) || DeserializeClass(type, ref value, source, itemName);
		}

		private static void DeserializeMemberFromElement(ref object value, XmlElement source, string itemName)
		{
			// The runtime type of value is used as the declared type, so value must be non-null.
			if (!DeserializeMemberFromElement(value.GetType(), ref value, source, itemName)) DeserializeError();
		}

		private static bool DeserializeMemberFromAttribute(Type type, ref object value, XmlAttribute source, string itemName)
		{
			return DeserializePrimitive(ref value, source, itemName, type);
		}

		private static bool DeserializeMemberFromArray(Type type, ref object value, XmlElement source, string itemName)
		{
			return DeserializeCollection(type, ref value, source, itemName);
		}

		/// <param name="value">the current value of the member; receives the loaded value</param>
		/// <returns>
		/// "true" is returned if the value should be stored to the member;
		/// "false" is returned if there are not any data to load.
		/// </returns>
		private static bool DeserializeMember(MemberInfo info, Type type, XmlElement source, ref object value)
		{
			// Three states: null means no matching data and the member is left unchanged, false
			// means loaded, and true means failure and throws. With XmlAllowNull and a null
			// current value, null is reported as loaded.
			bool? serializeError = null;
			if (value == null && ReflectionHelper.GetAttribute<XmlAllowNullAttribute>(info) != null) {
				serializeError = false;
			} else {
				XmlArrayItemAttribute itemAttr = ReflectionHelper.GetAttribute<XmlArrayItemAttribute>(info);
				string itemName = (itemAttr == null) ? null : itemAttr.ElementName;

				XmlElementAttribute elemAttr = ReflectionHelper.GetAttribute<XmlElementAttribute>(info);
				if (elemAttr != null) {
					// Only the first child with the member's name is read.
					XmlElement child = XmlHelper.FindChildElement(source, FilterAttributeName(info, elemAttr.ElementName), 0);
					if (child != null) {
						serializeError = !DeserializeMemberFromElement(type, ref value, child, itemName);
					}
				} else {
					XmlArrayAttribute arrAttr = ReflectionHelper.GetAttribute<XmlArrayAttribute>(info);
					if (arrAttr != null) {
						XmlElement child = XmlHelper.FindChildElement(source, FilterAttributeName(info, arrAttr.ElementName), 0);
						if (child != null) {
							serializeError = !DeserializeMemberFromArray(type, ref value, child, itemName);
						}
					} else {
						XmlAttributeAttribute attrAttr = ReflectionHelper.GetAttribute<XmlAttributeAttribute>(info);
						if (attrAttr != null) {
							XmlAttribute child = XmlHelper.FindChildAttribute(source, FilterAttributeName(info, attrAttr.AttributeName));
							if (child != null) {
								serializeError = !DeserializeMemberFromAttribute(type, ref value, child, itemName);
							}
						}
					}
				}
			}

			if (serializeError == true) DeserializeError();
			return serializeError.HasValue;
		}

		private static void CheckArguments(object obj, XmlNode element)
		{
			if (obj == null) throw new ArgumentNullException(nameof(obj));
			if (element == null) throw new ArgumentNullException(nameof(element));
		}

		/// <summary>
		/// Default filter for the *Members methods; it accepts every member.
		/// </summary>
		private static bool DefaultMemberFilter(MemberInfo info)
		{
			return true;
		}

		/// <summary>
		/// Writes every public property and field to a child element named after the member,
		/// whether or not it has Xml attributes. The filter narrows the set.
		/// </summary>
		public static void SaveToXmlElementMembers(this object obj, XmlElement element, Func<MemberInfo, bool> filter = null)
		{
			CheckArguments(obj, element);
			if (filter == null) filter = DefaultMemberFilter;
			Type type = obj.GetType();

			foreach (PropertyInfo info in type.GetProperties()) {
				if (IsPropertySerializable(info) && filter(info)) {
					if (!SerializeMemberToElement(info.PropertyType, info.GetValue(obj, null), XmlHelper.CreateChildElement(element, FilterAttributeName(info)), null,
						ReflectionHelper.IsReadOnlyMember(info))) SerializeError();
				}
			}
			foreach (FieldInfo info in type.GetFields()) {
				if (IsFieldSerializable(info) && filter(info)) {
					if (!SerializeMemberToElement(info.FieldType, info.GetValue(obj), XmlHelper.CreateChildElement(element, FilterAttributeName(info)), null,
						ReflectionHelper.IsReadOnlyMember(info))) SerializeError();
				}
			}
		}

		public static void SaveToXmlElement(this object obj, XmlElement element, string itemName = null)
		{
			CheckArguments(obj, element);
			// The runtime type is passed as the declared type, so no InstanceType is written on
			// the root.
			SerializeMemberToElement(obj, element, itemName, true);
		}

		/// <summary>
		/// The return value is the loaded result. It is obj itself for classes and boxed structs
		/// filled in place, but a new value for primitives and proxied types such as Color or Font.
		/// </summary>
		public static object LoadFromXmlElement(this object obj, XmlElement element, string itemName = null)
		{
			CheckArguments(obj, element);
			DeserializeMemberFromElement(ref obj, element, itemName);
			return obj;
		}

		/// <summary>
		/// Counterpart of SaveToXmlElementMembers. Members without a matching child element are
		/// left unchanged, and get-only properties are filled in place but never assigned.
		/// </summary>
		public static void LoadFromXmlElementMembers(this object obj, XmlElement element, Func<MemberInfo, bool> filter = null)
		{
			CheckArguments(obj, element);
			if (filter == null) filter = DefaultMemberFilter;
			Type type = obj.GetType();

			foreach (PropertyInfo info in type.GetProperties()) {
				if (IsPropertySerializable(info) && filter(info)) {
					XmlElement child = XmlHelper.FindChildElement(element, FilterAttributeName(info), 0);
					if (child != null) {
						object obj2 = info.GetValue(obj, null);
						if (!DeserializeMemberFromElement(info.PropertyType, ref obj2, child, null)) DeserializeError();
						else if (info.CanWrite) info.SetValue(obj, obj2, null);
					}
				}
			}
			foreach (FieldInfo info in type.GetFields()) {
				if (IsFieldSerializable(info) && filter(info)) {
					XmlElement child = XmlHelper.FindChildElement(element, FilterAttributeName(info), 0);
					if (child != null) {
						object obj2 = info.GetValue(obj);
						if (!DeserializeMemberFromElement(info.FieldType, ref obj2, child, null)) DeserializeError();
						else info.SetValue(obj, obj2);
					}
				}
			}
		}

		/// <returns>
		/// "null" is returned in the case of error and if the document has not a root element.
		/// </returns>
		public static object LoadFromXmlDocument(this object obj, XmlDocument document)
		{
			CheckArguments(obj, document);
			XmlElement root = document.DocumentElement;
			// A root whose name does not match obj's preferred XML name returns null, leaving obj
			// untouched.
			if (!XmlHelper.ElementNameEquals(root, GetRootElementName(obj))) return null;
			return LoadFromXmlElement(obj, root);
		}

		/// <summary>
		/// Any existing root is replaced; the new root is named after obj's type.
		/// </summary>
		public static void SaveToXmlDocument(this object obj, XmlDocument document)
		{
			CheckArguments(obj, document);
			XmlElement root = document.DocumentElement;
			if (root != null) document.RemoveChild(root);
			root = document.CreateElement(GetRootElementName(obj));
			document.AppendChild(root);
			SaveToXmlElement(obj, root);
		}

		private static void CheckArguments2(object obj, string fileName)
		{
			if (obj == null) throw new ArgumentNullException(nameof(obj));
			if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentNullException(nameof(fileName));
		}

		/// <summary>
		/// Reads settings from the stream in XML format and applies them to the object
		/// </summary>
		/// <param name="stream">stream of XML with settings</param>
		/// <returns>
		/// "null" is returned in the case of error and if the XML document has not a root element.
		/// </returns>
		public static object LoadFromXmlStream(this object obj, Stream stream)
		{
			// Only parse failures become null; errors while applying the data to obj still throw.
			XmlDocument document = new XmlDocument();
			try {
				document.Load(stream);
			} catch {
				return null;
			}
			return LoadFromXmlDocument(obj, document);
		}

		/// <summary>
		/// Reads settings from the specified file in XML format and applies them to the object
		/// </summary>
		/// <param name="fileName">full file name for loading</param>
		/// <returns>
		/// "null" is returned in the case of error and if the XML document has not a root element.
		/// </returns>
		public static object LoadFromXmlFile(this object obj, string fileName)
		{
			// Unreadable or malformed files return null, while invalid arguments and errors while
			// applying the data still throw.
			CheckArguments2(obj, fileName);
			XmlDocument document = new XmlDocument();
			try {
				document.Load(fileName);
			} catch {
				return null;
			}
			return LoadFromXmlDocument(obj, document);
		}

		/// <summary>
		/// Writes settings of the object to the specified file in XML format
		/// </summary>
		/// <param name="fileName">full file name for saving</param>
		public static bool SaveToXmlFile(this object obj, string fileName)
		{
			CheckArguments2(obj, fileName);
			XmlDocument document = new XmlDocument();
			// The document is built before the try, so serialization errors throw; only directory
			// creation and write failures become false.
			SaveToXmlDocument(obj, document);
			try {
				// A path without a directory part is saved relative to the current directory;
				// any save failure is reported as false.
				string directory = Path.GetDirectoryName(fileName);
				if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
				document.Save(fileName);
				return true;
			} catch {
			}
			return false;
		}
	}
}
