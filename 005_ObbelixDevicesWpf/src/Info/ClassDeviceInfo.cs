/*
 * Models an inner node of the device info tree: a class node whose children are property nodes or
 * further class nodes, and whose parent must also be a class node. Properties returns only the
 * node's own property children. AllProperties walks up the parent chain and gathers the own
 * properties first, then each ancestor's, and caches the result.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    public class ClassDeviceInfo : BaseDeviceInfo
    {
        internal ClassDeviceInfo(string id, params BaseDeviceInfo[] childs) : base(id)
        {
            Childs = childs;
            SetupChilds();
        }

        public new ClassDeviceInfo? Parent => (ClassDeviceInfo?)InternalParent;

        public new BaseDeviceInfo[] Childs { get; private set; }

        /// <summary>
        /// Builds a new array on every read, so callers that read it often should keep the result.
        /// </summary>
        [SuppressMessage("Вызывает GC", "CA1819:Properties should not return arrays", Justification = "<Ожидание>")]
        public PropertyDeviceInfo[] Properties => Childs.OfType<PropertyDeviceInfo>().ToArray();

        /// <summary>
        /// Filled on the first read of AllProperties and never reset afterwards, so later changes
        /// to the parent chain are not picked up.
        /// </summary>
        private PropertyDeviceInfo[]? cachedProperties;
        [SuppressMessage("Вызывает GC", "CA1819:Properties should not return arrays", Justification = "<Ожидание>")]
        public PropertyDeviceInfo[] AllProperties
        {
            get
            {
                if(cachedProperties == null)
                {
                    var props = new List<PropertyDeviceInfo>();
                    ClassDeviceInfo? node = this;
                    do
                    {
                        // The order is nearest first. For a chain Factory → A → Root the array
                        // holds Factory's properties, then A's, then Root's.
                        props.AddRange(node.Properties);
                        node = node.Parent;
                    } while (node != null);
                    cachedProperties = props.ToArray();
                }
                return cachedProperties;
            }
        }

        protected sealed override BaseDeviceInfo InternalParent
        {
            get => base.InternalParent;
            set
            {
                // Only class nodes may be parents. A property node or null throws here.
                if(value is not ClassDeviceInfo)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                base.InternalParent = value;
            }
        }

        protected sealed override IList<BaseDeviceInfo> InternalChilds => Childs;
    }
}
