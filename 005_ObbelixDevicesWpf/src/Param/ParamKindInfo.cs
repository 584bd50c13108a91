/*
 * Ties one value kind to the data parameter that provides it and places the pair in the parameter
 * tree as a leaf under that parameter. Its Id is the value kind's Id, so identity needs the parent
 * as well.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Описание вида параметра.</summary>
    public sealed class ParamKindInfo : IGuidTreeNode<ParamBaseInfo>
    {
        /// <summary>Создать описание вида параметра.</summary>
        /// <param name="parent">Параметр-данное.</param>
        /// <param name="valueKind">Вид данных.</param>
        /// <exception cref="System.ArgumentNullException">Значение <see cref="valueKind"/> или <see cref="parent"/> равны <see langword="null"/>.</exception>
        public ParamKindInfo(
            ParamDataInfo parent,
            ValueKind valueKind)
        {
            if (parent == null) throw new ArgumentNullException("parent");
            if (valueKind == null) throw new ArgumentNullException("valueKind");
            Parent = parent;
            ValueKind = valueKind;
        }

        /// <summary>Вид данных.</summary>
        public ValueKind ValueKind { get; private set; }

        /// <summary>Родительская группа параметров.</summary>
        public ParamDataInfo Parent { get; private set; }

        IEnumerable<ParamBaseInfo> ITreeNode<ParamBaseInfo>.Childs
        {
            // Always a leaf with no children.
            get { return TreeNodeHelper<ParamBaseInfo>.EmptyChilds; }
        }

        ParamBaseInfo ITreeNode<ParamBaseInfo>.Parent
        {
            get { return Parent; }
        }

        /// <summary>Идентификатор.</summary>
        public Guid Id
        {
            get { return ValueKind.Id; }
        }

        public override bool Equals(object obj)
        {
            ParamKindInfo other = obj as ParamKindInfo;
            if (other == null) return false;
            if (other == this) return true;
            // The same value kind under two different parameters gives unequal objects; the parent
            // comparison uses ParamBaseInfo equality, that is, the parameter Id.
            return other.Id == Id && Object.Equals(other.Parent, Parent);
        }

        public override int GetHashCode()
        {
            // Parent is never null after construction, so its hash is always available.
            return Id.GetHashCode() ^ Parent.GetHashCode();
        }

        public override string ToString()
        {
            // Prints only the value kind's Guid, without the parent.
            return Id.ToString();
        }
    }
}
