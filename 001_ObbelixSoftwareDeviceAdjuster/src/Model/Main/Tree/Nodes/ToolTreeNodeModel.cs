using System;
using System.Collections.Generic;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.Model.Main.Tree;
using Obbelix.Software.DeviceAdjuster.View.Main.Tree.Nodes;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    /// <summary>
    /// Представляет узел дерева, который содержит инструмент или группу инструментов.
    /// </summary>
    internal abstract class ToolTreeNodeModel : BaseViewModel, ITreeNodeBase
    {
        /// <summary>
        /// Возвращает имя инструмента.
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// Возвращает дочерние узлы инструментов.
        /// </summary>
        public abstract IEnumerable<ToolTreeNodeModel> Childs { get; }
        /// <summary>
        /// Возвращает источник действий узла.
        /// </summary>
        public abstract IEnumerable<IInteractionFactory> Factories { get; }
        /// <summary>
        /// Возвращает родительский узел.
        /// </summary>
        public ToolTreeNodeModel Parent
        {
            // Assigned only through SetParent, so a child can be attached to its parent from a
            // derived group class without a public setter.
            get;
            private set;
        } = null;
        /// <summary>
        /// Возвращает содержимое узла.
        /// </summary>
        public abstract object Content { get; }
        /// <summary>
        /// Возвращает ключ иконки инструмента.
        /// </summary>
        public abstract string IconKey { get; }
        private bool isImportant = false;
        /// <summary>
        /// Получает или задаёт значение, указывающее, что данный узел является важным.
        /// </summary>
        public bool IsImportant
        {
            get
            {
                return isImportant;
            }
            set
            {
                // Setting the current value again raises no change notification.
                if (isImportant == value)
                    return;
                isImportant = value;
                DoPropertyChanged(nameof(IsImportant));
            }
        }
        /// <summary>
        /// Устанавливает родительский узел.
        /// </summary>
        /// <param name="target">Узел, который необходимо проинциализировать.</param>
        /// <param name="parent">Родительский узел.</param>
        protected static void SetParent(ToolTreeNodeModel target, ToolTreeNodeModel parent)
        {
            target.Parent = parent;
        }

        ITreeNodeBase ITreeNode<ITreeNodeBase>.Parent
        {
            get { return Parent; }
        }

        IEnumerable<ITreeNodeBase> ITreeNode<ITreeNodeBase>.Childs
        {
            get { return Childs; }
        }
    }

    /// <summary>
    /// Представляет узел дерева, содержит группу инструментов.
    /// </summary>
    internal sealed class ToolGroupTreeNodeModel : ToolTreeNodeModel
    {
        private readonly string name;
        private readonly string iconKey;
        private readonly ToolTreeNodeModel[] childs;
        private readonly ToolNodeView view = new ToolNodeView();

        /// <summary>
        /// Empty name and null child array are rejected; iconKey may be null. Each child's Parent is
        /// set to this group.
        /// </summary>
        public ToolGroupTreeNodeModel(string name, string iconKey, params ToolTreeNodeModel[] childs)
        {
            // An empty name is reported as ArgumentNullException as well.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (childs == null)
                throw new ArgumentNullException("childs");
            this.name = name;
            // The array is kept by reference, so later changes to the caller's array show in
            // Childs.
            this.childs = childs;
            this.iconKey = iconKey;
            foreach (var child in childs)
                SetParent(child, this);
        }

        public override string Name
        {
            get { return name; }
        }
        public override object Content
        {
            get
            {
                return view;
            }
        }
        public override string IconKey
        {
            get { return iconKey; }
        }
        public override IEnumerable<IInteractionFactory> Factories
        {
            // Groups offer no actions of their own.
            get { return InteractionSourceHelper.EmptyInteractions; }
        }

        public override IEnumerable<ToolTreeNodeModel> Childs
        {
            get { return childs; }
        }
    }
}
