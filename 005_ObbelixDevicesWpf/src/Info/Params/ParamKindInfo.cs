/*
 * Leaf tree node that pairs a data parameter with one value kind. It reports no children, and its
 * Id is the value kind's Id. Equality needs both the same Id and an equal parent, so one value
 * kind used under two data parameters gives two distinct nodes. This matters where these nodes
 * serve as dictionary keys, as in ParamProviderHelper.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public sealed class ParamKindInfo : IGuidTreeNode<ParamBaseInfo>
    {
        /// <summary>
        /// Both arguments are required, and Parent and ValueKind are never reassigned afterwards,
        /// so Id and the hash stay stable.
        /// </summary>
        public ParamKindInfo(ParamDataInfo parent, ValueKind valueKind)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            else if (valueKind == null)
            {
                throw new ArgumentNullException("valueKind");
            }
            
            Parent = parent;
            ValueKind = valueKind;
        }

        public ValueKind ValueKind
        {
            get;
            private set;
        }

        public ParamDataInfo Parent
        {
            get;
            private set;
        }

        IEnumerable<ParamBaseInfo> ITreeNode<ParamBaseInfo>.Childs
        {
            get
            {
                return TreeNodeHelper<ParamBaseInfo>.EmptyChilds;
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
            get
            {
                return ValueKind.Id;
            }
        }

        public override bool Equals(object obj)
        {
            ParamKindInfo value = obj as ParamKindInfo;
            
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
                return value.Id == Id && Object.Equals(value.Parent, Parent);
            }
        }
        
        /// <summary>
        /// XOR of the kind's Guid hash and the parent's hash, which is the parent's Id hash, so
        /// objects that are equal under Equals get equal values.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Parent.GetHashCode();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
