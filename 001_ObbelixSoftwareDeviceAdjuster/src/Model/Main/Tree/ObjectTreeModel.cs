/*
 * Builds the program's object tree: a devices root node filled asynchronously from an XML file in
 * the current cloud storage directory, followed by a fixed group of tool nodes. Selection changes
 * are batched. The first change in a burst schedules one asynchronous pass. That pass gathers
 * interaction factories from the selected nodes, adds the built-in edit and remove factories,
 * allocates the interactions, and splits them between the context menu and the parent window's
 * tabs. Unload clears the selection and its interactions, then writes the first root node back to
 * the same file. After Unload, any queued selection pass does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.Tools;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter.Tools;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc.Tools;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model.View;
using Obbelix.Software.DeviceAdjuster.Model.Main.Tree.Nodes;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.Model.Interactions;

namespace Obbelix.Software.DeviceAdjuster.Model.Main.Tree {
	/// <summary>
	/// Модель дерева всех объектов программы.
	/// </summary>
	internal sealed class ObjectTreeModel
		: BaseViewModel<WindowModel> {
		/// <summary>
		/// Runs once, before the first ObjectTreeModel is created, so the device info tree exists
		/// before any device node is loaded.
		/// </summary>
		static ObjectTreeModel() {
			// Инициализируем дерево устройств
			BaseDeviceModel.BuildInfoTree();
		}
		public ObjectTreeModel(WindowModel window)
			: base(window) {
			RootNodes = new List<ITreeNodeBase>();
			DevicesTreeNodeModel devices;
			// The devices node must stay the first root, because Unload saves RootNodes.First() to
			// the file it is loaded from.
			RootNodes.Add(devices = new DevicesTreeNodeModel());
			#region Загрузка файла дерева из хранилища.

			AppHelper.AsyncCall(
				()
					=> XmlStorage.LoadFromXmlFile(devices, FileName),
				true);

			#endregion

			#region Дерево инструментов.

			RootNodes.Add(
				new ToolGroupTreeNodeModel(
					"Инструменты",
					"Application.Root.Tools",
					new LoggerToolTreeNodeModel(),
					new DefaultToolTreeNodeModel(
						new PulsarGsmModemConfigTool(window.Parent.Connection.Provider)),
					new DefaultToolTreeNodeModel(
						new HeatMeterCalcCardArchivesTool()),
					new ToolGroupTreeNodeModel(
						"Электросчетчик Пульсар",
						"Device.Pulsar.Electro.Basic",
						new DefaultToolTreeNodeModel(
							new ElectroMeterTariffScheduleToolLegacy()),
						new DefaultToolTreeNodeModel(
							new ElectroMeterTariffScheduleToolDlms())
					)
				) { IsImportant = true });

			#endregion
			// The handler below appends these factories on every selection pass, so they are
			// created before any pass can run.
			platformInteractions = new NodeInteractions();

			#region Синхронизация сообщений о выбранном узле и контекста консоли.

			selecting = false;

			selectionContextMenu = new InteractionActionTreeModel();
			selectedNodes = new ObservableCollection<ITreeNodeBase>();
			selectedNodes.CollectionChanged += (s, e) => {
				// The selecting flag merges a burst into one pass. For example, with three
				// CollectionChanged events in a row, the first sets the flag and queues a pass,
				// and the other two return here.
				if (selecting) return;
				selecting = true;
				AppHelper.AsyncCall(() => {
					// The flag is cleared at the start of the pass, so changes made after this
					// point queue a new pass.
					selecting = false;
					if (unloading) return;
					var selectedNodes = SelectedNodes.ToArray();
					var factories = InteractionSourceHelper.UniqueFactories(selectedNodes);
					InteractionSourceHelper.AppendUniqueFactories(factories, platformInteractions);
					UpdateInteractions(InteractionFactoryHelper.AllocateMany(factories, selectedNodes));
				}, true);
			};
			// Выбираем узел устройств при запуске
			AppHelper.AsyncCall(
				()
					=> TreeNodeBaseHelper.SelectNew(devices),
				true);

			#endregion

			#region Команда выбора всего.

			// Each selected node's parent is taken, root nodes with a null parent are skipped, and
			// all the parent's children are added. For example, one selected device under the
			// devices node selects every sibling device.
			SelectAllCommand = new RelayCommand(() => {
				TreeNodeBaseHelper.SelectAdd(SelectedNodes.Select(n => n.Parent).Where(p => p != null).SelectMany(n => n.Childs).ToArray());
			}, null);

			#endregion
		}
		private bool unloading;

		/// <summary>
		/// The path is recomputed on each access from CloudStorage.Default.Actual, so load and save
		/// use whichever directory is current at that moment.
		/// </summary>
		private static string FileName
			=> System.IO.Path.Combine(CloudStorage.Default.Actual.DirectoryPath, ".objectTree");

		private readonly InteractionActionTreeModel selectionContextMenu;
		private readonly ObservableCollection<ITreeNodeBase> selectedNodes;

		/// <summary>
		/// Корневые узлы дерева объектов.
		/// </summary>
		public IList<ITreeNodeBase> RootNodes { get; private set; }
		/// <summary>
		/// Выбранные объекты верхнего уровня.
		/// </summary>
		public IList<ITreeNodeBase> SelectedNodes => selectedNodes;

		/// <summary>
		/// Элементы контекстного меню.
		/// </summary>
		public IEnumerable<InteractionActionTreeModel.Node> ContextMenuItems => selectionContextMenu.Childs;
		/// <summary>
		/// Выделить всё.
		/// </summary>
		public ICommand SelectAllCommand { get; private set; }

		/// <summary>
		/// Обновляет связанные с интерфейсами консоли и контекстного меню объекты при выборе объектов.
		/// </summary>
		/// <param name="interactions">Объекты взаимодействия.</param>
		private void UpdateInteractions(IList<IInteraction> interactions) {
			selectionContextMenu.Rebuild(interactions.OfType<IInteractionAction>());
			Parent.Tabs.Rebuild(interactions.OfType<IInteractionConsole>());
		}

		/// <summary>
		/// Вызывается при закрытии вкладки дерева объектов или при закрытии программы.
		/// </summary>
		public void Unload() {
			// A second call returns at once. The flag also makes queued selection passes exit
			// without rebuilding menus or tabs.
			if (unloading) return;
			unloading = true;
			// Снимаем выделение со всех узлов
			TreeNodeBaseHelper.DeselectAll();
			// Освобождаем связанные с ними объекты взаимодействия
			UpdateInteractions(new IInteraction[0]);

			// Сохраняем дерево устройств в файл для восстановления при перезапуске программы
			XmlStorage.SaveToXmlFile(RootNodes.First(), FileName);
		}

		/// <summary>
		/// A fixed interaction source joined to every selection: Edit for a single
		/// ITreeNodeEditable and Remove for one or more ITreeNodeRemoveable nodes.
		/// </summary>
		private sealed class NodeInteractions
			: IInteractionSource {
			public NodeInteractions() {
				var factories = new List<IInteractionFactory>();
				factories.Add(new InteractionActionFactory(
					InteractionInfo<IInteractionAction, ITreeNodeEditable>.Single,
					new IconicHeader("Редактировать", "Application.Object.Edit"),
					context => {
						// Single means the context holds exactly one node, so only the first
						// element is taken.
						var node = (ITreeNodeEditable)context.First();
						TreeNodeBaseHelper.BeginEdit(node);
					}
				) { BreakGroup = factories });
				factories.Add(new InteractionActionFactory(
					InteractionInfo<IInteractionAction, ITreeNodeRemoveable>.Multiple,
					new IconicHeader("Удалить", "Application.Object.Remove"),
					context => {
						// Each node handles its own removal through RemoveRequest.
						foreach(ITreeNodeRemoveable n in context)
							n.RemoveRequest();
					}
				) { BreakGroup = factories });
				Factories = factories;
			}
			public IEnumerable<IInteractionFactory> Factories { get; private set; }
		}
		private readonly NodeInteractions platformInteractions;
		private bool selecting;

	}
}
