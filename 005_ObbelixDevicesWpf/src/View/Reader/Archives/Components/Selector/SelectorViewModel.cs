/*
 * Builds a checkbox tree of parameter groups and parameters from parameter kinds, lists the
 * archive types those kinds cover, and tracks which parameters are checked. Checked leaves feed
 * SelectedParameters through their SelectionChanged events. Choosing an archive type unchecks the
 * tree, flags each parameter that has no kind for that type as unsupported, and then raises
 * ArchiveTypeChanged. The constructor builds the tree before setting the type, so the clearing and
 * filtering act on real nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector.Components;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector
{
    internal class SelectorViewModel : BaseViewModel
    {
        public SelectorViewModel(IList<ParamKindInfo> parametersKinds)
        {
            this.ParametersKinds = parametersKinds;

            CreateSelectableParameters(parametersKinds);
            // Cast throws if any kind's ValueKind is not an ArchiveValueKind, so every kind given
            // here must be an archive kind.
            var archiveKinds = parametersKinds.Select(kind => kind.ValueKind).Cast<ArchiveValueKind>().Distinct();
            // This is a deferred query, evaluated again on each enumeration.
            AvailableArchiveTypes = archiveKinds.Select(kind => kind.Type);

            // With no kinds this is the default value, and the setter still runs its clearing and
            // filtering.
            SelectedArchiveType = AvailableArchiveTypes.FirstOrDefault();

            // The wrapper shares the backing collection, so it reflects every later add and
            // remove.
            SelectedParameters = new ReadOnlyObservableCollection<ParamDataInfo>(selectedParameters);
        }

        public delegate void ArchiveTypeChangedHandler(ArchiveType archiveType);
        public event ArchiveTypeChangedHandler ArchiveTypeChanged;

        public IList<ParamKindInfo> ParametersKinds { get; }

        public ReadOnlyObservableCollection<ParamDataInfo> SelectedParameters { get; }
        /// <summary>
        /// The root has no group info and no name; each top-level group and parameter hangs under
        /// it.
        /// </summary>
        public SelectableGroup RootTreeViewGroup { get; } = new SelectableGroup(null);

        public IEnumerable<ArchiveType> AvailableArchiveTypes { get; }

        /// <summary>
        /// True while a type change clears the tree: what it removes was not unchecked by the user.
        /// </summary>
        public bool IsArchiveTypeChanging { get; private set; }

        private ArchiveType selectedArchiveType;
        private ObservableCollection<ParamDataInfo> selectedParameters = new ObservableCollection<ParamDataInfo>();

        public ArchiveType SelectedArchiveType
        {
            get => selectedArchiveType;
            set
            {
                // The steps below run even when the same type is assigned again.
                Set(ref selectedArchiveType, value);
                IsArchiveTypeChanging = true;
                // The clearing uses the support flags of the previous type, because filtering runs
                // only afterwards.
                RootTreeViewGroup.IsSelected = false;
                IsArchiveTypeChanging = false;
                FilterParametersByArchiveType(value);

                ArchiveTypeChanged?.Invoke(value);
            }
        }
        /// <summary>
        /// Several kinds can share one parameter, so Distinct gives each parameter a single leaf.
        /// Each parameter's parents are walked in the order GetParents returns them, each nested
        /// under the previous one. The cache makes shared groups appear once: two parameters in
        /// group G end up as two leaves under one node for G.
        /// </summary>
        private void CreateSelectableParameters(IList<ParamKindInfo> parametersKinds)
        {

            var parameters = parametersKinds.Select(kind => kind.Parent).Distinct();

            RootTreeViewGroup.SelectableChilds.Clear();

            Dictionary<ParamGroupInfo, SelectableGroup> groupCache = new Dictionary<ParamGroupInfo, SelectableGroup>();
            foreach (var parameter in parameters)
            {

                SelectableGroup parentGroup = RootTreeViewGroup;
                foreach (var parentItem in parameter.GetParents<ParamBaseInfo>().Cast<ParamGroupInfo>())
                {
                    if (!groupCache.TryGetValue(parentItem, out SelectableGroup group))
                    {
                        group = new SelectableGroup(parentItem, parentGroup);

                        parentGroup.SelectableChilds.Add(group);
                        groupCache.Add(parentItem, group);
                    }
                    parentGroup = group;
                }

                var visualParams = new SelectableParameter(parameter, parentGroup);
                // Only leaves are subscribed; group selection changes are not tracked here.
                visualParams.SelectionChanged += SelectableParameter_SelectionChanged;

                parentGroup.SelectableChilds.Add(visualParams);
            }

            // The root instance stays the same, so bindings are told explicitly to re-read its
            // children.
            OnPropertyChanged(nameof(RootTreeViewGroup));
        }

        private void SelectableParameter_SelectionChanged(SelectableItem item)
        {

            if (!(item is SelectableParameter selectableParameter))
            {
                return;
            }

            // Both false and null remove the parameter. The event fires only on a real change, so
            // a parameter is added once per check.
            if (selectableParameter.IsSelected == true)
            {
                selectedParameters.Add(selectableParameter.Parameter);
            }
            else
            {
                selectedParameters.Remove(selectableParameter.Parameter);
            }
        }

        public void FilterParametersByArchiveType(ArchiveType archive)
        {
            // If the type has no entry, valueKind stays at its default and every kind is compared
            // against that default.
            ArchiveValueKind.All.TryGetValue(archive, out var valueKind);
            // This is deferred, so each Contains call below scans ParametersKinds again.
            var availableParameters = ParametersKinds.Where(p => p.ValueKind == valueKind)
                                                     .Select(info => info.Parent);

            void SetNotSupportedFlag(SelectableGroup group)
            {
                foreach (var item in group.SelectableChilds)
                {
                    if (item is SelectableGroup subGroup)
                    {
                        SetNotSupportedFlag(subGroup);
                    }
                    else
                    {
                        // Every non-group child is a SelectableParameter, because
                        // CreateSelectableParameters creates only those two kinds of node.
                        var param = (SelectableParameter)item;
                        // Setting the flag makes each ancestor group recompute whether it is
                        // unsupported.
                        param.IsNotSupportedWithSelectedArchiveType = !availableParameters.Contains(param.Parameter);
                    }
                }
            }

            SetNotSupportedFlag(RootTreeViewGroup);
        }
    }
}
