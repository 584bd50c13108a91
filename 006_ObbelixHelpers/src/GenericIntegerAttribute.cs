/*
 * Base attribute that stores an int value, which subclasses read back through GetInternal.
 */
using System;

namespace Obbelix.Helpers
{
    public class GenericIntegerAttribute : BaseAttribute
    {
        protected readonly int value;

        public GenericIntegerAttribute(int value)
        {
            this.value = value;
        }
        /// <summary>
        /// Finds the ThisType attribute on type through ReflectionHelper.GetAttribute and returns
        /// its stored int.
        /// </summary>
        protected static int GetInternal<ThisType>(Type type) where ThisType : GenericIntegerAttribute
        {
            return ((GenericIntegerAttribute)(object)ReflectionHelper.GetAttribute(type, typeof(ThisType))).value;
        }
    }
}
