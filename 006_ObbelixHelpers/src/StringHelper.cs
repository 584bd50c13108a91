/*
 * Extension helpers for strings: line splitting, extracting text between markers, charset
 * scanning, size and number formatting, sorting of COM-style names and hex conversion, plus fixed
 * UI text constants. CharsetRange combines CharsetWaitFor and CharsetWaitWhile to find a run of
 * charset characters, which VersionInfo uses to find digit runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obbelix.Helpers
{
    public static class StringHelper
    {
		#region Constants
		public const string CHARSET_DIGITS = "0123456789";
        public const string TEXT_NO_DATA = "н/д";
        public const string TEXT_NO_DATA_EN = "n/a";
        public const string TEXT_NO_DATA_FULL = "нет данных";
        public const string TEXT_YES = "Да";
        public const string TEXT_NO = "Нет";
        public const string TEXT_OK = "Ок";
        public const string TEXT_CANCEL = "Отмена";
        public const string TEXT_ON = "Включено";
        public const string TEXT_OFF = "Отключено";
        public const string TEXT_UNUSED = "Не используется";
        #endregion

        #region Static variables
        /// <summary>
        /// Splitting uses only the whole Environment.NewLine sequence, not its single characters.
        /// </summary>
        private static readonly string[] newLineSeparator = new[] { Environment.NewLine };
		#endregion

		#region Methods
		public static string[] SplitLines(this string text,
			bool removeEmptyEntries = true)
		{
            return text.Split(newLineSeparator,
                removeEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }

        /// <summary>
        /// Finds the first left, then the first right after it: "a[bc]d" with "[" and "]" gives
        /// start 2, end 4 and "bc". A missing marker gives an empty string.
        /// </summary>
        public static string ParsePair(this string text, string left, string right)
        {
            int start = text.IndexOf(left);
			if (start < 0)
				return String.Empty;

			start += left.Length;

            int end = text.IndexOf(right, start);
            if (end < 0)
                return String.Empty;

            return text.Substring(start, end - start);
        }

        /// <summary>
        /// Returns the index of the first character at or after start that is in charset, or -1.
        /// Start must lie inside text, so empty text always throws.
        /// </summary>
        public static int CharsetWaitFor(this string text, string charset,
            int start = 0)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			if (String.IsNullOrEmpty(charset))
				throw new ArgumentNullException("charset");

            if (start < 0 || start >= text.Length)
                throw new ArgumentOutOfRangeException("start");

			for (int index = start; index < text.Length; index++)
				if (charset.IndexOf(text[index]) >= 0)
					return index;

			return -1;
		}

        /// <summary>
        /// Returns the index of the first character not in charset, or text.Length when the run
        /// reaches the end; it never returns -1.
        /// </summary>
        public static int CharsetWaitWhile(this string text, string charset,
            int start = 0)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (String.IsNullOrEmpty(charset))
                throw new ArgumentNullException("charset");

            if (start < 0 || start >= text.Length)
                throw new ArgumentOutOfRangeException("start");

			int index;
			for (index = start; index < text.Length; index++)
				if (charset.IndexOf(text[index]) < 0)
					break;

			return index;
		}

		/// <summary>
		/// For "ab123c" with digits, left is 2 and right is 5, the index just past the run; null
		/// means no charset character from start on.
		/// </summary>
		public static IntRange CharsetRange(this string text, string charset,
			int start = 0)
		{
            int left = CharsetWaitFor(text, charset, start);
            if (left < 0)
                return null;

			int right = CharsetWaitWhile(text, charset, left);

			return new IntRange(left, right);
		}

        /// <summary>
        /// Drops trailing zeros, then a trailing '.' or ',': "1.50" becomes "1.5" and "2.00"
        /// becomes "2". Both separators are handled because F2 uses the current culture.
        /// </summary>
        private static string RemoveZero(string line)
        {
            while (line.Length > 0 && line[line.Length - 1] == '0')
                line = line.Substring(0, line.Length - 1);

            int end = line.Length - 1;
			if (end >= 0)
			{
				if (line[end] == '.' || line[end] == ',')
					line = line.Substring(0, end);
			}

            return line;
        }

        /// <summary>
        /// 1536 bytes is under 1 &lt;&lt; 20, so 1536 / 1024 = 1.5 formats as "1.50" and returns
        /// "1.5 KB". Values under 1024, negatives included, print as plain bytes.
        /// </summary>
        public static string ToTrafficString(int bytes)
        {
            if (bytes < 1 << 10)
                return String.Format("{0} B", bytes);

            if (bytes < 1 << 20)
                return String.Format("{0} KB", RemoveZero((bytes / ((double) (1 << 10))).ToString("F2")));

            return String.Format("{0} MB", RemoveZero((bytes / ((double) (1 << 20))).ToString("F2")));
        }

		public static string ToPointerString(uint address)
		{
			return String.Format("0x{0:X8}", address);
		}

		/// <summary>
		/// Splits off the trailing run of digits: "COM12" gives ("COM", 12), while "COM" with no
		/// digits gives null.
		/// </summary>
		public static KeyValuePair<string, int>? SplitComName(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			value = value.Trim();

            // first non numeric character index from end
            int end = value.Length;
            for (int index = end - 1; index >= 0; index--)
            {
                char s = value[index];
                if (s < '0' || s > '9')
                    break;

                end = index;
            }

            // no port number
            if (end >= value.Length)
                return null;

            return new KeyValuePair<string, int>(
                value.Substring(0, end),
                Int32.Parse(value.Substring(end)));
		}

        private static int GetComIndex(string value)
        {
            if (value == null)
                return -1;

            KeyValuePair<string, int>? name = SplitComName(value);
            if (!name.HasValue)
                return -1;

            return name.Value.Value;
        }

        /// <summary>
        /// Sorts the array in place and returns it. Names without a trailing number get -1, so they
        /// come first and sort among themselves as strings. Numbered names sort by number only, so
        /// COM2 precedes COM10 and COM1 ties with USB1.
        /// </summary>
        public static string[] SortComNames(string[] names)
        {
            Comparer<string> stringComparer = Comparer<string>.Default;
            Comparer<int> integerComparer = Comparer<int>.Default;

            Array.Sort(names, (a, b) =>
            {
                // get index names
                int na = GetComIndex(a);
                int nb = GetComIndex(b);

                // not valid index names
                if ((na < 0) && (na == nb))
                    return stringComparer.Compare(a, b);

                // compare valid names or valid and not valid names
                return integerComparer.Compare(na, nb);
            });

            return names;
        }

        /// <summary>
        /// {0x0A, 0xFF} gives "0A FF", or "0AFF" with removeSpaces; the trailing space is trimmed
        /// after the loop.
        /// </summary>
        public static string ToHexString(this IEnumerable<byte> data,
            bool removeSpaces = false)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte value in data)
                builder.AppendFormat(removeSpaces ? "{0}" : "{0} ", value.ToString("X2"));

            if (builder.Length > 0 && !removeSpaces)
                builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }

        /// <summary>
        /// Two characters per byte: "0AFF" gives {10, 255}. An odd length returns null, and a
        /// non-hex pair throws from Byte.Parse.
        /// </summary>
        public static byte[] FromHexString(this string data)
        {
            if (data.Length % 2 != 0)
                return null;

            byte[] result = new byte[data.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                string sub = data.Substring(i * 2, 2);
                result[i] = Byte.Parse(sub, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return result;
        }

        /// <summary>
        /// Accepts only ASCII letters and digits with a letter first: "a1" passes, while "1a" and
        /// "a_b" fail.
        /// </summary>
        public static bool IsValidVariableName(this string data)
        {
            if (String.IsNullOrEmpty(data))
                return false;

            for (int i = 0; i < data.Length; i++)
            {
                char value = data[i];

                if (value >= 'a' && value <= 'z')
                    continue;

                if (value >= 'A' && value <= 'Z')
                    continue;

                if (value < '0' || value > '9')
                    return false;

                // first char should not be digit
                if (i <= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An empty string also throws ArgumentNullException; the first character is upper-cased
        /// with the current culture.
        /// </summary>
        public static string UpperFirstChar(this string text)
        {
            if (text == null || text.Length <= 0)
                throw new ArgumentNullException("text");

            return text.First().ToString().ToUpper() + text.Substring(1);
        }

        /// <summary>
        /// Decimal, zero-padded to eight digits: 42 gives "00000042".
        /// </summary>
        public static string NetAddressToString(uint address)
        {
            return String.Format("{0:D8}", address);
        }

        /// <summary>
        /// Appends the separator after every item and removes the last one: {1, 2} gives "1; 2".
        /// </summary>
        public static string Stringify<T>(this IEnumerable<T> list,
            string sepearator = "; ")
        {
            StringBuilder builder = new StringBuilder();
            foreach (T item in list)
                builder.AppendFormat("{0}{1}", item, sepearator);

            if (builder.Length > 0)
                builder.Remove(builder.Length - sepearator.Length, sepearator.Length);

            return builder.ToString();
        }

        /// <summary>
        /// An empty format gives plain "{0}". A format without "{0" is taken as a format specifier,
        /// so "X4" becomes "{0:X4}"; otherwise it is used as a full composite format.
        /// </summary>
        public static string Format(object obj, string format)
        {
            string templ;
            if (String.IsNullOrEmpty(format))
                templ = "{0}";
            else if (format.IndexOf("{0", StringComparison.Ordinal) < 0)
                templ = "{0:" + format + "}";
            else
                templ = format;

            return String.Format(templ, obj);
        }

        /// <summary>
        /// Zero and positive spans get an explicit '+', negative spans a '-' (the custom format
        /// writes no sign).
        /// </summary>
        public static string TimeSpanToString(TimeSpan ts)
        {
            // One day, two hours, three minutes and four seconds give "01.02:03:04", then
            // "+01.02:03:04".
            string text = ts.ToString(@"dd\.hh\:mm\:ss");
            text = (ts.TotalMilliseconds >= 0.0 ? '+' : '-') + text;

            return text;
        }
        #endregion
    }
}
