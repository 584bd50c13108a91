/*
 * Selection node for a parameter group that holds its parameter and sub-group panels. IsSilver
 * alternates with nesting depth: a root is false, its child groups true, their children false.
 * Childs lists the selection models of all parameters first, then all groups.
 */
using Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.View.Internal;

namespace Obbelix.Devices.Wpf.View.Config.Models
{
    public sealed class SelectionNodeGroupModel : SelectionGroupModel
    {
        internal SelectionNodeGroupModel(
            SelectionNodeGroupModel group = null)
            : base (group)
        {
            if (group != null)
            {
                // Flips the parent's shade at each level.
                IsSilver = !group.IsSilver;
            }
        }

        public bool IsSilver { get; }
        public IList<ParameterPanelModel> Params { get; } = new List<ParameterPanelModel>();
        public IList<GroupPanelModel> Groups { get; } = new List<GroupPanelModel>();

        protected override IEnumerable<SelectionModel> Childs
        {
            // The cast to the common base lets both lists be joined into one sequence.
            get { return Params.Cast<BasePanelModel>().Concat(Groups).Select(c => c.Selection); }
        }
    }
}
