using System;

namespace Obbelix.Helpers.Model
{
    /// <summary>
    /// Вспомогательный класс для древовидных объектов имеющих GUID - идентификатор  
    /// </summary>
    public static class GuidTreeNodeHelper
    {
        /// <summary>
        /// Поиск объекта с определенным идентификатором начиная с текущего
        /// </summary>
        public static T Find<T>(this IGuidTreeNode<T> node, Guid id) where T : IGuidTreeNode<T>
        {
            // Searches this node and its descendants; the Find overload used here is not among the
            // ones shown.
            return node.Find(n=>n.Id == id);
        }
        /// <summary>
        /// Поиск объекта с определенным путем (или сип-путем - т.е. не указаные родители в пути означают что неизвестно кто они могут быть любые) начиная с текущего
        /// </summary>
        public static T Find<T>(this IGuidTreeNode<T> node, GuidTreeNodePath path) where T : IGuidTreeNode<T>
        {
            T findInternal(IGuidTreeNode<T> subNode, int depth)
            {
                // Past the last parent hash, this node must be the target itself.
                if (depth >= path.ParentHashes.Length)                
                    return subNode.Id == path.Id
                        ? (T)subNode
                        : default(T);              

                // Each level is matched only by its 16-bit hash, so different parents with equal
                // hashes are both searched.
                if (GuidTreeNodePath.GetShortGuidHash(subNode.Id) != path.ParentHashes[depth])                
                    return default(T);                

                // Depth first; the first match in child order wins.
                foreach (var child in subNode.Childs)
                {
                    var finded = findInternal(child, depth + 1);
                    if (finded != null)
                        return finded;
                }

                return default(T);
            }

            return findInternal(node, 0);            
        }

        /// <summary>
        /// Поиск объекта с определенным путем (или сип-путем - т.е. не указаные родители в пути означают что неизвестно кто они могут быть любые)
        /// </summary>
        public static T Find<T>(this System.Collections.Generic.IEnumerable<IGuidTreeNode<T>> nodes, GuidTreeNodePath path) where T : IGuidTreeNode<T>
        {
            foreach (var node in nodes)
            {
                var result = node.Find(path);
                if (result != null)
                    return result;
            }

            return default(T);
        }

        /// <summary>
        /// Поиск объекта с определенным GUID идентификатором
        /// </summary>
        public static T Find<T>(this System.Collections.Generic.IEnumerable<IGuidTreeNode<T>> nodes, Guid id) where T : IGuidTreeNode<T>
        {
            foreach (var node in nodes)            
            {
                var result = node.Find(id);
                if (result != null)
                    return result;
            }

            return default(T);
        }

        /// <summary>
        /// Возвращает путь объекта из древовидного объекта имеющего GUID - идентификатор    
        /// </summary>
        public static GuidTreeNodePath GetPath<T>(this IGuidTreeNode<T> node) where T : IGuidTreeNode<T>
        {
            return GuidTreeNodePath.FromNode(node);
        }
    }
}
