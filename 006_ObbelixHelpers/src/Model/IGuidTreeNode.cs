using System;

namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Tree node identified by a GUID.
	/// </summary>
	public interface IGuidTreeNode<out T> : ITreeNode<T> where T : IGuidTreeNode<T>
	{
		Guid Id { get; }
	}
}
