using System.IO;

namespace Obbelix.Helpers
{
    public static class PathHelper
    {
        /// <summary>
        /// Program settings file, in the actual storage folder beside the object tree.
        /// </summary>
        public static string DefaultSettingsFilePath => Path.Combine(CloudStorage.Default.Actual.DirectoryPath, ".settings");
    }
}
