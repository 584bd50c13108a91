/*
 * A single-instance value group marked as suitable for the configuration view.
 */
namespace Obbelix.Devices.Wpf.Value
{
    [NiceForConfigView]
    public sealed class ConfigValueGroup : ValueGroup
    {
        public static readonly ValueGroup Default = new ConfigValueGroup();
        private ConfigValueGroup() { }
    }
}
