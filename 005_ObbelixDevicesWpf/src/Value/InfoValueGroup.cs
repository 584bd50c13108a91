/*
 * A single-instance value group marked as suitable for the current view.
 */
namespace Obbelix.Devices.Wpf.Value
{
    [NiceForCurrentView]
    public sealed class InfoValueGroup : ValueGroup
    {
        public static readonly ValueGroup Default = new InfoValueGroup();
        private InfoValueGroup() { }
    }
}
