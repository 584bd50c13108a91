/*
 * Keeps each child's Parent in step with its container's Childs collection. ChildsTracking
 * subscribes to the collection's change notifications, attaches added children and detaches
 * removed ones. It throws InvalidOperationException when the parent relation does not match.
 * Childs must implement INotifyCollectionChanged, otherwise the cast throws.
 */
using System;
using System.Collections.Specialized;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree {
	/// <summary>
	/// Вспомогательный класс для узлов-контейнеров.
	/// </summary>
	internal static class TreeNodeContainerHelper {
		public static void ChildsTracking(this ITreeNodeContainer parent) {
			INotifyCollectionChanged test = (INotifyCollectionChanged)parent.Childs;
			test.CollectionChanged += (s, e) => {
				switch (e.Action) {
					case NotifyCollectionChangedAction.Add:
						// Every added item must be an ITreeNodeMovable with no parent that accepts
						// this container. A node moving between containers has to be removed from
						// the old one first.
						foreach (ITreeNodeMovable child in e.NewItems) {
							if (child.Parent != null) throw new InvalidOperationException("already parented child");
							if (!child.IsCanParentChange(parent)) throw new InvalidOperationException("invalid parent");
							child.ParentChanged(parent);
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						foreach (ITreeNodeMovable child in e.OldItems) {
							// A removed child must point to this container before its Parent is
							// cleared.
							if (child.Parent != parent) throw new InvalidOperationException("not our child");
							child.ParentChanged(null);
						}
						break;
					// Replace, Move and Reset leave every child's Parent unchanged.
					case NotifyCollectionChangedAction.Replace:
						break;
					case NotifyCollectionChangedAction.Move:
						break;
					case NotifyCollectionChangedAction.Reset:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			};
		}
	}
}
