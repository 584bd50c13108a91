/*
 * Base attribute that stores an Enum value, which subclasses read back through GetInternal.
 */
using System;

namespace Obbelix.Helpers
{
    public class GenericEnumAttribute : BaseAttribute
    {
        protected readonly Enum value;

        public GenericEnumAttribute(Enum value)
        {
            this.value = value;
        }
        /// <summary>
        /// Finds the ThisType attribute on type through ReflectionHelper.GetAttribute and returns
        /// its stored value.
        /// </summary>
        protected static Enum GetInternal<ThisType>(Type type) where ThisType : GenericEnumAttribute
        {
            return ((GenericEnumAttribute)(object)ReflectionHelper.GetAttribute(type, typeof(ThisType))).value;
        }
    }
}
