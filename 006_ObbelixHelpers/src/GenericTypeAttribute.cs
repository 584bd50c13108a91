/*
 * Attribute that holds a non-null Type in a public readonly field; a null argument throws.
 */
using System;

namespace Obbelix.Helpers
{
    public class GenericTypeAttribute : BaseAttribute
    {
        public readonly Type Type;

        public GenericTypeAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            Type = type;
        }
    }
}
