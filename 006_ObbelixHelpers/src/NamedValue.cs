/*
 * Pairs a value with a display name and lets a sequence of such pairs be searched by value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Helpers
{
    /// <summary>
    /// A value with the name shown for it.
    /// </summary>
    public sealed class NamedValue<T>
    {
        public NamedValue(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public T Value { get; private set; }

        public override string ToString()
        {
            // ToString yields the name alone, never the value.
            return Name;
        }
    }

    public static class NamedValueHelper
    {
        public static bool ContainsValue<T>(this IEnumerable<NamedValue<T>> values, T value)
        {
            // Uses the default comparer of T, so a null value matches a pair whose value is null.
            return values.Any(v => EqualityComparer<T>.Default.Equals(v.Value, value));
        }
    }
}
