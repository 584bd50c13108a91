/*
 * Base node of the parameter tree, identified by a Guid parsed from its id text. Equality and
 * hashing use only that Guid, so the child set treats two nodes with the same id as one child.
 * Children are attached through AddChilds, which also sets each child's Parent; no other code in
 * this class assigns a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public abstract class ParamBaseInfo : IGuidTreeNode<ParamBaseInfo>
    {
        protected readonly ISet<ParamBaseInfo> childs;

        /// <summary>
        /// Name must be non-empty, and the id must be text the Guid constructor accepts, otherwise
        /// that constructor throws.
        /// </summary>
        protected internal ParamBaseInfo(string id, string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            
            Name = name;
            Id = new Guid(id);
            childs = new HashSet<ParamBaseInfo>();
        }

        protected ParamBaseInfo Parent
        {
            get;
            private set;
        }
        
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Children are checked and added one at a time, so a null or already present child throws
        /// only after the earlier ones in the array have been attached.
        /// </summary>
        protected void AddChilds(params ParamBaseInfo[] newChilds)
        {
            foreach (ParamBaseInfo child in newChilds)
            {
                if (child == null)
                {
                    throw new ArgumentNullException("newChilds");
                }
                else if (childs.Contains(child))
                {
                    throw new ArgumentOutOfRangeException("newChilds");
                }
                childs.Add(child);
                child.Parent = this;
            }
        }

        IEnumerable<ParamBaseInfo> ITreeNode<ParamBaseInfo>.Childs
        {
            get
            {
                return childs;
            }
        }

        ParamBaseInfo ITreeNode<ParamBaseInfo>.Parent
        {
            get
            {
                return Parent;
            }
        }

        public Guid Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Sealed so subclasses can't change identity: any two ParamBaseInfo objects with the same
        /// Id are equal, even when they are of different subclasses.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ParamBaseInfo value = obj as ParamBaseInfo;
            
            if (value == null)
            {
                return false;
            }
            else if (value == this)
            {
                return true;
            }
            else
            {
                return value.Id == Id;
            }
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
