/*
 * Lists highlighting modes with display descriptions; None means highlighting is off, and the enum
 * is internal since it has no access modifier.
 */
using System.ComponentModel;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.SingleDevice
{
    enum HighlightMode
    {
        [Description("Отключено")]
        None,

        [Description("По строкам")]
        Row,

        [Description("Отношение")]
        Ratio,

        [Description("Изменение")]
        Change
    }
}
