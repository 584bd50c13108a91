/*
 * Base node of a tree of controller parameter descriptions: each node has a display name, a Guid
 * parsed from the id text, a parent and a set of children, and the tree interface is implemented
 * explicitly over those members. Equality and hashing go only by Id, so the child set treats two
 * nodes with the same Id as one. Subclasses link nodes with AddChilds, which is the only place
 * Parent is set.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model;
using System.Linq;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Информация о параметре опрашиваемого контроллера.</summary>
    public abstract class ParamBaseInfo : IGuidTreeNode<ParamBaseInfo>
    {
        /// <summary>
        /// Direct children; membership follows Equals, that is, the Id.
        /// </summary>
        protected readonly ISet<ParamBaseInfo> childs;

        /// <summary>Создать информацию о параметре.</summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="name">Название.</param>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="name"/> равно <see langword="null"/>.</exception>
        protected internal ParamBaseInfo(string id, string name)
        {
            // An empty name is rejected too, with the same ArgumentNullException.
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            Name = name;
            // The Guid constructor throws for null or malformed id text.
            Id = new Guid(id);
            childs = new HashSet<ParamBaseInfo>();
        }

        /// <summary>Родительская группа параметров.</summary>
        protected ParamBaseInfo Parent { get; private set; }

        /// <summary>Название параметра.</summary>
        public string Name { get; private set; }

        /// <summary>
        /// Adds the children one by one in array order and points each child's Parent at this node.
        /// A null entry, or an Id already present, stops the call with an exception, and children
        /// added earlier in the same call stay attached. A child added to a second node keeps only
        /// the last Parent.
        /// </summary>
        protected void AddChilds(params ParamBaseInfo[] newChilds)
        {
            foreach (ParamBaseInfo c in newChilds)
            {
                if (c == null) throw new ArgumentNullException("newChilds");
                if (childs.Contains(c)) throw new ArgumentOutOfRangeException("newChilds");
                childs.Add(c);
                c.Parent = this;
            }
        }

        IEnumerable<ParamBaseInfo> ITreeNode<ParamBaseInfo>.Childs
        {
            get { return childs; }
        }

        ParamBaseInfo ITreeNode<ParamBaseInfo>.Parent
        {
            get { return Parent; }
        }

        /// <summary>Идентификатор.</summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Sealed, so every subclass compares by Id alone; the reference check is only a shortcut.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ParamBaseInfo other = obj as ParamBaseInfo;
            if (other == null) return false;
            if (other == this) return true;
            return other.Id == Id;
        }

        public sealed override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
