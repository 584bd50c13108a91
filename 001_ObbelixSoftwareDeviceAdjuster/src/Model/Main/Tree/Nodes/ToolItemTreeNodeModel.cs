/*
 * Builds tree nodes for visual tools, mirroring a tool's child tools as nested
 * DefaultToolTreeNodeModel nodes and exposing the tool's name, icon and actions. Child nodes are
 * built recursively, since each child's base constructor repeats the same process. The node then
 * follows the tool's observable child collection to keep its node list in step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Software.DeviceAdjuster.Model.Main.Tree;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    /// <summary>
    /// Представляет узел дерева, который содержит конкретный инструмент.
    /// </summary>
    internal abstract class ToolItemTreeNodeModel : ToolTreeNodeModel
    {
        /// <summary>
        /// Возвращает инструмент.
        /// </summary>
        public IVisualTool Tool { get; private set; }
        public sealed override string Name
        {
            get { return Tool.Header.Content.ToString(); }
        }
        public sealed override string IconKey
        {
            get { return Tool.Header.IconKey; }
        }
        public sealed override IEnumerable<IInteractionFactory> Factories
        {
            get
            {
                // Each tool action is proxied so that it receives the node's Tool instead of the
                // node.
                foreach (IInteractionFactory factory in Tool.InteractionSource.Factories)
                    yield return new InteractionFactoryProxy<ToolItemTreeNodeModel>(factory, model => model.Tool);
            }
        }
        /// <summary>
        /// Raises collection change notifications for each add and each clear.
        /// </summary>
        private readonly ObservableCollection<ToolTreeNodeModel> childs = new ObservableCollection<ToolTreeNodeModel>();
        /// <summary>
        /// A tool node's child tools, each in a node of its own; a plain tool is a leaf.
        /// </summary>
        public sealed override IEnumerable<ToolTreeNodeModel> Childs
        {
            get { return childs; }
        }
        protected ToolItemTreeNodeModel(IVisualTool tool)
        {
            if (tool == null)
                throw new System.ArgumentNullException("tool");
            Tool = tool;
            var node = tool as IVisualToolNode;
            // Tools that are not IVisualToolNode become leaves with an empty child list.
            if (node == null)
                return;
            AddChilds(node.Childs);
            // Child tools added later (e.g. the SD-card archives of each device) show as they come;
            // any other change rebuilds the child nodes.
            var observable = node.Childs as INotifyCollectionChanged;
            if (observable != null)
                observable.CollectionChanged += (s, e) =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        AddChilds(e.NewItems.Cast<IVisualToolNode>());
                        return;
                    }
                    // A rebuild creates new child nodes, so per-node state such as IsImportant
                    // starts again at false.
                    childs.Clear();
                    AddChilds(node.Childs);
                };
        }
        /// <summary>
        /// Parent is set before each child is added, so it is already in place when the collection
        /// raises its Add notification.
        /// </summary>
        private void AddChilds(IEnumerable<IVisualToolNode> tools)
        {
            foreach (var tool in tools)
            {
                var child = new DefaultToolTreeNodeModel(tool);
                SetParent(child, this);
                childs.Add(child);
            }
        }
    }
}

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    /// <summary>
    /// Concrete node used for every child built by AddChilds, with its own ToolNodeView per
    /// instance.
    /// </summary>
    internal sealed class DefaultToolTreeNodeModel : ToolItemTreeNodeModel
    {
        /// <summary>
        /// Представляет отображение данного узла.
        /// </summary>
        private readonly Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes.ToolNodeView view;

        public DefaultToolTreeNodeModel(IVisualTool tool)
            : base(tool)
        {
            view = new Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes.ToolNodeView();
        }

        public override object Content
        {
            get { return view; }
        }
    }
}
