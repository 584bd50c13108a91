/*
 * Keeps settings as string values in a subkey of HKEY_CURRENT_USER named by the section. Derived
 * classes go through the protected Read and Write, and the list and primitive helpers turn values
 * into text and back, so every stored value is a string. Flush is an empty hook for derived
 * classes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obbelix.Helpers
{
    public class RegistryOptions
	{
        #region Constants
        private const string LIST_INT_SEPARATOR = ",";
        #endregion

		#region Variables
		private readonly string section;
        #endregion

        #region Constructors
        public RegistryOptions(string section)
        {
            // Null, empty and whitespace sections all throw ArgumentNullException.
            if (string.IsNullOrWhiteSpace(section))
				throw new ArgumentNullException("section");

			this.section = section.Trim();
        }
        #endregion

        #region Methods
        public virtual void Flush() { }

        /// <summary>
        /// A missing section leaves key null, so GetValue throws, and a non-string value fails the
        /// cast; the catch turns both into def.
        /// </summary>
        protected string Read(string name, string def = null)
		{
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(section))
                    return (string)key.GetValue(name, def);
            }
            catch { }

			return def;
		}

        protected void Write(string name, string value)
		{
            RegistryKey key = Registry.CurrentUser.OpenSubKey(section, true) ??
				Registry.CurrentUser.CreateSubKey(section);

            key.SetValue(name, value);
			key.Close();
		}

        /// <summary>
        /// Bad entries are dropped: "3,,x,5" gives [3, 5], and an absent value gives an empty list.
        /// </summary>
        protected IList<int> ReadListInt(string name)
        {
            List<int> list = new List<int>();

            string str = this.Read(name);
            if (str == null)
                return list;

            int index;
            foreach (string value in str.Split(new string[] { LIST_INT_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
                if (Int32.TryParse(value, out index))
                    list.Add(index);

            return list;
        }

        protected void WriteListInt(string name, IList<int> list)
        {
            // A null list stores an empty string, which ReadListInt reads back as an empty list.
            this.Write(name, list == null ? String.Empty : String.Join(LIST_INT_SEPARATOR, list.ToArray()));
        }

        protected T ReadPrimitive<T>(string name, T defaultValue)
        {
            try
            {
                // The default goes to Read as invariant text, so an absent value converts back to
                // it. A stored string that does not parse ends in FormatException and also yields
                // the default.
                return (T)Convert.ChangeType(this.Read(name,
                    Convert.ToString(defaultValue, CultureInfo.InvariantCulture)),
                    typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException) { }
            catch (InvalidCastException) { }

            return defaultValue;
        }

        protected void WritePrimitive<T>(string name, T value)
        {
            this.Write(name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
