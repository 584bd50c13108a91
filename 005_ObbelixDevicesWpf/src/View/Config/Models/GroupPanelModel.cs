/*
 * Panel model for a parameter group. It builds its own SelectionNodeGroupModel under the parent
 * group and exposes that type through Selection.
 */
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Internal;

namespace Obbelix.Devices.Wpf.View.Config.Models
{
    public sealed class GroupPanelModel : BasePanelModel
    {
        internal GroupPanelModel(ParamGroupInfo info, SelectionNodeGroupModel group = null) 
            : base (info, new SelectionNodeGroupModel(group))
        {
        }

        /// <summary>
        /// The cast always succeeds because the constructor passes a SelectionNodeGroupModel to the
        /// base.
        /// </summary>
        public new SelectionNodeGroupModel Selection { get { return (SelectionNodeGroupModel)base.Selection; } }
    }
}
