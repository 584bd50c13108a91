/*
 * A single-instance value group marked as suitable for both the configuration view and the current
 * view.
 */
namespace Obbelix.Devices.Wpf.Value
{
    [NiceForConfigView]
    [NiceForCurrentView]
    public sealed class SharedValueGroup : ValueGroup
    {
        public static readonly ValueGroup Default = new SharedValueGroup();
        private SharedValueGroup() { }
    }
}
