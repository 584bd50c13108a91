using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Obbelix.Helpers
{
    public static class ResourceHelper
    {
        #region Methods
        /// <summary>
        /// Throws InvalidOperationException when no resource name, or more than one, ends with
        /// suffixName, so the suffix must be unique in the assembly.
        /// </summary>
        public static Stream GetEmbeddedStream(string suffixName,
            Assembly assembly = null)
        {
            // информация о сборке, вызвавшую метод
            assembly = assembly ?? Assembly.GetCallingAssembly();

            // из имён всех ресурсов получаем конкретное
            string fullName = assembly.GetManifestResourceNames()
                .Single(str => str.EndsWith(suffixName));

            // загружаем ресурс
            return assembly.GetManifestResourceStream(fullName);
        }
        #endregion
    }
}
