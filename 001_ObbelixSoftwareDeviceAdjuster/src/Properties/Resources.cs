namespace Obbelix.Software.DeviceAdjuster.Properties
{
    /// <summary>
    /// Ресурсы программы.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Возвращает номер сборки программы (версию её сборки).
        /// </summary>
        internal static string build
        {
            get { return typeof(Resources).Assembly.GetName().Version.ToString(); }
        }
    }
}
