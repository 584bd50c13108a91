/*
 * A named folder node in the device tree. It is stored as a Group element with a Caption attribute
 * and shown through its own GroupNodeView. It can move only under container nodes, and it sorts by
 * node priority and then by caption.
 */
using System;
using System.Xml.Serialization;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes;
using tainicom.TreeViewEx;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    [XmlRoot("Group")]
    internal sealed class GroupTreeNodeModel : ContainerTreeNodeModel, ITreeNodeRemoveable, ITreeNodeMovable, IRemoveableDataContext, ITreeNodeEditable, ITreeNodeSortable, IComparable<ITreeNodeSortable>
    {
        /// <summary>
        /// Default caption for a newly created group; the setter keeps it when given a blank value.
        /// </summary>
        private string caption = "Новая группа";
        private readonly GroupNodeView view = new GroupNodeView();
        private ContainerTreeNodeModel parent;

        #region Interface: IXmlStorageObject

        [XmlAttribute("Caption")]
        public string Caption
        {
            get { return caption; }
            set
            {
                // The value is trimmed first, so "  A  " becomes "A"; null, empty or
                // whitespace-only input is ignored, so the caption is never blank.
                value = (value ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(value)) return;
                if (caption == value) return;
                caption = value;
                DoPropertyChanged("Caption");
            }
        }

        #endregion

        #region Interface: ITreeNodeBase

        public override object Content { get { return view; } }
        public override string IconKey { get { return "Application.Common.Folder"; } }

        public override ITreeNodeBase Parent
        {
            get { return parent; }
        }

        public override string ToString()
        {
            return $"Group \"{Caption}\"";
        }

        #endregion

        #region Interaction: IRemoveableDataContext

        bool IRemoveableDataContext.RemoveRequest()
        {
            return TreeNodeRemoveableHelper.RemoveDefault(this);
        }

        #endregion

        #region Interface: ITreeNodeMovable

        void ITreeNodeMovable.ParentChanged(ITreeNodeContainer newParent)
        {
            // parent stays null until this is called; the cast relies on IsCanParentChange having
            // accepted only container nodes.
            parent = (ContainerTreeNodeModel)newParent;
        }

        bool ITreeNodeMovable.IsCanParentChange(ITreeNodeContainer newParent)
        {
            return newParent is ContainerTreeNodeModel;
        }

        #endregion

        #region Interface: ITreeNodeSortable

        TreeNodePriority ITreeNodeSortable.Priority
        {
            get { return TreeNodePriority.Group; }
        }

        int IComparable<ITreeNodeSortable>.CompareTo(ITreeNodeSortable other)
        {
            // Priority decides first; only nodes with equal priority reach the caption comparison,
            // and the cast assumes any node with Group priority is a GroupTreeNodeModel.
            var priority = TreeNodePriority.Group.CompareTo(other.Priority);
            if (priority != 0) return priority;
            var v = (GroupTreeNodeModel)other;
            // The invariant-culture comparison orders "Alpha" before "Beta" regardless of the
            // user's locale.
            return string.Compare(Caption, v.Caption, StringComparison.InvariantCulture);
        }

        #endregion
    }
}
