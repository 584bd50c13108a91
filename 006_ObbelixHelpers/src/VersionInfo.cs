/*
 * Holds a five-part version and converts it among text, an 8-byte binary block and file names. The
 * full text form is product-hardware.software-revision.modification, such as 012-03.045-06.0007. A
 * legacy form carries only a software number and is marked by Product and Hardware both being 0.
 * ParseEx looks for a legacy "_V" tag first; otherwise it tries each run of digits as the start of
 * a full version, with ReadInt and ReadSeparator moving a shared index. The nested FileName
 * handles names made of a three-character prefix, '-', and an optional product number.
 */
using System;
using System.IO;

namespace Obbelix.Helpers
{
    public sealed class VersionInfo
    {
        #region Constants
        public const int BINARY_SIZE = 8;
        /// <summary>
        /// The shortest full text form: 3+1+2+1+3+1+2+1+2 characters, with a two-digit
        /// modification.
        /// </summary>
        private const int STRING_SIZE = 16;
        private const string SIGN_LEGACY_VERSION = "_V";
        private const char SIGN_SEPARATOR_P = '.';
        private const char SIGN_SEPARATOR_V = '-';
        #endregion

        #region Static variables
        public static readonly Limit<int> LimitProduct = new Limit<int>(1, 999);
        public static readonly Limit<int> LimitHardware = new Limit<int>(1, 99);
        public static readonly Limit<int> LimitSoftware = new Limit<int>(1, 999);
        public static readonly Limit<int> LimitRevision = new Limit<int>(0, 99);
        public static readonly Limit<int> LimitModifcation = new Limit<int>(0, 9999);
        #endregion

        #region Constructors
        /// <summary>
        /// Starts every field at its limit's minimum, so the public constructors only overwrite
        /// what they set.
        /// </summary>
        private VersionInfo()
		{
            this.Product = LimitProduct.Min;
            this.Hardware = LimitHardware.Min;
            this.Software = LimitSoftware.Min;
            this.Revision = LimitRevision.Min;
            this.Modification = LimitModifcation.Min;
		}

		/// <summary>
		/// Product and Hardware are set to 0, outside LimitProduct and LimitHardware, which is how
		/// ToString tells the legacy form apart.
		/// </summary>
		public VersionInfo(int version)
			: this()
		{
			if (!LimitSoftware.IsPassed(version))
				throw new ArgumentOutOfRangeException("version");

			this.Software = version;
            this.Product = 0;
            this.Hardware = 0;
        }

        public VersionInfo(int product, int hardware, int software,
			int revision = 0, int modification = 0)
			: this()
		{
			if (!LimitProduct.IsPassed(product))
				throw new ArgumentOutOfRangeException("product");
			if (!LimitHardware.IsPassed(hardware))
				throw new ArgumentOutOfRangeException("hardware");
			if (!LimitSoftware.IsPassed(software))
				throw new ArgumentOutOfRangeException("software");
			if (!LimitRevision.IsPassed(revision))
				throw new ArgumentOutOfRangeException("revision");
			if (!LimitModifcation.IsPassed(modification))
				throw new ArgumentOutOfRangeException("modification");

			this.Product = product;
            this.Hardware = hardware;
            this.Software = software;
            this.Revision = revision;
            this.Modification = modification;
		}
        #endregion

        #region Properties
        public int Product { get; private set; }

        public int Hardware { get; private set; }

        public int Software { get; private set; }

        public int Revision { get; private set; }

        public int Modification { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Index must point at the first digit of the product. On success it ends just past the
        /// modification; on failure it may be left partway, and callers reset it.
        /// </summary>
        private static VersionInfo Parse(string text, ref int index)
		{
			if (text.Length - index < STRING_SIZE)
				return null;

			// read digits tripple
            int? product = ReadInt(ref index, 3, 3, LimitProduct, text);
            if (!product.HasValue)
				return null;

            // separator between product and hardware
			if (!ReadSeparator(ref index, SIGN_SEPARATOR_V, text))
				return null;

            // read digit double
            int? hardware = ReadInt(ref index, 2, 2, LimitHardware, text);
            if (!hardware.HasValue)
                return null;

            // separator between hardware and software
			if (!ReadSeparator(ref index, SIGN_SEPARATOR_P, text))
				return null;

            // read digits tripple
            int? software = ReadInt(ref index, 3, 3, LimitSoftware, text);
            if (!software.HasValue)
                return null;

			// separator between software and revision
			if (!ReadSeparator(ref index, SIGN_SEPARATOR_V, text))
				return null;

            // read digits double
            int? revision = ReadInt(ref index, 2, 2, LimitRevision, text);
            if (!revision.HasValue)
                return null;

			// separator between revision and modification
			if (!ReadSeparator(ref index, SIGN_SEPARATOR_P, text))
				return null;

			// read digits double/tripple/quadriple
            int? modification = ReadInt(ref index, 2, 4, LimitModifcation, text);
            if (!modification.HasValue)
				return null;

			return new VersionInfo(product.Value, hardware.Value,
                software.Value, revision.Value, modification.Value);
        }

        /// <summary>
        /// When "_V" occurs anywhere at or after index, only the legacy form is tried, and a full
        /// version elsewhere in the text is not searched for. For "fw_V17", position becomes 2, the
        /// digits 17 follow the tag directly, index ends at 6 and Software is 17.
        /// </summary>
        public static VersionInfo ParseEx(string text, ref int index,
            ref int position)
        {
            // поиск legacy версии
            int start = text.IndexOf(SIGN_LEGACY_VERSION, index, StringComparison.Ordinal);
            if (start >= 0)
            {
                position = start;
                start += SIGN_LEGACY_VERSION.Length;
                if (start >= text.Length)
                    return null;

                // счиывание остальных цифр
                IntRange range = StringHelper.CharsetRange(text, StringHelper.CHARSET_DIGITS, start);
                // The digits must start right after the tag, so "_V x1" fails.
                if (range == null || range.Left != start)
                    return null;

                int legacy;
                if (!Int32.TryParse(text.Substring(range.Left, range.Size), out legacy) ||
                    !LimitSoftware.IsPassed(legacy))
                    return null;

                index = range.Right;
                return new VersionInfo(legacy);
            }

            // поиск новой версии
            while (index < text.Length)
            {
                // выделение соответствующего диапазона
                IntRange range = StringHelper.CharsetRange(text, StringHelper.CHARSET_DIGITS, index);
                // Each digit run is tried as a product start, and a failed try resumes after that
                // run. For "fw 12 001-02.003-04.05", the run 12 has too few digits, so the scan
                // moves on and parses from 001 with position 6.
                if (range == null)
                    break;

                // пропуск (если не в начале)
                index = range.Left;
                position = index;

                // попытка парсинга
                VersionInfo result = Parse(text, ref index);
                if (result != null)
                    return result;

                // пропуск неудачной строки
                index = range.Right;
            }

            // проверка обшая не прошла :(
            return null;
        }

        public static VersionInfo Parse(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
                return null;

            text = text.Trim();

            int index = 0;
            // The same variable serves as index and position because only the result is returned.
            return ParseEx(text, ref index, ref index);
        }

        /// <summary>
        /// Byte layout: 0-1 product, 2 hardware, 4-5 software, 6 revision, and modification split
        /// with its high byte at 3 and its low byte at 7. The 16-bit reads use BitConverter's host
        /// byte order.
        /// </summary>
        public static VersionInfo Parse(byte[] source, int offset = 0)
        {
            // проверка аргументов
            if (source == null)
                throw new ArgumentNullException("source");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("offset");

            // проверка размера ввода
            if (source.Length < (offset + VersionInfo.BINARY_SIZE))
                return null;

            // чтение
            ushort product = BitConverter.ToUInt16(source, offset + 0);
            byte hardware = source[offset + 2];
            ushort building = BitConverter.ToUInt16(source, offset + 4);
            byte revision = source[offset + 6];
            // A high byte 0x01 at offset 3 and a low byte 0x02 at offset 7 give 258.
            int modification = (source[offset + 3] << 8) | source[offset + 7];
            try
            {
                // A field outside its limit makes the constructor throw, and the catch returns
                // null instead.
                return new VersionInfo(product, hardware, building, revision, modification);
            }
            catch (ArgumentOutOfRangeException) { /* недопустимый диапазон */ }

            return null;
        }

        /// <summary>
        /// File-name descriptor: a three-character prefix and an optional product number, as in
        /// ABC-012.
        /// </summary>
        public sealed class FileName
		{
			#region Constructors
			internal FileName(string preffix, int? product)
			{
                #region Parameters checking
                if (String.IsNullOrEmpty(preffix))
                    throw new ArgumentNullException("preffix");

                if (preffix.Length != PREFFIX_CHAR_COUNT)
                    throw new ArgumentOutOfRangeException("preffix");

                if (product.HasValue)
                    if (!LimitProduct.IsPassed(product.Value))
                        throw new ArgumentOutOfRangeException("product");
                #endregion

                this.Preffix = preffix;
                this.Product = product;
			}
            #endregion

            #region Constants
            private const int PREFFIX_CHAR_COUNT = 3;
			#endregion

			#region Properties
			public string Preffix { get; private set; }

			public int? Product { get; private set; }

			// только только префикс + значение изделия
            public string PreffixProduct
            {
                get
                {
                    if (!this.Product.HasValue)
                        return null;

                    // Product 12 with prefix ABC gives "ABC-012".
                    return String.Format("{0}{1}{2:D3}", this.Preffix, SIGN_SEPARATOR_V, this.Product);
                }
            }
			#endregion

			#region Methods
			/// <summary>
			/// The extension is appended as given, dot included: ABC with 012-03.045-06.0007 and
			/// ".bin" gives "ABC-012-03.045-06.0007.bin".
			/// </summary>
			public string Compute(VersionInfo version, string fileExtension)
			{
				if (fileExtension == null)
					throw new ArgumentNullException("fileExtension");

                return this.Preffix + SIGN_SEPARATOR_V + version + fileExtension;
			}

            /// <summary>
            /// Only the text before the first '.' matters, split on '-':
            /// "ABC-012-03.045-06.0007.bin" gives prefix ABC and product 12. A non-numeric second
            /// part still returns a FileName with no product, while a numeric one outside
            /// LimitProduct returns null.
            /// </summary>
            public static FileName Parse(string filePath)
            {
                // получение имени файла
                string[] nameParts = Path
                    .GetFileName(filePath)
                    .Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                // проверка количества
                if (nameParts.Length < 1)
                    return null;

                // получение имени - преффикса и версии - префикса и значения
                nameParts = nameParts[0].Split(new[] { SIGN_SEPARATOR_V }, StringSplitOptions.RemoveEmptyEntries);
                if (nameParts.Length < 2)
                    return null;

                // читаем префикс
                string preffix = nameParts[0];
                if (preffix.Length != PREFFIX_CHAR_COUNT)
                    return null;

                // читаем значение изделия
                int product;
                int? scanned = Int32.TryParse(nameParts[1], out product) ?
                    product : (int?)null;

                if (scanned.HasValue)
                    if (!LimitProduct.IsPassed(product))
                        return null;

                return new FileName(preffix, scanned);
            }
            #endregion
        }
        #endregion

        #region Object overrides
		/// <summary>
		/// The legacy form prints only the software number. Otherwise each field is zero-padded to
		/// its fixed width, with the separators ReadSeparator expects.
		/// </summary>
		public override string ToString()
		{
            if (this.Product == 0 &&
                this.Hardware == 0)
                return this.Software.ToString();

			return String.Format("{0:D3}{6}{1:D2}{5}{2:D3}{6}{3:D2}{5}{4:D4}",
				this.Product, this.Hardware,
				this.Software, this.Revision, this.Modification,
				SIGN_SEPARATOR_P, SIGN_SEPARATOR_V);
		}

		public override bool Equals(object obj)
		{
			VersionInfo version = obj as VersionInfo;
			if (version == null)
				return false;

			return this.Product == version.Product &&
				this.Hardware == version.Hardware &&
				this.Software == version.Software &&
				this.Revision == version.Revision &&
				this.Modification == version.Modification;
		}

		/// <summary>
		/// XOR of the same five fields Equals compares, so equal versions hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return Product.GetHashCode() ^ Hardware.GetHashCode() ^
				Software.GetHashCode() ^ Revision.GetHashCode() ^
				Modification.GetHashCode();
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Takes the whole digit run at end, so a run longer than maxRanks fails rather than being
        /// cut; product "0012" is rejected. At most four digits are ever parsed, so Int32.Parse
        /// cannot overflow here.
        /// </summary>
        private static int? ReadInt(ref int end, int minRanks, int maxRanks,
            Limit<int> limit, string text)
        {
            // выход за пределы строки
            if (end >= text.Length)
                return null;

            // читает группу цифр
            IntRange range = StringHelper.CharsetRange(text, StringHelper.CHARSET_DIGITS, end);
            if (range == null || range.Left != end)
                return null;

            // проверка количества цифр
            if (range.Size < minRanks || range.Size > maxRanks)
                return null;

            // парсинг, с квотированием
            int value = Int32.Parse(text.Substring(range.Left, range.Size));
            if (!limit.IsPassed(value))
                return null;

            // вывод
            end = range.Right;
            return value;
        }

        /// <summary>
        /// Consumes exactly one expected character and advances end past it.
        /// </summary>
        private static bool ReadSeparator(ref int end, char value, string text)
        {
            if (end >= text.Length)
                return false;

            if (text[end] != value)
                return false;

            end++;
            return true;
        }
        #endregion
    }
}
