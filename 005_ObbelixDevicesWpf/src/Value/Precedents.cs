/*
 * Two class-only marker attributes that ValueGroupHelper checks to decide which views suit a value
 * group.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NiceForConfigViewAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NiceForCurrentViewAttribute : Attribute { }
}
