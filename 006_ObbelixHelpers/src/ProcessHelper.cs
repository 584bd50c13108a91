using System;
using System.IO;
using System.Reflection;

namespace Obbelix.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Path of the running program's executable.
        /// </summary>
        public static string ImageFilePath => Environment.ProcessPath;

        public static string ImageDirectoryPath => Path.GetDirectoryName(ImageFilePath);

        /// <summary>
        /// Name of the program used for its folders: the entry assembly name, or the executable
        /// name without extension.
        /// </summary>
        public static string DefaultApplicationTechName =>
            Assembly.GetEntryAssembly()?.GetName().Name ?? Path.GetFileNameWithoutExtension(ImageFilePath);
    }
}
