/*
 * Common abstract base for the library's custom attributes.
 */
using System;

namespace Obbelix.Helpers
{
    public abstract class BaseAttribute : Attribute
    {
        protected BaseAttribute()
        {
        }
    }
}
