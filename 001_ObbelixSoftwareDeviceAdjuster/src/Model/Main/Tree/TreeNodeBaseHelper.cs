/*
 * Manages selection and focus in the object tree, whose selected-node list lives on
 * App.Model.Window.ObjectTree. A node is mapped to its tree view item by taking the first
 * TreeViewExItem that VisualHelper.GetRoots returns for the node's Content. SelectNew combines
 * clearing, adding and focusing, and BeginEdit starts in-place editing on a node's item.
 */
namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree {
    static class TreeNodeBaseHelper {
        public static System.Collections.Generic.IList<ITreeNodeBase> SelectedNodes => App.Model.Window.ObjectTree.SelectedNodes;

        public static void SelectAdd(params ITreeNodeBase[] nodes) {
            foreach( ITreeNodeBase node in nodes )
                Obbelix.Helpers.DataHelper.AddSafe(SelectedNodes, node);
        }

        public static void SelectNew(params ITreeNodeBase[] nodes) {
            // Focus is cleared from the items of the old selection while the list still holds
            // them, because after DeselectAll there is nothing left to iterate.
            foreach( ITreeNodeBase node in SelectedNodes ) {
                tainicom.TreeViewEx.TreeViewExItem container = FindContainer(node);
                if( container != null )
                    Obbelix.Wpf.Helpers.FocusControl.ClearFocus(container);
            }

            DeselectAll();
            SelectAdd(nodes);

            // An empty argument list gives null here, so only the old selection is cleared and no
            // focus is set.
            var first = System.Linq.Enumerable.FirstOrDefault(nodes);

            if( first == null )
                return;

            // The callback returns false while no item exists for the first node, and true once
            // focus is set on it.
            Obbelix.Wpf.Helpers.AppHelper.PoolCall(() => {
                tainicom.TreeViewEx.TreeViewExItem container = FindContainer(first);

                if( container == null )
                    return false;

                Obbelix.Wpf.Helpers.FocusControl.SetFocus(container);

                return true;
            });
        }

        public static void DeselectAll() {
            SelectedNodes.Clear();
        }

        public static void Deselect(params ITreeNodeBase[] nodes) {
            foreach( ITreeNodeBase node in nodes )
                SelectedNodes.Remove(node);
        }

        static tainicom.TreeViewEx.TreeViewExItem FindContainer(ITreeNodeBase node) {
            // Content that is not a DependencyObject gives null here.
            System.Windows.DependencyObject content = node.Content as System.Windows.DependencyObject;

            return System.Linq.Enumerable.FirstOrDefault(Obbelix.Wpf.Helpers.VisualHelper.GetRoots<tainicom.TreeViewEx.TreeViewExItem>(content));
        }

        public static bool BeginEdit(ITreeNodeEditable node) {
            tainicom.TreeViewEx.TreeViewExItem container = FindContainer(node);

            // Returns false when the node has no item, and otherwise whatever StartEditing
            // returns.
            if( container == null )
                return false;

            return container.StartEditing();
        }
    }
}
