using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Values and friendly names of an enumeration; the friendly name is the [Description] text,
    /// or the member name where there is none.
    /// </summary>
    public static class EnumHelper<T> where T : struct
    {
        /// <summary>
        /// Every distinct value in ascending value order (names of one value give it once).
        /// </summary>
        public static readonly T[] Values = Enum.GetValues(typeof(T)).Cast<T>().Distinct().ToArray();

        public static readonly NamedValue<T>[] NamedValues = Values.Select(v => new NamedValue<T>(FriendlyName(v), v)).ToArray();

        /// <summary>
        /// Friendly names keyed by the numeric values.
        /// </summary>
        public static readonly IDictionary<long, string> DictionaryNamedValues = Values.ToDictionary(v => EnumHelper.ToNumber((Enum)(object)v), v => FriendlyName(v));

        public static string FriendlyName(T value)
        {
            return EnumHelper.FriendlyName((Enum)(object)value);
        }

        /// <summary>
        /// Parses a member name (case sensitive); null when the text names no member.
        /// </summary>
        public static T? Parse(string text)
        {
            T result;
            if (Enum.TryParse(text, false, out result) && Enum.IsDefined(typeof(T), result))
                return result;
            return null;
        }
    }

    public static class EnumHelper
    {
        /// <summary>
        /// The [Description] text of the value; a value named several times takes the first
        /// description among its names. A value with no description gives its name (or number).
        /// </summary>
        public static string FriendlyName(this Enum value)
        {
            Type type = value.GetType();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!value.Equals(field.GetValue(null)))
                    continue;

                var attr = field.GetCustomAttribute<DescriptionAttribute>();
                if (attr != null)
                    return attr.Description;
            }
            return value.ToString();
        }

        public static string FriendlyName(object value)
        {
            var enumValue = value as Enum;
            return enumValue != null ? FriendlyName(enumValue) : value?.ToString();
        }

        /// <summary>
        /// The member of TEnum whose number is raw; onInvalid gives the result (or throws) when
        /// raw names no member.
        /// </summary>
        public static TEnum ParseToEnum<TEnum, TRaw>(TRaw raw, Func<TEnum> onInvalid) where TEnum : struct
        {
            long number = Convert.ToInt64(raw);
            foreach (TEnum value in EnumHelper<TEnum>.Values)
            {
                if (ToNumber((Enum)(object)value) == number)
                    return value;
            }
            return onInvalid();
        }

        public static long ToNumber(Enum value)
        {
            Type underlying = Enum.GetUnderlyingType(value.GetType());
            if (underlying == typeof(ulong))
                return unchecked((long)Convert.ToUInt64(value));
            return Convert.ToInt64(value);
        }
    }
}
