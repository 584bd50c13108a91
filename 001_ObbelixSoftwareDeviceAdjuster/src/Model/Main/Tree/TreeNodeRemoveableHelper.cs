namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree {
	/// <summary>
	/// Вспомогательный класс для объектов, которые могут уничтожаться сами при удалении их первоисточника.
	/// </summary>
	internal static class TreeNodeRemoveableHelper {
		/// <summary>
		/// Вызывается для стандартноного алгоритма удаления себя
		/// </summary>
		public static bool RemoveDefault(this ITreeNodeRemoveable node) {
			// The cast throws if the parent is not a container. A root node returns false here.
			var parent = (ITreeNodeContainer)node.Parent;
			if (parent == null) return false;
			parent.Childs.Remove(node);
			// Done after removal so the detached node does not remain in the selection.
			TreeNodeBaseHelper.Deselect(node);
			return true;
		}
	}
}
