/*
 * Presents an IList of TFrom as an IList of TTo without copying anything. Every read casts the
 * source item down to TTo, and every write or removal goes straight to the source list. Count,
 * order and read-only state therefore always match the source.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Helpers
{
    /// <summary>
    /// A TTo list view over a list of TFrom: reads cast each item to TTo, writes go to the source.
    /// </summary>
    public sealed class ListWrapperCast<TFrom, TTo> : IList<TTo> where TTo : TFrom
    {
        private readonly IList<TFrom> source;

        public ListWrapperCast(IList<TFrom> source)
        {
            this.source = source;
        }

        public TTo this[int index]
        {
            // The cast goes through object because the compiler cannot convert a generic TFrom to
            // TTo directly. An item that is not a TTo throws InvalidCastException.
            get => (TTo)(object)source[index];
            set => source[index] = value;
        }

        public int Count => source.Count;

        public bool IsReadOnly => source.IsReadOnly;

        public void Add(TTo item) => source.Add(item);

        public void Clear() => source.Clear();

        /// <summary>
        /// Membership and position use the source list's own equality comparison.
        /// </summary>
        public bool Contains(TTo item) => source.Contains(item);

        public void CopyTo(TTo[] array, int arrayIndex)
        {
            // There is no length check beforehand, so an array that is too short fails partway,
            // with some elements already written.
            foreach (TTo item in this)
                array[arrayIndex++] = item;
        }

        /// <summary>
        /// Cast is lazy, so a non-TTo item throws only when the enumeration reaches it.
        /// </summary>
        public IEnumerator<TTo> GetEnumerator() => source.Cast<TTo>().GetEnumerator();

        public int IndexOf(TTo item) => source.IndexOf(item);

        public void Insert(int index, TTo item) => source.Insert(index, item);

        public bool Remove(TTo item) => source.Remove(item);

        public void RemoveAt(int index) => source.RemoveAt(index);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
