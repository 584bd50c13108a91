/*
 * Represents device information as a tree node with a Guid Id parsed from a string. Subclasses
 * supply the child list and call SetupChilds to link each child to its parent. Equality and
 * hashing go by Id only.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info
{
	public abstract class BaseDeviceInfo : IGuidTreeNode<BaseDeviceInfo>
	{
		/// <summary>
		/// Уникальный идентификатор
		/// </summary>
		public Guid Id { get; private set; }

		protected BaseDeviceInfo(string id)
		{
			// new Guid(string) throws on null or on text that is not a valid Guid.
			Id = new Guid(id);
		}

		protected abstract IList<BaseDeviceInfo> InternalChilds { get; }

		protected virtual BaseDeviceInfo InternalParent { get; set; }

		/// <summary>
		/// Throws on a null or duplicate child, where duplicates compare by Id through Equals.
		/// Parent links exist only after this runs.
		/// </summary>
		protected void SetupChilds()
		{
			var set = new HashSet<BaseDeviceInfo>();
			foreach (var child in InternalChilds)
			{
				if (child == null)
					throw new ArgumentNullException();
				if (!set.Add(child))
					throw new ArgumentOutOfRangeException();
				child.InternalParent = this;
			}
		}

		BaseDeviceInfo ITreeNode<BaseDeviceInfo>.Parent => InternalParent;

		IEnumerable<BaseDeviceInfo> ITreeNode<BaseDeviceInfo>.Childs => InternalChilds;

		public sealed override bool Equals(object obj)
		{
			if (obj is BaseDeviceInfo info)
			{
				if (ReferenceEquals(info, this))
					return true;
				return info.Id == Id;
			}
			return false;
		}

		public sealed override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return Id.ToString();
		}
	}
}
