using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Obbelix.Helpers.Model.Interactions;
namespace Obbelix.Wpf.Model.Interactions {
	using static InteractionActionTreeModel;
	/// <summary>
	/// Преобразует список интерфейсов действий в дерево узлов
	/// </summary>
	public sealed class InteractionActionTreeModel {
		/// <summary>
		/// Представляет корень дерева
		/// </summary>
		private readonly Root root;
		/// <summary>
		/// Создает модель дерева
		/// </summary>
		public InteractionActionTreeModel() {
			// The root's list is observable so that a bound view sees the changes made by Rebuild.
			Root root = new(new ObservableCollection<Node>());
			this.root = root;
		}
		/// <summary>
		/// Перечисление сыновних узлов умалчиваемого узла
		/// </summary>
		public IEnumerable<Node> Childs => root.Childs;
		/// <summary>
		/// Перестраивает дерево по интерфейсу
		/// </summary>
		/// <param name="actions">интерфейс действия</param>
		public void Rebuild(IEnumerable<IInteractionAction> actions) {
			// Groups are shared by reference across all actions. Two actions with the same group
			// object end up under one node.
			Dictionary<IInteractionActionAppearance, Node> cache = new();
			// The tree is built in a plain list first, and the observable list is refreshed only
			// at the end.
			Root root = new(new List<Node>());
			foreach (var action in actions) {
				Root parent = root;
				foreach (var group in action.NestedGroups) {
					if (!cache.TryGetValue(group, out Node? node)) {
						// A new group node is attached to the current parent and becomes the
						// parent for the next nesting level.
						node = new(group, parent);
						parent = node;
						cache.Add(group, node);
					} else {
						parent = node;
					}
				}
				// The node adds itself to parent in its constructor, so there is nothing to keep
				// here.
				new Node(action, parent);
			}
			// The shown children are cleared and refilled in build order, so the bound collection
			// object stays the same.
			this.root.Childs.Clear();
			foreach (var node in root.Childs) this.root.Childs.Add(node);
		}
		/// <summary>
		/// Начальный или обычный узел дерева
		/// </summary>
		public class Root {
			public Root(IList<Node> childs) {
				// A null list is rejected, because nodes add themselves to their parent's Childs.
				if (childs is null) throw new ArgumentNullException(nameof(childs));
				Childs = childs;
			}
			/// <summary>
			/// Сыновние узлы
			/// </summary>
			public IList<Node> Childs { get; private set; }
		}
		/// <summary>
		/// Узел дерева, который не является корнем
		/// </summary>
		public sealed class Node: Root {
			/// <summary>
			/// Представляет пустой список узлов
			/// </summary>
			private static readonly IList<Node> emptyNodes = new Node[]{ };
			/// <summary>
			/// Создает узел дерева
			/// </summary>
			/// <param name="apperance">представление узла</param>
			/// <param name="parent">родительский узел</param>
			/// <param name="nodes">вложенные узлы</param>
			private Node(IInteractionActionAppearance apperance, Root parent, IList<Node> nodes): base(nodes) {
				if (parent is null) throw new ArgumentNullException(nameof(parent));
				if (apperance is null) throw new ArgumentNullException(nameof(apperance));
				var parentChilds = parent.Childs;
				// When BreakGroup differs from the previous sibling's, a null entry is put in
				// between as a group separator.
				if (parentChilds.Count > 0) {
					object? breakNew = apperance.BreakGroup;
					object? breakLast = parentChilds.Last().Apperance.BreakGroup;
					if (!Equals(breakNew, breakLast)) parentChilds.Add(null!);
				}
				Parent = parent;
				Apperance = apperance;
				// The node adds itself to its parent last, after the separator check, so the
				// separator comes before it.
				Parent.Childs.Add(this);
			}
			/// <summary>
			/// Создает узел дерева, способный содержать вложенные узлы, представляет узел группы
			/// </summary>
			/// <param name="apperance">представление узла ветви</param>
			/// <param name="parent">родительский узел</param>
			internal Node(IInteractionActionAppearance apperance, Root parent): this(apperance, parent, new List<Node>()) { }
			/// <summary>
			/// Создает узел дерева с представлением, представляет узел элемента
			/// </summary>
			/// <param name="action">действия</param>
			/// <param name="parent">родительский узел</param>
			internal Node(IInteractionAction action, Root parent): this(action.Appearance, parent, emptyNodes) {
				Command = action.Command;
			}
			/// <summary>
			/// Представление узла
			/// </summary>
			public IInteractionActionAppearance Apperance { get; private set; }
			/// <summary>
			/// Родительский узел
			/// </summary>
			internal Root Parent { get; private set; }
			/// <summary>
			/// Команда выполнения действия
			/// </summary>
			public ICommand? Command { get; private set; }
		}
	}
}
