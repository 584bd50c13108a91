/*
 * Static extension helpers for collections, arrays, byte buffers and type conversion. List helpers
 * add, remove, compare, fill, reverse and shift ranges in place, and most of them validate offset
 * and count before touching elements. CollectionTransformHandler replays one
 * NotifyCollectionChangedEventArgs change from a source list onto a destination list, creating and
 * releasing mapped items through caller delegates. ConvertFrom, ConvertTo and DataWidth share one
 * set of primitive and BCD types, so the counted ConvertFrom advances through a byte buffer by the
 * width DataWidth reports. Other members marshal structs to raw bytes, resize and join arrays,
 * hash strings and walk trees.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using Obbelix.Helpers.Model;

namespace Obbelix.Helpers
{
    public static class DataHelper
    {
        /// <summary>
        /// Adds an item only when dest.Contains reports it absent, so duplicates inside items are
        /// dropped too: adding [2,2,3] to [1,2] yields [1,2,3].
        /// </summary>
        public static void AddSafe<T>(this ICollection<T> dest, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (!dest.Contains(item))
                    dest.Add(item);
            }
        }

        /// <summary>
        /// The cast makes the call bind to the IEnumerable overload; without it, the call would
        /// resolve back to this params overload and recurse.
        /// </summary>
        public static void AddSafe<T>(this ICollection<T> dest, params T[] items)
            => AddSafe<T>(dest, (IEnumerable<T>)items);

        /// <summary>
        /// Unlike AddSafe, this adds every item, including duplicates and items already present.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> dest, IEnumerable<T> items)
        {
            foreach (var item in items)
                dest.Add(item);
        }

        public static void AddRange<T>(this ICollection<T> dest, params T[] items)
            => AddRange(dest, (IEnumerable<T>)items);

        /// <summary>
        /// Removes count elements starting at startIndex; the upper bound is left to the list's own
        /// RemoveAt.
        /// </summary>
        public static void RemoveRange<T>(this IList<T> list, int startIndex, int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));
            else if (startIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            // Removing from the highest index down keeps the lower target indices stable; e.g.
            // startIndex 2 and count 3 removes index 4, then 3, then 2, whereas going upward would
            // shift elements and skip some.
            for (var i = count - 1; i >= 0; i--)
                list.RemoveAt(startIndex + i);
        }

        /// <summary>
        /// Tries to remove every item, even after a miss; it returns true only if each Remove
        /// succeeded, and it also returns true for an empty items sequence.
        /// </summary>
        public static bool RemoveRange<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            var result = true;

            // &= does not short-circuit, so list.Remove still runs after an earlier false result.
            foreach (var item in items)
                result &= list.Remove(item);

            return result;
        }

        /// <summary>
        /// Removes everything from startIndex to the end; startIndex equal to Count gives count 0
        /// and removes nothing, while a larger startIndex gives a negative count and throws.
        /// </summary>
        public static void RemoveRange<T>(this IList<T> list, int startIndex)
            => RemoveRange(list, startIndex, list.Count - startIndex);

        /// <summary>
        /// Replaces the contents with source; the null check comes before Clear, so a null source
        /// leaves the collection untouched.
        /// </summary>
        public static void ReFill<T>(this ICollection<T> list, IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            list.Clear();
            list.AddRange(source);
        }

        public static void ReFill<T>(this ICollection<T> list, params T[] source)
            => ReFill(list, (IEnumerable<T>)source);

        /// <summary>
        /// Rebuilds dest from fresh instances: each source item is copied into a new T through
        /// IAssignable&lt;T&gt;.Assign, so dest holds new objects rather than the source ones.
        /// </summary>
        public static void Assign<T>(this IList<T> dest, IEnumerable<T> source) where T : IAssignable<T>, new()
        {
            // Existing dest items are dropped first, so the result has exactly as many items as
            // source.
            dest.Clear();

            foreach (var item in source)
            {
                var instance = new T();
                instance.Assign(item);
                dest.Add(instance);
            }
        }

        /// <summary>
        /// Compares count elements of a from offset1 with count elements of b from offset2 using
        /// object.Equals, which tolerates nulls. Both ranges must lie inside their lists, and count
        /// 0 returns true.
        /// </summary>
        public static bool ComapreLists<T>(IList<T> a, int offset1, IList<T> b, int offset2, int count)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            if (b == null)
                throw new ArgumentNullException(nameof(b));

            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (offset1 < 0 || offset1 + count > a.Count)
                throw new ArgumentOutOfRangeException(nameof(offset1));

            if (offset2 < 0 || offset2 + count > b.Count)
                throw new ArgumentOutOfRangeException(nameof(offset2));

            // The post-decrement runs the body exactly count times; e.g. count 2 compares
            // a[offset1] and a[offset1+1] with b[offset2] and b[offset2+1].
            while (count-- > 0)
            {
                if (!object.Equals(a[offset1++], b[offset2++]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares whole lists; differing counts return false before any element is compared.
        /// </summary>
        public static bool ComapreLists<T>(this IList<T> a, IList<T> b)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));

            if (b == null)
                throw new ArgumentNullException(nameof(b));

            if (a.Count != b.Count)
                return false;

            return ComapreLists(a, 0, b, 0, a.Count);
        }

        /// <summary>
        /// Compares element by element through IEquatable&lt;T&gt;.Equals. Nothing is null-checked:
        /// a null list throws from Count, and a null element in a makes a[i].Equals throw.
        /// </summary>
        public static bool EqualsLists<T>(this IList<T> a, IList<T> b) where T : IEquatable<T>
        {
            if (a.Count != b.Count)
                return false;

            for (var i = 0; i < a.Count; i++)
            {
                if (!a[i].Equals(b[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the count elements from offset all equal pattern by object.Equals;
        /// count 0 returns true, and the range must lie inside the list.
        /// </summary>
        public static bool All<T>(this IList<T> list, T pattern, int count, int offset = 0)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));

            if (offset + count > list.Count)
                throw new ArgumentOutOfRangeException(nameof(list));

            while (count-- > 0)
            {
                if (!object.Equals(list[offset++], pattern))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies count elements starting at offset to a position shift places away within the same
        /// list; the source slots that are not overwritten keep their old values. Indices are not
        /// checked here, so the source and destination ranges must both be valid.
        /// </summary>
        public static void Shift<T>(this IList<T> list, int shift, int count, int offset = 0)
        {
            if (shift == 0)
                return;

            // After these two lines, offset and count hold the first and last destination indices;
            // e.g. shift 2, count 3 and offset 1 give destinations 3..5, each read from i - shift,
            // i.e. from 1..3.
            offset += shift;
            count += offset - 1;

            // The copy direction follows the shift so that overlapping elements are read before
            // they are overwritten: a left shift copies from the low end, a right shift from the
            // high end.
            if (shift < 0)
            {
                for (var i = offset; i <= count; i++)
                    list[i] = list[i - shift];
            }
            else
            {
                for (var i = count; i >= offset; i--)
                    list[i] = list[i - shift];
            }
        }

        /// <summary>
        /// Reverses the count elements starting at offset in place; count 0 or 1 leaves the list
        /// unchanged.
        /// </summary>
        public static void Swap<T>(this IList<T> list, int count, int offset = 0)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));

            if (offset + count > list.Count)
                throw new ArgumentOutOfRangeException(nameof(list));

            // i and j walk toward each other from both ends; e.g. offset 0 and count 4 swaps 0
            // with 3 and 1 with 2, then stops once i meets or passes j.
            for (int i = offset, j = offset + count - 1; i < j; i++, j--)
            {
                var tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// Reverses the byte order of count consecutive values in a byte list, each
        /// DataWidth&lt;T&gt;() bytes wide, and T only selects that width; e.g. with T int, count 2
        /// and offset 0, bytes 0..3 and 4..7 are each reversed.
        /// </summary>
        public static void ChangeBom<T>(this IList<byte> list, int count, int offset)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));

            // An unsupported T makes DataWidth throw before any byte is touched.
            var width = DataWidth<T>();

            while (count-- > 0)
            {
                list.Swap<byte>(width, offset);
                offset += width;
            }
        }

        /// <summary>
        /// Sets the count elements from offset to filler once the range has been checked to lie
        /// inside the list.
        /// </summary>
        public static void Fill<T>(this IList<T> list, T filler, int count, int offset = 0)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));

            if (offset + count > list.Count)
                throw new ArgumentOutOfRangeException(nameof(list));

            for (var i = 0; i < count; i++)
                list[i + offset] = filler;
        }

        /// <summary>
        /// Fills the whole list; an empty list is left as it is.
        /// </summary>
        public static void Fill<T>(this IList<T> list, T filler)
            => list.Fill(filler, list.Count, 0);

        /// <summary>
        /// Groups items that equalition treats as equal, after sorting them with comparison, so
        /// groups come out in sort order. Each item ends up in exactly one group, and an empty
        /// input returns an empty list. When equalition is omitted, it is derived from comparison
        /// returning 0.
        /// </summary>
        public static List<List<T>> Split<T>(this IEnumerable<T> list, Comparison<T> comparison, Equalition<T> equalition = null)
        {
            if (comparison == null)
                throw new ArgumentNullException(nameof(comparison));

            var resultLists = new List<List<T>>();

            // ToArray yields a separate array, so sorting it does not reorder the input.
            var itemsArray = list.ToArray();
            if (itemsArray.Length == 0)
                return resultLists;

            if (equalition == null)
                equalition = (a, b) => comparison(a, b) == 0;

            // Sorting first lets each group start from the lowest remaining item; e.g. 3,1,3,2
            // with the default equality becomes 1,2,3,3 and yields [1], [2], [3,3].
            Array.Sort(itemsArray, comparison);

            // flags marks items already placed in a group, so later outer iterations skip them.
            var flags = new bool[itemsArray.Length];

            for (var i = 0; i < itemsArray.Length; i++)
            {
                if (flags[i])
                    continue;

                var prevItem = itemsArray[i];

                var resultList = new List<T>() { prevItem };

                for (var j = i + 1; j < itemsArray.Length; j++)
                {
                    if (flags[j])
                        continue;

                    // Each candidate is compared with the last member added, not with the group's
                    // first item, so a chaining equalition can extend a group step by step.
                    flags[j] = equalition(prevItem, itemsArray[j]);
                    if (!flags[j])
                        continue;

                    prevItem = itemsArray[j];
                    resultList.Add(prevItem);
                }

                resultLists.Add(resultList);
            }

            return resultLists;
        }

        /// <param name="selector">any function must return a unique value for a unique value of the original T and numbers only</param>
        public static List<List<T>> Split<T>(this IEnumerable<T> list, Func<T, object> selector)
            => Split(list,
                (a, b) => selector(a).GetHashCode().CompareTo(selector(b).GetHashCode()),
                (a, b) => object.Equals(selector(a), selector(b)));

        /// <summary>
        /// Returns the list itself when it already reports IsReadOnly; otherwise it wraps the list
        /// in a ReadOnlyCollection, which reflects later changes to the underlying list.
        /// </summary>
        public static IList<T> AsReadOnly<T>(this IList<T> list)
        {
            if (list.IsReadOnly)
                return list;

            return new ReadOnlyCollection<T>(list);
        }

        /// <summary>
        /// Replays changes of list onto buffer with the same item type. Items are located by
        /// identity (v =&gt; v), and added items pass through newItem before being inserted
        /// unchanged. Removed or replaced items go to oldItem when one is given, and list itself is
        /// only read on Reset.
        /// </summary>
        public static void CollectionModifyHandler<T>(NotifyCollectionChangedEventArgs e, IList<T> list, IList<T> buffer, Action<T> newItem, Action<T> oldItem = null)
            => CollectionTransformHandler(e, list, buffer, v => v, item =>
            {
                newItem(item);

                return item;
            }, item =>
            {
                if (oldItem != null)
                    oldItem(item);
            });

        /// <summary>
        /// Applies one change event from source onto dest, where dest holds one TDest per TSource,
        /// optionally after destOffset leading entries outside the mapping. ctor builds a dest
        /// item, find locates the dest item for a source item, and dtor releases a removed one.
        /// Non-negative event indices are used directly, while a negative index falls back to
        /// appending or to lookup through find.
        /// </summary>
        public static void CollectionTransformHandler<TSource, TDest>(
            NotifyCollectionChangedEventArgs e,
            IList<TSource> source,
            IList<TDest> dest,
            Func<TSource, TDest> find,
            Func<TSource, TDest> ctor = null,
            Action<TDest> dtor = null,
            int destOffset = 0)
        {
            // transform indices & ranges to new destination indices
            var newStartingIndex = e.NewStartingIndex;
            var oldStartingIndex = e.OldStartingIndex;
            // Event indices refer to source, so adding destOffset turns them into dest positions;
            // e.g. source index 2 with destOffset 1 becomes dest index 3.
            var newStartingIndexOff = newStartingIndex + destOffset;
            var oldStartingIndexOff = oldStartingIndex + destOffset;

            // default handlers
            if (ctor == null)
                ctor = ctx => Activator.CreateInstance<TDest>();

            // A missing dtor becomes a no-op, so every case below can call it unconditionally; the
            // default ctor above builds TDest through Activator and so needs a parameterless
            // constructor.
            if (dtor == null)
                dtor = ctx => { };

            // switch on action
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A negative NewStartingIndex means no position was given, so new items are
                    // appended; otherwise they are inserted in order, with the index incremented
                    // so two items at dest index 3 land at 3 and 4.
                    if (newStartingIndex < 0)
                        foreach (TSource item in e.NewItems)
                            dest.Add(ctor(item));
                    else
                        foreach (TSource item in e.NewItems)
                            dest.Insert(newStartingIndexOff++, ctor(item));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Without an index, each old item is found with find and removed by value.
                    // With an index, the same position is removed OldItems.Count times, because
                    // later items shift down after each RemoveAt.
                    if (oldStartingIndex < 0)
                        foreach (TSource item in e.OldItems)
                        {
                            var resultItem = find(item);
                            dest.Remove(resultItem);
                            dtor(resultItem);
                        }
                    else
                        for (var i = 0; i < e.OldItems.Count; i++)
                        {
                            // The item is read before RemoveAt so it can still be handed to dtor.
                            var resultItem = dest[oldStartingIndexOff];
                            dest.RemoveAt(oldStartingIndexOff);
                            dtor(resultItem);
                        }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    // Without an index, each old item's dest counterpart is found through find and
                    // overwritten at its IndexOf position; NewItems and OldItems are paired by
                    // position.
                    if (newStartingIndex < 0)
                    {
                        for (var i = 0; i < e.NewItems.Count; i++)
                        {
                            var newItem = (TSource)e.NewItems[i];
                            var oldItem = (TSource)e.OldItems[i];

                            var resultItem = find(oldItem);
                            var resultIndex = dest.IndexOf(resultItem);
                            dest[resultIndex] = ctor(newItem);
                            // dtor runs only after the replacement is stored, so the slot is never
                            // empty while the old item is being released.
                            dtor(resultItem);
                        }
                    }
                    else
                    {
                        for (var i = 0; i < e.NewItems.Count; i++)
                        {
                            var newItem = (TSource)e.NewItems[i];
                            // The old item is read before it is overwritten, so dtor receives it.
                            var resultItem = dest[newStartingIndexOff + i];
                            dest[newStartingIndexOff + i] = ctor(newItem);
                            dtor(resultItem);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    // Moved items are taken out of the old position one at a time into moveCache,
                    // then inserted in the same order at the new position; that insert index is
                    // applied to the list after the removal.
                    var moveCache = new TDest[e.NewItems.Count];

                    for (var i = 0; i < moveCache.Length; i++)
                    {
                        moveCache[i] = dest[oldStartingIndexOff];
                        dest.RemoveAt(oldStartingIndexOff);
                    }

                    for (var i = 0; i < moveCache.Length; i++)
                        dest.Insert(newStartingIndexOff + i, moveCache[i]);

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset rebuilds dest from the whole source; the snapshot is taken first so
                    // dtor can still reach every item after Clear.
                    var resetCache = dest.ToArray();

                    // With a destOffset, only the entries past the first destOffset are removed
                    // and released, and the prefix stays in place.
                    if (destOffset > 0)
                    {
                        // The loop stops once only the prefix is left; e.g. destOffset 1 with five
                        // items removes four, each read at index 1.
                        while (dest.Count > destOffset)
                        {
                            var removeItem = dest[destOffset];
                            dest.Remove(removeItem);
                            dtor(removeItem);
                        }
                    }
                    else
                    {
                        dest.Clear();
                        foreach (var removeItem in resetCache)
                            dtor(removeItem);
                    }

                    // Every current source item is rebuilt through ctor and appended, so dest ends
                    // up as the prefix followed by one item per source item.
                    foreach (var item in source)
                        dest.Add(ctor(item));

                    break;
            }

        }

        /// <param name="dic">is being modified</param>
        public static bool AddSafe<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue value)
        {
            // Inserts the key or overwrites its value; returns true when the key was new and false
            // when an existing value was replaced.
            if (dic.ContainsKey(key))
            {
                dic[key] = value;
                return false;
            }

            dic.Add(key, value);

            return true;
        }

        /// <param name="dic">is being modified</param>
        public static TValue AddSafe<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, Func<TValue> valueAllocator)
        {
            // Returns the existing value without calling valueAllocator, or else stores and
            // returns a newly allocated value; the allocator is null-checked even when the key
            // already exists.
            if (valueAllocator == null)
                throw new ArgumentNullException(nameof(valueAllocator));

            if (dic.TryGetValue(key, out var resultValue))
                return resultValue;

            resultValue = valueAllocator();

            dic.Add(key, resultValue);

            return resultValue;
        }

        /// <summary>
        /// Makes a shallow copy: a new array of the same length, so reference-type elements are
        /// shared with source.
        /// </summary>
        public static T[] Duplicate<T>(this T[] source)
        {
            var result = new T[source.Length];
            Array.Copy(source, result, source.Length);

            return result;
        }

        /// <summary>
        /// Joins the arrays in argument order into one array sized to their total length, with
        /// offset marking where the next array starts; e.g. [1,2] and [3] give [1,2,3].
        /// </summary>
        public static T[] ConcatArrays<T>(params T[][] arrays)
        {
            var result = new T[arrays.Sum(t => t.Length)];
            var offset = 0;

            foreach (var arr in arrays)
            {
                Array.Copy(arr, 0, result, offset, arr.Length);
                offset += arr.Length;
            }

            return result;
        }

        /// <summary>
        /// Copies up to size elements from the start of source into dest, clamping size to the
        /// shorter array; e.g. size 10 with lengths 4 and 6 copies 4.
        /// </summary>
        public static void CombineArrays(Array dest, Array source, int size)
        {
            if (dest == null || source == null || size < 0)
                throw new ArgumentOutOfRangeException();

            var minLen = Math.Min(dest.Length, source.Length);

            if (size > minLen)
                size = minLen;

            Array.Copy(source, dest, size);
        }

        /// <summary>
        /// Resizes through ref, keeping the first min(old, new) elements and setting every added
        /// slot to defaultValue. A null array becomes a new array filled entirely with
        /// defaultValue. An array already of newSize returns early, so its elements are not reset.
        /// </summary>
        public static void ResizeArray<T>(ref T[] array, int newSize, T defaultValue = default)
        {
            if (newSize < 0)
                throw new ArgumentOutOfRangeException(nameof(newSize));

            var offset = 0;

            if (array == null)
                array = new T[newSize];
            else if (array.Length != newSize)
            {
                var tmpArr = new T[newSize];

                // offset becomes the number of kept elements and the start of the default fill
                // below; e.g. growing from 3 to 5 keeps 0..2 and fills 3..4.
                offset = Math.Min(newSize, array.Length);
                for (var i = 0; i < offset; i++)
                    tmpArr[i] = array[i];

                array = tmpArr;
            }
            else
                return;

            for (var i = offset; i < array.Length; i++)
                array[i] = defaultValue;
        }

        /// <summary>
        /// Enums take two steps: Convert.ChangeType targets the enum's underlying integral type,
        /// then Enum.ToObject turns that number into destType, because Convert.ChangeType cannot
        /// convert to an enum type directly.
        /// </summary>
        public static object ChangeType(object source, Type destType)
        {
            if (destType.IsEnum)
            {
                var n = Convert.ChangeType(source, Enum.GetUnderlyingType(destType));
                return Enum.ToObject(destType, n);
            }

            return Convert.ChangeType(source, destType);
        }

        public static T ChangeType<T>(this object source)
            => (T)ChangeType(source, typeof(T));

        /// <summary>
        /// Copies size bytes from startIndex into a new array and assigns it to bcd.Data.
        /// </summary>
        private static object BcdInit(BCD bcd, byte[] data, int startIndex, int size)
        {
            var bytes = new byte[size];
            Array.Copy(data, startIndex, bytes, 0, size);
            bcd.Data = bytes;

            return bcd;
        }

        /// <summary>
        /// Decodes one value of the given type from data at startIndex. Multi-byte numbers go
        /// through BitConverter and so follow the machine's byte order, while BCD types take their
        /// fixed byte width unchanged. Unsupported types throw ArgumentOutOfRangeException, and the
        /// supported set matches DataWidth.
        /// </summary>
        public static object ConvertFrom(Type type, IList<byte> data, int startIndex)
        {
            // The list is copied to an array because BitConverter takes arrays; the copy is made
            // on every call, even for the byte types that read data directly.
            var arrayData = data.ToArray();

            if (type == typeof(byte))
                return data[startIndex];
            else if (type == typeof(sbyte))
                return (sbyte)data[startIndex];
            else if (type == typeof(bool))
                return BitConverter.ToBoolean(arrayData, startIndex);
            else if (type == typeof(BCD1LE))
                return BcdInit(new BCD1LE(), arrayData, startIndex, 1);
            else if (type == typeof(BCD1BE))
                return BcdInit(new BCD1BE(), arrayData, startIndex, 1);

            else if (type == typeof(ushort))
                return BitConverter.ToUInt16(arrayData, startIndex);
            else if (type == typeof(short))
                return BitConverter.ToInt16(arrayData, startIndex);
            else if (type == typeof(BCD2LE))
                return BcdInit(new BCD2LE(), arrayData, startIndex, 2);
            else if (type == typeof(BCD2BE))
                return BcdInit(new BCD2BE(), arrayData, startIndex, 2);

            else if (type == typeof(uint))
                return BitConverter.ToUInt32(arrayData, startIndex);
            else if (type == typeof(int))
                return BitConverter.ToInt32(arrayData, startIndex);
            else if (type == typeof(float))
                return BitConverter.ToSingle(arrayData, startIndex);
            else if (type == typeof(BCD4LE))
                return BcdInit(new BCD4LE(), arrayData, startIndex, 4);
            else if (type == typeof(BCD4BE))
                return BcdInit(new BCD4BE(), arrayData, startIndex, 4);

            else if (type == typeof(ulong))
                return BitConverter.ToUInt64(arrayData, startIndex);
            else if (type == typeof(long))
                return BitConverter.ToInt64(arrayData, startIndex);
            else if (type == typeof(double))
                return BitConverter.ToDouble(arrayData, startIndex);
            else if (type == typeof(BCD8LE))
                return BcdInit(new BCD8LE(), arrayData, startIndex, 8);
            else if (type == typeof(BCD8BE))
                return BcdInit(new BCD8BE(), arrayData, startIndex, 8);

            throw new ArgumentOutOfRangeException(nameof(type));
        }

        /// <summary>
        /// Decodes count consecutive values, advancing startIndex by DataWidth(type) each time;
        /// e.g. int with count 3 and startIndex 0 reads at offsets 0, 4 and 8.
        /// </summary>
        public static object[] ConvertFrom(Type type, IList<byte> data, int count, int startIndex)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            var width = DataWidth(type);
            var objects = new object[count];

            for (var i = 0; i < count; i++)
            {
                objects[i] = ConvertFrom(type, data, startIndex);
                startIndex += width;
            }

            return objects;
        }

        public static T ConvertFrom<T>(IList<byte> data, int startIndex = 0)
            => (T)ConvertFrom(typeof(T), data, startIndex);

        /// <summary>
        /// Typed form of the counted overload; each boxed value is unboxed to T.
        /// </summary>
        public static T[] ConvertFrom<T>(IList<byte> data, int count, int startIndex)
        {
            var input = ConvertFrom(typeof(T), data, count, startIndex);
            var result = new T[count];

            for (var i = 0; i < count; i++)
                result[i] = (T)input[i];

            return result;
        }

        /// <summary>
        /// Encodes primitives through BitConverter in machine byte order, byte and sbyte as a
        /// single byte, and any BCD value as its Data array. Any other type returns null, which the
        /// IList overload below turns into an exception.
        /// </summary>
        public static byte[] ConvertTo<T>(T value)
        {
            // Boxing to object lets each branch unbox to the concrete type, which a direct cast
            // from the generic T would not compile.
            object dv = value;

            if (typeof(T) == typeof(byte))
                return new byte[] { (byte)dv };
            else if (typeof(T) == typeof(sbyte))
                return new byte[] { (byte)(sbyte)dv };
            else if (typeof(T) == typeof(bool))
                return BitConverter.GetBytes((bool)dv);

            else if (typeof(T) == typeof(ushort))
                return BitConverter.GetBytes((ushort)dv);
            else if (typeof(T) == typeof(short))
                return BitConverter.GetBytes((short)dv);

            else if (typeof(T) == typeof(uint))
                return BitConverter.GetBytes((uint)dv);
            else if (typeof(T) == typeof(int))
                return BitConverter.GetBytes((int)dv);
            else if (typeof(T) == typeof(float))
                return BitConverter.GetBytes((float)dv);

            else if (typeof(T) == typeof(ulong))
                return BitConverter.GetBytes((ulong)dv);
            else if (typeof(T) == typeof(long))
                return BitConverter.GetBytes((long)dv);
            else if (typeof(T) == typeof(double))
                return BitConverter.GetBytes((double)dv);

            if (dv is BCD bcd)
                return bcd.Data;

            return null;
        }

        /// <summary>
        /// Overwrites dest from startIndex with the encoded bytes; dest must already extend to
        /// startIndex plus the value's width.
        /// </summary>
        public static void ConvertTo<T>(IList<byte> dest, int startIndex, T value)
        {
            var tmp = ConvertTo(value);

            if (tmp == null)
                throw new ArgumentOutOfRangeException(nameof(value));

            for (var i = 0; i < tmp.Length; i++)
                dest[startIndex + i] = tmp[i];
        }

        /// <summary>
        /// Gives the byte width for each type ConvertFrom supports, and throws for every other
        /// type.
        /// </summary>
        public static int DataWidth(Type type)
        {
            if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(bool) ||
                type == typeof(BCD1LE) || type == typeof(BCD1BE))
                return 1;
            else if (type == typeof(ushort) || type == typeof(short) ||
                type == typeof(BCD2LE) || type == typeof(BCD2BE))
                return 2;
            else if (type == typeof(uint) || type == typeof(int) || type == typeof(float) ||
                type == typeof(BCD4LE) || type == typeof(BCD4BE))
                return 4;
            else if (type == typeof(ulong) || type == typeof(long) || type == typeof(double) ||
                type == typeof(BCD8LE) || type == typeof(BCD8BE))
                return 8;

            throw new ArgumentOutOfRangeException(nameof(type));
        }

        public static int DataWidth<T>()
            => DataWidth(typeof(T));

        /// <summary>
        /// Marshals a value to its unmanaged byte layout through a temporary HGlobal buffer, which
        /// finally frees even if marshaling throws; null yields an empty array.
        /// </summary>
        public static byte[] ObjectToRaw(object value)
        {
            if (value == null)
                return new byte[0];

            var size = Marshal.SizeOf(value);
            var arr = new byte[size];

            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                Marshal.Copy(ptr, arr, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            return arr;
        }

        /// <summary>
        /// Reverses ObjectToRaw: data is fitted into a buffer of Marshal.SizeOf(type) bytes, then
        /// marshaled into a new instance; null or empty data returns null.
        /// </summary>
        public static object ObjectFromRaw(byte[] data, Type type)
        {
            if (data == null || data.Length == 0)
                return null;

            var size = Marshal.SizeOf(type);

            var arr = new byte[size];
            // CombineArrays copies at most data's length, so longer input is truncated and the
            // tail of arr stays zero for shorter input; e.g. size 8 with 3 data bytes leaves bytes
            // 3..7 zero.
            CombineArrays(arr, data, size);

            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(arr, 0, ptr, size);
                return Marshal.PtrToStructure(ptr, type);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Copies elements one to one into an object list of the same length, boxing value types.
        /// </summary>
        public static void CopyToDynamicList<T>(IList<T> source, IList<object> dest)
        {
            if (source.Count != dest.Count)
                throw new ArgumentException("different list sizes");

            for (var i = 0; i < source.Count; i++)
                dest[i] = source[i];
        }

        /// <summary>
        /// Assigning through dynamic lets the runtime binder convert each object to T, including
        /// conversions a plain unboxing cast rejects, such as a boxed int into a long slot.
        /// </summary>
        public static void CopyFromDynamicList<T>(IList<object> source, IList<T> dest)
        {
            if (source.Count != dest.Count)
                throw new ArgumentException("different list sizes");

            for (var i = 0; i < source.Count; i++)
                dest[i] = (dynamic)source[i];
        }


        /// <summary>
        /// Both cast helpers allocate an array of the source length and fill it through the copy
        /// helpers, so the size check there always passes.
        /// </summary>
        public static object[] CastToDynamic<T>(IList<T> source)
        {
            var resultArr = new object[source.Count];
            CopyToDynamicList(source, resultArr);

            return resultArr;
        }

        public static T[] CastFromDynamic<T>(IList<object> source)
        {
            var resultArr = new T[source.Count];
            CopyFromDynamicList(source, resultArr);

            return resultArr;
        }

        /// <summary>
        /// Returns the MD5 digest of the string's ASCII bytes; ASCIIEncoding replaces characters
        /// outside ASCII with '?' before hashing.
        /// </summary>
        public static byte[] Md5FromAsciiString(this string input)
        {
            using (var md5Hash = MD5.Create())
                return md5Hash.ComputeHash(ASCIIEncoding.ASCII.GetBytes(input));
        }

        public static string MultiByteToString(this IList<byte> bytes, int @fixed = 8)
        {
            if (@fixed < 0)
                throw new ArgumentOutOfRangeException(nameof(@fixed));

            var builder = new StringBuilder(bytes.ToHexString(true).ToLowerInvariant());
            var delta = builder.Length - @fixed;

            if (delta > 0)
                builder.Remove(builder.Length - delta, delta);

            while (builder.Length < @fixed)
                builder.Append('0');

            return builder.ToString();
        }

        /// <summary>
        /// Walks depth-first: visit returns a node's children, which are walked before after runs
        /// for that node, so after sees nodes in post-order. A null from visit stops the whole walk
        /// at once and skips after for that node and its ancestors; the return value is true when
        /// the walk was stopped.
        /// </summary>
        public static bool TreeVisit<T>(T root, Func<T, IEnumerable<T>> visit, Action<T> after = null)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));

            if (visit == null)
                throw new ArgumentNullException(nameof(visit));

            var stop = false;

            // go is declared before it is assigned so the lambda can call itself recursively.
            Action<T> go = null;
            go = sub =>
            {
                var source = visit(sub);

                if (source == null)
                {
                    stop = true;
                    return;
                }

                foreach (var item in source)
                {
                    go(item);
                    // Checking stop after each child carries the abort up through every pending
                    // level.
                    if (stop)
                        return;
                }

                after?.Invoke(sub);
            };

            go(root);

            return stop;
        }

        /// <summary>
        /// Extracts the member name from a lambda such as () =&gt; obj.Prop; a value-type member
        /// arrives wrapped in a conversion to object, a UnaryExpression whose operand holds the
        /// member.
        /// </summary>
        public static string NameOf(this System.Linq.Expressions.Expression<Func<object>> expr)
            => expr.Body is System.Linq.Expressions.UnaryExpression ue ?
                ((System.Linq.Expressions.MemberExpression)ue.Operand).Member.Name :
                ((System.Linq.Expressions.MemberExpression)expr.Body).Member.Name;
    }
}
