/*
 * Helpers for trees whose nodes are of their own node type: a shared empty child list per type, a
 * depth-first search that returns the first match or default, and the chain of ancestors.
 */
using System.Collections.Generic;

namespace Obbelix.Helpers.Model
{
  public static class TreeNodeHelper<T>
  {
    public static readonly IList<T> EmptyChilds = new T[0];
  }

  public static class TreeNodeHelper
  {
    public static T Find<T>(this ITreeNode<T> node, System.Func<T, bool> comparer)
      where T : ITreeNode<T>
    {
      T s = (T)node;
      if (comparer(s))
        return s;
      else
      {
        foreach (var child in s.Childs)
        {
          var findedChild = Find(child, comparer);
          if (findedChild != null)
            return findedChild;
        }
        return default(T);
      }
    }

    public static List<T> GetParents<T>(this ITreeNode<T> node)
      where T : ITreeNode<T>
    {
      var result = new List<T>();
      var current = node.Parent;
      while (current != null)
      {
        result.Add(current);
        current = current.Parent;
      }
      // Ancestors were collected upward, so reversing puts the root first. Example: for R > A > B,
      // GetParents(B) gives [R, A].
      result.Reverse();
      return result;
    }
  }
}
