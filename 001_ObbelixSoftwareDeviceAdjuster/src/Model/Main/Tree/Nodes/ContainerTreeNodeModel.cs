/*
 * Abstract base for tree nodes that hold child nodes. Children are saved to and loaded from XML
 * under one wrapper element, with each child element named after its type's preferred XML name.
 * Only the types registered in xmlNodeTypes are accepted. A static constructor builds one shared
 * list of context interactions: add a group, add devices from a dialog, search the bus, sort, and
 * select inside. Both device-adding paths go through createDeviceNodes, which drops duplicates and
 * non-Pulsar models, then selects the new nodes and optionally identifies them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Obbelix.Connections.Model;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Search.Pulsar;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.Model.Main.Overlay.Dialogs;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes
{
    internal abstract class ContainerTreeNodeModel : BaseViewModel, ITreeNodeContainer, IXmlStorageObject
    {
        /// <summary>
        /// Name of the wrapper element that holds children in the saved XML; load and save must use
        /// the same name.
        /// </summary>
        private const string XML_CHILDS_NODE_NAME = "Childs";

        /// <summary>
        /// Shared by every container; filled once in the static constructor and returned by
        /// Factories unless a subclass overrides it.
        /// </summary>
        private static readonly IList<IInteractionFactory> factories;
        private bool preloaderVisible;

        /// <summary>
        /// Only these exact types can be children on save or load; a new child node type must be
        /// added here or saving it throws.
        /// </summary>
        private static readonly ISet<Type> xmlNodeTypes;

        protected ContainerTreeNodeModel()
        {
            Childs = new ObservableCollection<ITreeNodeBase>();
            TreeNodeContainerHelper.ChildsTracking(this);
        }

        #region Interface: ITreeNodeBase

        #region Treeview Binding Model

        public IList<ITreeNodeBase> Childs { get; private set; }

        #endregion

        public abstract object Content { get; }
        public abstract string IconKey { get; }
        public bool PreloaderVisible
        {
            get { return preloaderVisible; }
            set
            {
                if (preloaderVisible == value) return;
                preloaderVisible = value;
                DoPropertyChanged("PreloaderVisible");
            }
        }

        public abstract ITreeNodeBase Parent { get; }

        #endregion

        #region Interface: IInteractionSource

        public virtual IEnumerable<IInteractionFactory> Factories
        {
            get { return factories; }
        }

        #endregion

        #region Interface: IXmlStorageObject

        void IXmlStorageObject.LoadFromXmlElementNotify(XmlElement element)
        {
            // Clearing first makes a load replace the current children; if no Childs element
            // exists, the container ends up empty.
            Childs.Clear();
            element = XmlHelper.FindChildElement(element, XML_CHILDS_NODE_NAME);
            if (element == null) return;
            foreach (var elem in XmlHelper.GetChildElements(element))
            {
                // First throws if an element name matches no registered type, so an unknown
                // element stops the load with the earlier children already added.
                var type = xmlNodeTypes.First(t => elem.Name == XmlHelper.GetPrefferedXmlName(t));
                // Activator.CreateInstance needs a public parameterless constructor on each
                // registered type.
                var child = (ITreeNodeBase)Activator.CreateInstance(type);
                XmlStorage.LoadFromXmlElement(child, elem);
                Childs.Add(child);
            }
        }

        void IXmlStorageObject.SaveToXmlElementNotify(XmlElement element)
        {
            // An empty container writes no Childs element, and loading that back also yields no
            // children.
            if (!(Childs.Count > 0)) return;
            element = XmlHelper.CreateChildElement(element, XML_CHILDS_NODE_NAME);
            foreach (var child in Childs)
            {
                var type = child.GetType();
                // The check is an exact type match, so a subclass of a registered type is
                // rejected.
                if (!xmlNodeTypes.Contains(type)) throw new InvalidOperationException("unknown node type");
                XmlStorage.SaveToXmlElement(child, XmlHelper.CreateChildElement(element, XmlHelper.GetPrefferedXmlName(type)));
            }
        }

        #endregion

        #region Treeview Binding Model

        IEnumerable<ITreeNodeBase> ITreeNode<ITreeNodeBase>.Childs
        {
            get { return Childs; }
        }

        #endregion

        #region Interactions

        /// <summary>
        /// Adds an empty group under the single selected container and selects it so it can be
        /// renamed at once.
        /// </summary>
        private static readonly InteractionActionFactory.Execute newGroupExecute = context =>
        {
            var group = (ContainerTreeNodeModel)context.First();
            var newGroup = new GroupTreeNodeModel();
            group.Childs.Add(newGroup);
            TreeNodeBaseHelper.SelectNew(newGroup);
        };

        private static readonly Action<ContainerTreeNodeModel, IEnumerable<BaseDeviceModel>> createDeviceNodes = (group, models) =>
        {
            // Only direct device children of this container are compared, using Equals, so a
            // device already under a nested group can still be added here.
            var existModels = group.Childs.OfType<DeviceTreeNodeModel>().Select(node => node.Model).ToArray();
            var filteredModels = models.Where(newModel => existModels.All(existModel => !newModel.Equals(existModel)));
            var deviceNodes = filteredModels.Select(model =>
            {
                DeviceTreeNodeModel node = null;
                // Only Pulsar device models become nodes; any other model maps to null and is
                // filtered out below.
                var v = model as Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulsarDeviceModel;
                if (v != null) node = new PulsarTreeNodeModel(v);
                return node;
            }).Where(node => node != null).ToArray();

            // When nothing new remains, neither the selection nor device identification is
            // touched.
            if (!(deviceNodes.Length > 0)) return;
            group.Childs.AddRange(deviceNodes);
            TreeNodeBaseHelper.SelectNew(deviceNodes);
            if (App.Model.Window.Overlay.Settings.Behavior.IsIdentifyDeviceOnAdd) DeviceTreeNodeModel.IdentifyDevices(deviceNodes);
        };

        private static readonly InteractionActionFactory.Execute addDeviceFromDialogExecute = context =>
        {
            var group = (ContainerTreeNodeModel)context.First();
            var dialog = App.Model.Window.Overlay.AddDeviceDialog;
            var deviceModels = new List<BaseDeviceModel>();
            // The callback builds models from the dialog's current mode, then hands them all to
            // createDeviceNodes in one batch.
            dialog.Show(() =>
            {
                switch (dialog.Mode)
                {
                    case AddDeviceDialogModel.AddMode.Single:
                        deviceModels.Add(Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulsarUnknownDeviceModel.CreateDevice(dialog.Single));
                        break;
                    case AddDeviceDialogModel.AddMode.Limit:
                        // The range is inclusive: LimitFrom 5 and LimitTo 7 create devices 5, 6
                        // and 7; if LimitFrom exceeds LimitTo, none are created and nothing is
                        // added.
                        for (var i = dialog.LimitFrom; i <= dialog.LimitTo; i++) deviceModels.Add(Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulsarUnknownDeviceModel.CreateDevice(i));
                        break;
                    case AddDeviceDialogModel.AddMode.Pairs:
                        // Each pair contributes its Current value as the device number.
                        deviceModels.AddRange(dialog.Pairs.Select(pair => Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulsarUnknownDeviceModel.CreateDevice(pair.Current)));
                        break;
                    default:
                        // Any mode without a case here is rejected rather than silently adding
                        // nothing.
                        throw new ArgumentOutOfRangeException();
                }
                createDeviceNodes(group, deviceModels);
            });
        };

        /// <summary>
        /// The search runs as a connection task while the container shows its preloader; storages
        /// is filled inside the task and read only after the await.
        /// </summary>
        private static readonly InteractionActionFactory.Execute addDeviceFromBusExecute = async context =>
        {
            var connection = App.Model.Connection.Provider;
            var group = context.Cast<ContainerTreeNodeModel>().First();
            IList<PropertyDeviceInfoStorage> storages = null;
            group.PreloaderVisible = true;
            var searchTask = connection.CreateTask(() =>
                {
                    var searcher = new PulsarIotDeviceSearcher { Connection = connection };
                    storages = searcher.SearchDevices();
                }, new TaskJobVisual(new IconicHeader("Поиск устройств"))
            );
            await searchTask;
            group.PreloaderVisible = false;
            // storages stays null if the search did not assign it, and in that case nothing is
            // added.
            if (storages != null)
            {
                // Storages that PropertyDeviceInfoStorageHelper cannot turn into a device yield
                // null and are dropped before the usual duplicate and Pulsar filtering.
                var models = storages.Select(s => PropertyDeviceInfoStorageHelper.CreateDevice(s)).Where(d => d != null).ToArray();
                createDeviceNodes(group, models);
            }
        };

        private static readonly InteractionActionFactory.Execute sortAscendingExecute = context =>
            {
                // A container is sorted only if every child is sortable; a mixed container is left
                // as is. The order comes from each node's own CompareTo, so groups are ordered by
                // priority and then by caption.
                foreach (ITreeNodeContainer group in context)
                    if (group.Childs.All(c => c is ITreeNodeSortable))
                        group.Childs.Sort((a, b) =>
                            {
                                var v1 = (ITreeNodeSortable)a;
                                var v2 = (ITreeNodeSortable)b;
                                return ((IComparable<ITreeNodeSortable>)v1).CompareTo(v2);
                            });
            };

        private static readonly InteractionActionFactory.Execute selectInSideExecute = context =>
            {
                foreach (ITreeNodeContainer group in context)
                {
                    // Selection moves one level down: all children are added to the selection,
                    // then the container itself is deselected.
                    TreeNodeBaseHelper.SelectAdd(group.Childs.ToArray());
                    TreeNodeBaseHelper.Deselect(group);
                }
            };

        static ContainerTreeNodeModel()
        {
            xmlNodeTypes = new HashSet<Type> { typeof(GroupTreeNodeModel), typeof(PulsarTreeNodeModel) };
            factories = new List<IInteractionFactory>();
            // The first three actions work on one selected container, while sort and select-inside
            // accept several at once.
            var singleInfo = InteractionInfo<IInteractionAction, ContainerTreeNodeModel>.Single;
            var multipleInfo = InteractionInfo<IInteractionAction, ContainerTreeNodeModel>.Multiple;
            var newGroup = new InteractionActionFactory(singleInfo, new IconicHeader("Добавить группу", "Application.Common.Folder.Add"), newGroupExecute, null) { IsImportant = true };
            factories.Add(newGroup);
            var addDeviceFromDialog = new InteractionActionFactory(singleInfo, new IconicHeader("Добавить устройства", "Application.Device.Add.Limit"), addDeviceFromDialogExecute, null);
            factories.Add(addDeviceFromDialog);
            var addDeviceFromBus = new InteractionActionFactory(singleInfo, new IconicHeader("Поиск устройств на линии связи", "Application.Device.Add.Bus"), addDeviceFromBusExecute, null);
            factories.Add(addDeviceFromBus);
            factories.Add(new InteractionActionFactory(multipleInfo, new IconicHeader("Сортировка по возрастанию", "Application.Group.Sort.Ascending"), sortAscendingExecute,
                context =>
                {
                    // Enabled as soon as any selected container has children that are all
                    // sortable; the execute step then skips the other containers.
                    foreach (ITreeNodeContainer v in context)
                        if (v.Childs.Count > 0 && v.Childs.All(c => c is ITreeNodeSortable)) return true;
                    return false;
                }) { BreakGroup = factories });
            factories.Add(new InteractionActionFactory(multipleInfo, new IconicHeader("Выбрать внутри группы", "Application.Group.Select.Inside"), selectInSideExecute,
                context =>
                {
                    // Enabled when at least one selected container has a child to select.
                    foreach (ITreeNodeContainer v in context)
                        if (v.Childs.Count > 0)
                            return true;
                    return false;
                }) { BreakGroup = factories });
        }

        #endregion
    }
}
