/*
 * Holds an immutable list of address pairs, each a current value with an optional next value, read
 * from a text file. FromTextFile(path) reads the file as ASCII lines, splits each line on a fixed
 * set of separators, and keeps only lines whose first one or two tokens parse as uint. The
 * parameterless overload first asks the user to pick a .txt file and shows a message when loading
 * fails. Empty is a shared zero-length instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Obbelix.Wpf.Helpers;

#nullable enable

namespace Obbelix.Devices.Wpf.Data
{
    public sealed class AddressPairs : IReadOnlyList<AddressPairs.Pair>
    {
        private AddressPairs(Pair[] pairs)
        {
            if (pairs is null)
            {
                throw new ArgumentNullException(nameof(pairs));
            }

            this.pairs = pairs;
        }

        public Pair this[int index] => pairs[index];

        public int Count => pairs.Length;

        /// <summary>
        /// Enumeration runs over a List copy of the array made at the time of the call.
        /// </summary>
        public IEnumerator<Pair> GetEnumerator() => ((IReadOnlyList<Pair>)pairs.ToList()).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();



        public sealed class Pair
        {
            public Pair(uint current, uint? next)
            {
                Current = current;
                Next = next;
            }

            public uint Current { get; private set; }
            public uint? Next { get; private set; }
        }

        private readonly Pair[] pairs;

        public static readonly AddressPairs Empty = new(Array.Empty<Pair>());

        public static AddressPairs? FromTextFile(string filePath)
        {
            // Any of these separators splits a line, so "10 -> 20", "10,20" and "10:20" all give
            // the tokens 10 and 20. Because '-' is a separator, a minus sign never reaches
            // uint.TryParse.
            var splitters = new string[] { " ", "\t", ",", "|", ":", ";", "-", ">" };
            try
            {
                return new AddressPairs(File.ReadLines(filePath, Encoding.ASCII).
                    Select(line =>
                    {
                        // Tokens after the second are ignored, so "1 2 3" gives the pair (1, 2).
                        var splitted = line.Split(splitters, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                        if (splitted.Length < 1)
                        {
                            // Blank lines and unparsable lines become null and are filtered out
                            // below, so the rest of the file still loads.
                            return null;
                        }

                        if (!uint.TryParse(splitted[0], out var current))
                        {
                            return null;
                        }

                        uint? next = null;
                        // A single number gives Next = null. A non-numeric second token drops the
                        // whole line, so "5 x" is skipped.
                        if (splitted.Length > 1)
                        {
                            if (!uint.TryParse(splitted[1], out var tmp))
                            {
                                return null;
                            }

                            next = tmp;
                        }

                        return new Pair(current, next);
                    }).Where(a => a != null).ToArray());
            }
            catch (IOException)
            {
            }
            // File.ReadLines is lazy, but ToArray forces every read inside the try. Read errors
            // therefore land here as null. Only IOException is caught; other exception types
            // propagate.
            return null;
        }

        public static AddressPairs? FromTextFile()
        {
            var path = AppHelper.ShowOpenFileDialog("Текстовые файлы (*.txt)|*.txt");
            // When no path comes back, this returns null without showing an error message.
            if(path == null)
            {
                return null;
            }

            var retval = FromTextFile(path);
            if(retval == null)
            {
                AppHelper.ShowMessage("Не удалось загрузить файл!", true);
            }

            return retval;
        }
    }
}
