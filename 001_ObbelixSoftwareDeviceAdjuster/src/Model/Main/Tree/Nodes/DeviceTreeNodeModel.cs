/*
 * Wraps a device model as a leaf node of the device tree and swaps that model during
 * identification or XML load. A network model's connection is kept tied to whichever model the
 * node currently holds. The Model setter is where later swaps happen: it moves the connection
 * provider from the old model to the new one, raises change notifications and clears the tree
 * selection. IdentifyDevices first puts an unknown-device model over each identifiable node's
 * existing property scope, then runs network identification with a progress job, then installs the
 * device built from each returned storage. XML save writes a factory path plus any properties, and
 * load resolves that path through a static factory cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using tainicom.TreeViewEx;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.Model.Main.Tree;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    /// <summary>
    /// Представляет узел дерева, который содержит устройство.
    /// </summary>
    internal abstract class DeviceTreeNodeModel : BaseViewModel, ITreeNodeRemoveable, ITreeNodeMovable, IRemoveableDataContext, ITreeNodeEditable, ITreeNodeSortable, ITreeNodeBase, ITreeNode<ITreeNodeBase>, IInteractionSource, IComparable<ITreeNodeSortable>, IXmlStorageObject
    {
        /// <summary>
        /// Attribute holding the factory path string. It is written on every save, and if it is
        /// missing on load the node keeps the model it was constructed with.
        /// </summary>
        private const string XML_INIT_ATTR_NAME = "Init";
        private const string XML_PROPS_ELEM_NAME = "Properties";

        /// <summary>
        /// Действие определения устройств.
        /// </summary>
        private static readonly IInteractionFactory identifyDeviceActionFactory = new InteractionActionFactory(
            InteractionInfo<IInteractionAction, DeviceTreeNodeModel>.Multiple,
            new IconicHeader("Определить", "Device.Unknown.UnGhost"),
            context =>
            {
                IdentifyDevices(context.Cast<DeviceTreeNodeModel>());
            },
            context =>
            {
                // The action is enabled when at least one selected node's factory supports
                // identification. IdentifyDevices applies the same filter, so nodes that cannot be
                // identified are skipped rather than disabling the action.
                foreach (DeviceTreeNodeModel node in context)
                {
                    if (IdentifyDeviceInfoHelper.IsCanIdentifyDevice(node.Model.Storage.Factory))
                        return true;
                }
                return false;
            },
            null)
        {
            BreakGroup = typeof(DeviceTreeNodeModel)
        };
        /// <summary>
        /// Кэш фабрик устройств по идентификатору.
        /// </summary>
        private static readonly IDictionary<Guid, FactoryDeviceInfo> cachedFactories = new Dictionary<Guid, FactoryDeviceInfo>();

        private BaseDeviceModel model;
        /// <summary>
        /// Assigned only through ITreeNodeMovable.ParentChanged and null until the node is first
        /// placed in a container.
        /// </summary>
        private ContainerTreeNodeModel parent;

        /// <summary>
        /// Инициализирует новый экземпляр узла с указанной моделью устройства.
        /// </summary>
        /// <param name="initialModel">Модель устройства.</param>
        protected DeviceTreeNodeModel(BaseDeviceModel initialModel)
        {
            if (initialModel == null)
                throw new ArgumentNullException("initialModel");
            model = initialModel;
            // The model setter is not used here (it clears the selection), so the connection is
            // handed to the first model directly, as the setter does for later ones.
            if (model is NetworkDeviceModel networkModel)
                networkModel.Connection = App.Model.Connection.Provider;
        }

        /// <summary>
        /// Возвращает содержимое узла.
        /// </summary>
        public abstract object Content { get; }
        /// <summary>
        /// Возвращает ключ иконки устройства.
        /// </summary>
        public string IconKey
        {
            get { return Model.SmallIconKey; }
        }
        /// <summary>
        /// Получает или задаёт модель устройства.
        /// </summary>
        public BaseDeviceModel Model
        {
            get
            {
                return model;
            }
            protected set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Assigning the current model again does nothing: no notifications are raised and
                // the selection stays.
                if (model == value)
                    return;
                NetworkDeviceModel networkModel;
                // The old network model gives up the connection provider before the new model
                // receives it, so a replaced model is left with no connection.
                if (model != null)
                {
                    networkModel = model as NetworkDeviceModel;
                    if (networkModel != null)
                        networkModel.Connection = null;
                }
                model = value;
                if (model != null)
                {
                    networkModel = model as NetworkDeviceModel;
                    if (networkModel != null)
                        networkModel.Connection = App.Model.Connection.Provider;
                }
                // DoModelChanged runs first, raising IconKey by default. Then Model is announced
                // and the whole tree selection is cleared.
                DoModelChanged();
                DoPropertyChanged(nameof(Model));
                TreeNodeBaseHelper.DeselectAll();
            }
        }
        /// <summary>
        /// Возвращает дочерние узлы.
        /// </summary>
        public IEnumerable<ITreeNodeBase> Childs
        {
            // Device nodes are leaves.
            get { return TreeNodeHelper<ITreeNodeBase>.EmptyChilds; }
        }
        /// <summary>
        /// Возвращает источник действий узла.
        /// </summary>
        public virtual IEnumerable<IInteractionFactory> Factories
        {
            get
            {
                if (Model == null)
                    yield break;
                // Each model action is wrapped in a proxy that maps a node to its Model, so the
                // action runs against device models while the selection holds nodes. The identify
                // action is appended after them.
                foreach (IInteractionFactory factory in Model.Factories)
                    yield return new InteractionFactoryProxy<DeviceTreeNodeModel>(factory, device => device.Model);
                yield return identifyDeviceActionFactory;
            }
        }

        /// <summary>
        /// Вызывается при смене модели устройства.
        /// </summary>
        protected virtual void DoModelChanged()
        {
            DoPropertyChanged(nameof(IconKey));
        }

        /// <summary>
        /// Определяет устройства указанных узлов.
        /// </summary>
        /// <param name="nodes">Узлы с устройствами.</param>
        internal static async void IdentifyDevices(IEnumerable<DeviceTreeNodeModel> nodes)
        {
            // Materialised once, because the same array drives the placeholder swap, the progress
            // total and the matching of results back to nodes.
            DeviceTreeNodeModel[] identifiable = nodes
                .Where(m => IdentifyDeviceInfoHelper.IsCanIdentifyDevice(m.Model.Storage.Factory))
                .ToArray();
            foreach (DeviceTreeNodeModel node in identifiable)
            {
                // The current model is flushed before its storage scope is reused. The node then
                // switches to an unknown-device model built on that same scope while
                // identification runs.
                node.Model.FlushStorage();
                node.Model = PropertyDeviceInfoStorageHelper.CreateDevice(new PropertyDeviceInfoStorage(PulsarUnknownDeviceModel.Info, (PropertyDeviceInfoScope)node.Model.Storage));
            }
            // The progress total is the number of identifiable nodes and the callback adds one per
            // step; with 3 nodes the bar can reach 3.
            TaskJobVisual taskJob = new TaskJobVisual(new IconicHeader("Определение устройств", null), identifiable.Length);
            IDictionary<NetworkDeviceModel, PropertyDeviceInfoStorage> result = await NetworkDeviceModel.IdentifyDevices(
                taskJob,
                () => taskJob.ProgressBar.Progress += 1,
                identifiable.Select(m => m.Model).Cast<NetworkDeviceModel>().ToArray());
            // Results are keyed by the placeholder models that were passed in, so each result is
            // matched back to its node by reference. Only nodes present in the result get a new
            // model.
            foreach (KeyValuePair<NetworkDeviceModel, PropertyDeviceInfoStorage> pair in result)
            {
                DeviceTreeNodeModel node = identifiable.First(s => s.Model == pair.Key);
                node.Model = PropertyDeviceInfoStorageHelper.CreateDevice(pair.Value);
            }
        }

        bool IRemoveableDataContext.RemoveRequest()
        {
            return TreeNodeRemoveableHelper.RemoveDefault(this);
        }

        void IXmlStorageObject.LoadFromXmlElementNotify(XmlElement element)
        {
            XmlAttribute initAttribute = XmlHelper.FindChildAttribute(element, XML_INIT_ATTR_NAME);
            if (initAttribute == null)
                return;
            GuidTreeNodePath initPath = GuidTreeNodePath.FromString(initAttribute.InnerText);
            // Factories are cached by the path's Id in a static dictionary shared by all device
            // nodes. If the path does not resolve to a FactoryDeviceInfo, the model is left
            // unchanged.
            FactoryDeviceInfo factory = DataHelper.AddSafe<Guid, FactoryDeviceInfo>(cachedFactories, initPath.Id,
                () => GuidTreeNodeHelper.Find<BaseDeviceInfo>(BaseDeviceModel.Info, initPath) as FactoryDeviceInfo);
            if (factory == null)
                return;
            PropertyDeviceInfoStorage storage = new PropertyDeviceInfoStorage(factory);
            // Without a Properties element, the storage holds only the factory and the device is
            // built from that alone.
            XmlElement propertiesElement = XmlHelper.FindChildElement(element, XML_PROPS_ELEM_NAME, 0);
            if (propertiesElement != null)
                XmlStorage.LoadFromXmlElement(storage, propertiesElement, null);
            Model = PropertyDeviceInfoStorageHelper.CreateDevice(storage);
        }

        void IXmlStorageObject.SaveToXmlElementNotify(XmlElement element)
        {
            // Init is written from the storage's factory before the flush. Properties are written
            // only when the flushed scope has at least one, and load treats their absence the same
            // way.
            PropertyDeviceInfoStorage storage = Model.Storage;
            XmlHelper.CreateChildAttribute(element, XML_INIT_ATTR_NAME).InnerText = GuidTreeNodeHelper.GetPath<BaseDeviceInfo>(storage.Factory).ToString();
            Model.FlushStorage();
            if (((PropertyDeviceInfoScope)storage).Properties.Count > 0)
                XmlStorage.SaveToXmlElement(storage, XmlHelper.CreateChildElement(element, XML_PROPS_ELEM_NAME), null);
        }

        ITreeNodeBase ITreeNode<ITreeNodeBase>.Parent
        {
            get { return parent; }
        }

        IEnumerable<ITreeNodeBase> ITreeNode<ITreeNodeBase>.Childs
        {
            get { return Childs; }
        }

        void ITreeNodeMovable.ParentChanged(ITreeNodeContainer newParent)
        {
            // The cast relies on IsCanParentChange having accepted only ContainerTreeNodeModel
            // parents.
            parent = (ContainerTreeNodeModel)newParent;
        }

        bool ITreeNodeMovable.IsCanParentChange(ITreeNodeContainer newParent)
        {
            return newParent is ContainerTreeNodeModel;
        }

        TreeNodePriority ITreeNodeSortable.Priority
        {
            get { return TreeNodePriority.Device; }
        }

        int IComparable<ITreeNodeSortable>.CompareTo(ITreeNodeSortable other)
        {
            // Priority decides first: against a node of another priority, the result is Device
            // compared with that priority. Device models are compared only when priorities are
            // equal, and other is then cast to DeviceTreeNodeModel.
            int result = TreeNodePriority.Device.CompareTo(other.Priority);
            if (result != 0)
                return result;
            return Model.CompareTo(((DeviceTreeNodeModel)other).Model);
        }
    }
}
