using System;
using System.Linq;
using System.Reflection;

namespace Obbelix.Helpers
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// The first attribute of type T on the member (inherited ones included), or null.
        /// </summary>
        public static T GetAttribute<T>(this MemberInfo member) where T : Attribute
        {
            return (T)GetAttribute(member, typeof(T));
        }

        public static Attribute GetAttribute(MemberInfo member, Type attributeType)
        {
            return member.GetCustomAttributes(attributeType, true).OfType<Attribute>().FirstOrDefault();
        }

        /// <summary>
        /// A property with no setter, or a readonly or constant field.
        /// </summary>
        public static bool IsReadOnlyMember(MemberInfo member)
        {
            var property = member as PropertyInfo;
            if (property != null)
                return !property.CanWrite;

            var field = member as FieldInfo;
            if (field != null)
                return field.IsInitOnly || field.IsLiteral;

            return false;
        }

        /// <summary>
        /// Finds a type by its full name in the loaded assemblies; null if there is none.
        /// </summary>
        public static Type FindType(string fullName)
        {
            Type type = Type.GetType(fullName);
            if (type != null)
                return type;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
