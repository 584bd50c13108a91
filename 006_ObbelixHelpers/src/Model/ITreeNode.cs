/*
 * Declares a self-typed tree node that exposes its parent and its children of the same type.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
	public interface ITreeNode<out T> where T : ITreeNode<T>
	{
		T Parent { get; }
		IEnumerable<T> Childs { get; }
	}
}
