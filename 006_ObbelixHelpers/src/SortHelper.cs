using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obbelix.Helpers
{
    public static class SortHelper
    {
        /// <summary>
        /// Sorts the list in place, keeping the order of equal items. An ObservableCollection is
        /// reordered by Move, so its observers see moves and not a reset.
        /// </summary>
        public static void Sort<T>(this IList<T> list, Comparison<T> comparison)
        {
            if (comparison == null)
                throw new ArgumentNullException(nameof(comparison));

            T[] sorted = list.OrderBy(item => item, Comparer<T>.Create(comparison)).ToArray();

            var observable = list as ObservableCollection<T>;
            for (int i = 0; i < sorted.Length; i++)
            {
                if (observable == null)
                {
                    list[i] = sorted[i];
                    continue;
                }

                int index = i;
                while (!IsSame(observable[index], sorted[i]))
                    index++;
                if (index != i)
                    observable.Move(index, i);
            }
        }

        private static bool IsSame<T>(T a, T b)
        {
            return typeof(T).IsValueType ? EqualityComparer<T>.Default.Equals(a, b) : ReferenceEquals(a, b);
        }
    }
}
