/*
 * Holds the parameter list an archive reader works with and builds the selector tree from that
 * same list in the constructor. Re-checking remembered parameters walks the selector tree from its
 * root group down through every nested group.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Reader.Common;
using Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector;


namespace Obbelix.Devices.Wpf.View.Reader.Archives {
    abstract class BaseArchiveReader : BaseReaderViewModel {
        public BaseArchiveReader(IList<ParamKindInfo> paramSet) {
            // The null check runs before the selector is built from the same list.
            if (paramSet == null) { throw new ArgumentNullException("paramSet"); }

            ParamSet = paramSet;
            Selector = new SelectorViewModel(paramSet);
        }

        /// <summary>
        /// Checks every parameter the chosen archive type supports except those the user unchecked
        /// before; called once the table follows the selection.
        /// </summary>
        protected void SelectRememberedParameters()
        {
            void select(Components.Selector.Components.SelectableGroup group)
            {
                // The loop runs over a copy of the children, so it keeps going even if the child
                // collection changes while items are being checked.
                foreach (var item in System.Linq.Enumerable.ToList(group.SelectableChilds))
                {
                    // Groups are recursed into; parameters that are unsupported or were unchecked
                    // by the user are left as they are, not unchecked.
                    if (item is Components.Selector.Components.SelectableGroup subGroup)
                        select(subGroup);
                    else if (item is Components.Selector.Components.SelectableParameter parameter && !parameter.IsNotSupportedWithSelectedArchiveType && !ArchiveReaderCommon.DeselectedParams.Contains(parameter.Parameter.Id))
                        parameter.IsSelected = true;
                }
            }
            select(Selector.RootTreeViewGroup);
        }

        public IList<ParamKindInfo> ParamSet { get; }
        public SelectorViewModel Selector { get; }
    }
}
