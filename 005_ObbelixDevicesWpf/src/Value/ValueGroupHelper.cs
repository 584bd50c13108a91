/*
 * Tells whether a value group's runtime class carries the current-view or config-view marker
 * attribute, using the GetAttribute extension. A missing attribute gives false.
 */
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Value
{
    public static class ValueGroupHelper
    {
        public static bool IsNiceForCurrentView(this ValueGroup group)
        {
            return group.GetType().GetAttribute<NiceForCurrentViewAttribute>() != null;
        }
        public static bool IsNiceForConfigView(this ValueGroup group)
        {
            return group.GetType().GetAttribute<NiceForConfigViewAttribute>() != null;
        }
    }
}
