using System;
using System.Collections.Generic;
using System.IO;

namespace Obbelix.Helpers
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// The folder of the given name in the user's application data.
        /// </summary>
        public static string GetAppDataPath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), name);
        }

        /// <summary>
        /// The path itself followed by every parent folder up to the root.
        /// </summary>
        public static IEnumerable<string> SplitPaths(string path)
        {
            for (string current = path; !string.IsNullOrEmpty(current); current = Path.GetDirectoryName(current))
                yield return current;
        }

        public static void Create(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes the folder with everything in it; a missing folder is no error.
        /// </summary>
        public static void Delete(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
