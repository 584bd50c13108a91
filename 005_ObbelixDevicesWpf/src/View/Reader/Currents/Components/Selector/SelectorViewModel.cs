/*
 * Builds the selection tree by nesting each parameter under the groups in its parent chain, below
 * a root with no group info. It keeps a flat list of the checked parameters. Each leaf's
 * SelectionChanged adds or removes its parameter. Checking a group cascades down to the leaves, so
 * the list fills through the same handler.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector.Components;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Reader.Currents.Components.Selector
{
    internal class SelectorViewModel : BaseViewModel
    {
        public IList<ParamDataInfo> Parameters { get; }

        public SelectorViewModel(IList<ParamDataInfo> parameters)
        {
            CreateSelectableParameters(parameters);

            SelectedParameters = new ReadOnlyObservableCollection<ParamDataInfo>(_selectedParameters);
        }
        private ObservableCollection<ParamDataInfo> _selectedParameters = new ObservableCollection<ParamDataInfo>();
        public ReadOnlyObservableCollection<ParamDataInfo> SelectedParameters { get; }

        /// <summary>
        /// The root has no ParamGroupInfo and a null name; it only holds the top-level nodes.
        /// </summary>
        public SelectableGroup RootTreeViewGroup { get; } = new SelectableGroup(null, null);

        private void SelectableParameter_SelectionChanged(SelectableItem item)
        {
            // Only leaves are subscribed, so this check skips any other sender.
            if (!(item is SelectableParameter parameterItem))
                return;

            // Null and false both remove the parameter; removing one that is not in the list does
            // nothing.
            if (parameterItem.IsSelected == true)
                _selectedParameters.Add(parameterItem.Parameter);
            else
                _selectedParameters.Remove(parameterItem.Parameter);
        }

        protected void CreateSelectableParameters(IEnumerable<ParamDataInfo> parameters)
        {
            RootTreeViewGroup.SelectableChilds.Clear();
            SelectableGroup parentGroup;

            // Maps each ParamGroupInfo to a single tree node, so parameters that share a group
            // share its node.
            Dictionary<ParamGroupInfo, SelectableGroup> groups = new Dictionary<ParamGroupInfo, SelectableGroup>();

            foreach (ParamDataInfo parameter in parameters)
            {
                parentGroup = RootTreeViewGroup;
                // Groups nest in the order GetParents returns them. Parents [A, B] give
                // root→A→B→parameter; a later parameter with [A, C] reuses A and adds C under it.
                // A parent that is not a ParamGroupInfo makes Cast throw.
                foreach (ParamGroupInfo group in parameter.GetParents().Cast<ParamGroupInfo>())
                {
                    if (!groups.TryGetValue(group, out var currentSelectableGroup))
                    {
                        currentSelectableGroup = new SelectableGroup(group, parentGroup);
                        parentGroup.SelectableChilds.Add(currentSelectableGroup);
                        groups.Add(group, currentSelectableGroup);
                    }
                    parentGroup = currentSelectableGroup;
                }
                var selectableParames = new SelectableParameter(parameter, parentGroup);
                // The subscription is made after construction, so the constructor's initial false
                // never reaches the handler.
                selectableParames.SelectionChanged += SelectableParameter_SelectionChanged;
                parentGroup.SelectableChilds.Add(selectableParames);
            }
            // The root object itself does not change, so this notification is what makes bindings
            // reload the rebuilt children.
            OnPropertyChanged(nameof(RootTreeViewGroup));
        }
    }
}
