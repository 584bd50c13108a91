/*
 * Checks whether a value lies within an inclusive range, using T's own CompareTo.
 */
using System;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Inclusive range of allowed values.
    /// </summary>
    public sealed class Limit<T> where T : IComparable<T>
    {
        public Limit(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }
        public T Max { get; private set; }

        public bool IsPassed(T value)
        {
            // Both ends pass: for Limit(1, 5), the values 1 and 5 pass and 6 does not. When Min is
            // greater than Max, nothing passes.
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }
    }
}
