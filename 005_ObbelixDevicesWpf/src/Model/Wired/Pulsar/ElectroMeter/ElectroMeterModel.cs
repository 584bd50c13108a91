/*
 * Holds the model logic shared by single-phase and three-phase Pulsar electricity meters. It
 * covers identification checks, the error and LCD dashboards, reading and writing display-mode
 * masks, reading archives and power profiles, and the consoles for the tariff schedule, display
 * modes, relay criteria, vector diagram and event journal. UI actions follow one pattern: create a
 * driver, run device I/O inside CreateConnectionTask (wrapping writes in
 * DriverProcessingPrivileged), keep the results in locals, then update bound items after the
 * await. The archive methods each remove their own tasks from a shared task list, so the order in
 * which a caller runs them decides which method handles a task. Derived classes supply
 * ScheduleKind, LcdVersion, GetErrorMask and BuildMenuConfigurations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components;
using MenuConfigModel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components.MenuConfigModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Protocols.Adapters.Devices;
using DashboardModel = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardModel;
using DashboardItem = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardItem;
using DashboardCommand = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardCommand;
using DlmsPanel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.DLMS;
using LegacyPanel = Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter
{
	/// <summary>
	/// Общая модель одно- и трёхфазных электросчётчиков: тарифное расписание, режимы индикации,
	/// критерии отключения, векторная диаграмма, журнал событий, профили мощности и ошибки.
	/// </summary>
	[
		PulsarDeviceSupportDateTime,
		PulsarDeviceSupportNetAddress,
		PulsarDeviceSupportPassword
	]
	public abstract class ElectroMeterModel : PulsarIotDeviceModel
	{
		#region Свойства устройства

		/// <summary>
		/// Тип регистрации энергии, читается при определении (продукты с двунаправленным учётом).
		/// </summary>
		protected static readonly EnumPropertyDeviceInfo<ElectroMeterDriver.EnergyRegistrationType> energyRegistrationTypeProperty =
			new EnumPropertyDeviceInfo<ElectroMeterDriver.EnergyRegistrationType>("9e0f3b4c-7e5d-4b0a-8f4e-0c1b6e2d7a31");

		/// <summary>
		/// Тип интервального (настраиваемого) архива; не задан, если памяти недостаточно.
		/// </summary>
		protected static readonly NullableArchiveTypePropertyDeviceInfo intervalArchiveTypeProperty =
			new NullableArchiveTypePropertyDeviceInfo("4a7c2d1e-55b8-4f0e-9a63-2f7d8e1c0b54");

		/// <summary>
		/// Узел семейства: обе модели и свойства, которые они читают при определении.
		/// </summary>
		public static readonly new ClassDeviceInfo Info = new ClassDeviceInfo(
			"c6d1f0a2-3b7e-4c59-8d21-6e4f9a0b7c12",
			OnePhaseElectroMeterModel.Info,
			ThreePhaseElectroMeterModel.Info,
			energyRegistrationTypeProperty,
			intervalArchiveTypeProperty);

		#endregion

		#region Определение

		/// <summary>
		/// Общая проверка модели: версия из списка продуктов и прочитанная модификация.
		/// </summary>
		protected static IdentifyDeviceFeedback IdentifyDevice(
			BaseDeviceModel context,
			PropertyDeviceInfoScope propertyScope,
			PropertyDeviceInfo modificationProperty,
			FactoryDeviceInfo info,
			params int[] products)
		{
			// The checks run in a fixed order: version, then product match, then modification.
			// Until the version is in the scope, the only result is a request to read
			// VersionProperty.
			if (propertyScope[VersionProperty] is not VersionInfo version)
			{
				return new PropertyIdentifyDeviceFeedback(VersionProperty);
			}

			// A product outside the list returns null, so a non-matching product yields neither a
			// property request nor success.
			if (!products.Contains(version.Product))
			{
				return null;
			}

			// The modification is read through the factory node's IdentifyProperty; the walker
			// repeats this call once it is in the scope.
			if (propertyScope[modificationProperty] is null)
			{
				return new PropertyIdentifyDeviceFeedback(modificationProperty);
			}

			// Success comes only after the product matched and the modification value was present
			// in the scope.
			return new SuccessIdentifyDeviceFeedback(info);
		}

		/// <summary>
		/// Перечисляет названия установленных битов маски, например 0x11 → «Сброс ОЗУ, Магнит».
		/// </summary>
		public static string ErrorsToString(uint mask, Dictionary<byte, string> names, string separator)
		{
			// Names are collected in ascending bit order, and set bits with no entry in the
			// dictionary are skipped. A mask of 0 therefore gives an empty string.
			var result = new List<string>();
			// The loop covers all 32 bits of the mask. For example, 0x11 has bits 0 and 4 set, so
			// the names for keys 0 and 4 are joined in that order.
			for (byte bit = 0; bit < 32; bit++)
			{
				if ((mask & (1u << bit)) != 0 && names.TryGetValue(bit, out var name))
				{
					result.Add(name);
				}
			}

			return string.Join(separator, result);
		}

		#endregion

		#region Поля

		/// <summary>
		/// Created eagerly, but its console is offered only while IsReady is true (see Factories).
		/// </summary>
		protected readonly RelayConfigModel relayConfig = new RelayConfigModel();

		protected readonly VectorDiagramModel vectorDiagram;

		protected readonly EventJournalModel eventJournal;

		/// <summary>
		/// Unlike the LCD dashboard, this dashboard is not added to summaryInfo in this
		/// constructor.
		/// </summary>
		protected readonly DashboardModel errorsInfoDashboard;

		private readonly DashboardItem currentErrorsItem;

		private readonly DashboardItem accumulatedErrorsItem;

		private readonly DashboardItem lcdVersionItem;

		private readonly System.Windows.Input.ICommand resetErrorsCommand;

		/// <summary>
		/// Null until MenuConfigurations is first read, then cached for the lifetime of the model.
		/// </summary>
		private MenuConfigModel[] menuConfigurations;

		#endregion

		#region Конструктор

		protected internal ElectroMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
			vectorDiagram = new VectorDiagramModel(this);
			eventJournal = new EventJournalModel(Address);

			// Both error items start with null content and are filled only by RefreshErrors or
			// ResetAccumulatedErrors.
			errorsInfoDashboard = new DashboardModel() { Name = "Ошибки" };
			currentErrorsItem = errorsInfoDashboard.Add("Текущие ошибки", null);
			accumulatedErrorsItem = errorsInfoDashboard.Add("Накопленные ошибки", null);
			// Refresh and reset are AsyncCommand wrappers. Each handler calls AsyncFinalize on its
			// own command once its connection task has completed.
			errorsInfoDashboard.RefreshCommand = new AsyncCommand(RefreshErrors);
			resetErrorsCommand = new AsyncCommand(ResetAccumulatedErrors);
			errorsInfoDashboard.Actions.Add(new DashboardCommand("сброс", resetErrorsCommand, "сбросить накопленные ошибки"));

			// The LCD item is created empty here, and DoSummaryInfoRequired writes its text.
			var lcdDashboard = new DashboardModel() { Name = "Исполнение ЖКИ" };
			lcdVersionItem = lcdDashboard.Add("Версия", null);
			summaryInfo.Dashboards.Add(lcdDashboard);
		}

		#endregion

		#region Свойства

		public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.ElectroMeter);

		/// <summary>
		/// Тип интервального архива, прочитанный при определении.
		/// </summary>
		public ArchiveType? IntervalArchiveType => Storage.Get(intervalArchiveTypeProperty);

		/// <summary>
		/// Формат тарифного расписания.
		/// </summary>
		protected abstract TariffScheduleKind ScheduleKind { get; }

		/// <summary>
		/// Исполнение ЖКИ.
		/// </summary>
		protected abstract LcdVersionInfo LcdVersion { get; }

		/// <summary>
		/// Конфигурации режимов индикации; строятся один раз.
		/// </summary>
		public MenuConfigModel[] MenuConfigurations => menuConfigurations ??= BuildMenuConfigurations();

		/// <summary>
		/// Признак нескольких конфигураций (по кнопке и автоматическая).
		/// </summary>
		public bool IsSupportMultiMenuConfigurations => MenuConfigurations.Length > 1;

		/// <summary>
		/// Base parameters come first, followed by the three parameters shared by every electricity
		/// meter.
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				foreach (var param in base.ParamSet)
				{
					yield return param;
				}

				yield return Params.SerialNumber;
				yield return Params.Temperature;
				yield return Params.BatteryVoltage;
			}
		}

		/// <summary>
		/// This is a lazy iterator, so ScheduleKind and relayConfig.IsReady are checked again on
		/// each enumeration. Exactly one tariff factory is yielded.
		/// </summary>
		public override IEnumerable<IInteractionFactory> Factories
		{
			get
			{
				foreach (var factory in base.Factories)
				{
					yield return factory;
				}

				yield return ScheduleKind == TariffScheduleKind.Dlms ? dlmsTariffFactory : legacyTariffFactory;
				yield return menuConfigFactory;
				if (relayConfig.IsReady)
				{
					yield return relayConfigFactory;
				}
				yield return vectorDiagramFactory;
				yield return eventJournalFactory;
			}
		}

		#endregion

		#region Методы

		/// <summary>
		/// Maps bit index to error name. ErrorsText looks it up on every call.
		/// </summary>
		protected abstract Dictionary<byte, string> GetErrorMask();

		/// <summary>
		/// The LCD version is built from the modification, which the derived constructors set up,
		/// so it is filled when the summary is opened rather than in the constructor.
		/// </summary>
		protected override void DoSummaryInfoRequired()
		{
			// Set before the base call, so the LCD text is already present when the base summary
			// handling runs.
			lcdVersionItem.Content = LcdVersion.ToString();
			base.DoSummaryInfoRequired();
		}

		protected abstract MenuConfigModel[] BuildMenuConfigurations();

		/// <summary>
		/// Hides the base CreateDriver so callers get an ElectroMeterDriver without casting. Every
		/// call creates a new driver.
		/// </summary>
		public new ElectroMeterDriver CreateDriver() => CreateDriver<ElectroMeterDriver>();

		/// <summary>
		/// Читает маски видимости всех конфигураций; вызывается внутри задачи подключения.
		/// </summary>
		public void ReadMenuConfig()
		{
			var driver = CreateDriver();
			Log.Message("Чтение режимов индикации устройства «{0}»...", LoggerLevel.Progress, this);
			for (int i = 0; i < MenuConfigurations.Length; i++)
			{
				// With several configurations the edited one is selected before its mask.
				if (IsSupportMultiMenuConfigurations)
				{
					driver.NetEditedMenuNumber = (byte)i;
				}
				// The mask is stored into the cached configuration object, which overwrites any
				// unsaved edit made in the console.
				MenuConfigurations[i].Mask = driver.NetMenuAllowItemMask;
			}
			Log.Message("Режимы индикации успешно прочитаны", LoggerLevel.Success);
		}

		/// <summary>
		/// Записывает маски видимости всех конфигураций; вызывается внутри задачи подключения.
		/// </summary>
		public void WriteMenuConfig()
		{
			var driver = CreateDriver();
			// Unlike reading, the entire write loop runs inside one DriverProcessingPrivileged
			// call.
			DriverProcessingPrivileged(() =>
			{
				Log.Message("Запись режимов индикации в устройство «{0}»...", LoggerLevel.Progress, this);
				for (int i = 0; i < MenuConfigurations.Length; i++)
				{
					if (IsSupportMultiMenuConfigurations)
					{
						driver.NetEditedMenuNumber = (byte)i;
					}
					// Uses the same select-then-assign order as ReadMenuConfig, so configuration i
					// goes to menu number i.
					driver.NetMenuAllowItemMask = MenuConfigurations[i].Mask;
				}
				Log.Message("Режимы индикации успешно записаны", LoggerLevel.Success);
			});
		}

		private async void RefreshErrors()
		{
			// The items are cleared before reading so stale text never stays next to a new result.
			currentErrorsItem.Content = null;
			accumulatedErrorsItem.Content = null;
			uint? current = null;
			uint? accumulated = null;
			var driver = CreateDriver();
			// The locals are written inside the connection task. If the lambda stops before an
			// assignment, that local stays null and its item stays empty.
			await CreateConnectionTask(() =>
			{
				Log.Message("Чтение ошибок устройства «{0}»...", LoggerLevel.Progress, this);
				current = driver.NetCurrentErrors;
				accumulated = driver.NetAccumulatedErrors;
				Log.Message("Ошибки успешно прочитаны", LoggerLevel.Success);
			});
			// Finalizes the refresh command before the items are updated.
			errorsInfoDashboard.RefreshCommand.AsyncFinalize();

			if (current.HasValue)
			{
				// The current and accumulated values are displayed independently, so one can be
				// shown while the other is missing.
				currentErrorsItem.Content = ErrorsText(current.Value);
			}
			if (accumulated.HasValue)
			{
				accumulatedErrorsItem.Content = ErrorsText(accumulated.Value);
			}
		}

		/// <summary>
		/// Only the accumulated error counter is cleared. The current-errors item is left as it
		/// was.
		/// </summary>
		private async void ResetAccumulatedErrors()
		{
			var driver = CreateDriver();
			bool success = false;
			await CreateConnectionTask(() =>
			{
				DriverProcessingPrivileged(() =>
				{
					Log.Message("Сброс накопленных ошибок устройства «{0}»...", LoggerLevel.Progress, this);
					driver.NetAccumulatedErrors = 0;
					Log.Message("Накопленные ошибки сброшены", LoggerLevel.Success);
					// Set only after the write and the success log have both run, so an
					// interrupted write leaves the displayed text unchanged.
					success = true;
				});
			});
			resetErrorsCommand.AsyncFinalize();
			if (success)
			{
				// Mask 0 has no set bits, so the item shows the no-errors text without reading the
				// device again.
				accumulatedErrorsItem.Content = ErrorsText(0);
			}
		}

		private string ErrorsText(uint mask)
		{
			// Uses a newline separator so each error appears on its own line. An empty result,
			// such as mask 0, is replaced by the no-errors text.
			string text = ErrorsToString(mask, GetErrorMask(), Environment.NewLine);
			return string.IsNullOrEmpty(text) ? "ошибок нет" : text;
		}

		#endregion

		#region Профили мощности и архивы

		/// <summary>
		/// Профили мощности новой функцией чтения (усреднённая мощность за интервал).
		/// </summary>
		protected void ExecutePowerProfileFunctionReadingTasks(IList<ParamTaskInfo> source, params ParamDataInfo[] profiles)
		{
			var driver = CreateDriver();
			// Takes only the archive tasks whose parent is one of the given profiles. These are
			// removed from source, so later handlers no longer see them.
			foreach (var task in TakeArchiveTasks(source, t => profiles.Contains(t.ParamKind.Parent)))
			{
				// Assumes every selected profile is a ChannelParamDataInfo. The ArchiveValueKind
				// cast is guaranteed by the filter in TakeArchiveTasks.
				var channel = ((ChannelParamDataInfo)task.ParamKind.Parent).ChannelInfo;
				var archiveType = ((ArchiveValueKind)task.ParamKind.ValueKind).Type;
				// The device returns bare values, one per interval, starting at time. Timestamps
				// are made here by stepping with archiveType.Increment. For an hourly archive
				// starting at 10:00, three values get 10:00, 11:00 and 12:00, and the next page
				// starts at 13:00.
				ReadArchivePages(task, time =>
				{
					Log.Message("Запрос профиля мощности с «{0}»...", LoggerLevel.Progress, time.ToString("dd.MM.yy HH:mm:ss"));
					var values = driver.NetReadPowerProfile(channel, archiveType, time, task.EndDateTime);
					var result = new List<ParamTaskValue>();
					foreach (var value in values)
					{
						result.Add(new ParamTaskValue(ValueData.FromValue(task.ParamKind.Parent.Format, value), time));
						time = archiveType.Increment(time);
					}
					return result;
				});
			}
		}

		/// <summary>
		/// Профили мощности из архива энергии (старые версии ПО): мощность интервала — это прирост
		/// показания за интервал, пересчитанный в ватты, например 0,5 кВт•ч за час → 500 Вт.
		/// </summary>
		protected void ExecutePowerProfileArchiveReadingTasks(IList<ParamTaskInfo> source, params ParamDataInfo[] profiles)
		{
			var driver = CreateDriver();
			foreach (var task in TakeArchiveTasks(source, t => profiles.Contains(t.ParamKind.Parent)))
			{
				var channel = ((ChannelParamDataInfo)task.ParamKind.Parent).ChannelInfo;
				var archiveType = ((ArchiveValueKind)task.ParamKind.ValueKind).Type;
				ReadArchivePages(task, time =>
				{
					Log.Message("Запрос архива энергии с «{0}»...", LoggerLevel.Progress, time.ToString("dd.MM.yy HH:mm:ss"));
					// One extra reading after the last interval closes it.
					var values = driver.NetReadArchive(channel, archiveType, time, archiveType.Increment(task.EndDateTime));
					var result = new List<ParamTaskValue>();
					for (int i = 0; i + 1 < values.Count; i++)
					{
						DateTime next = archiveType.Increment(time);
						double? power = null;
						if (values[i] is not null && values[i + 1] is not null)
						{
							// The reading difference is in kWh, so multiplying by 1000 and
							// dividing by the interval length in hours gives watts. For example,
							// 100.00 and 100.25 over a 30-minute interval give 0.25 × 1000 / 0.5 =
							// 500.
							power = (Convert.ToDouble(values[i + 1]) - Convert.ToDouble(values[i])) * 1000d / (next - time).TotalHours;
						}
						// If either reading is null, the interval is still emitted at its
						// timestamp with a null power value, so no gap appears in the series.
						result.Add(new ParamTaskValue(ValueData.FromValue(task.ParamKind.Parent.Format, power), time));
						time = next;
					}
					return result;
				});
			}
		}

		/// <summary>
		/// Месячные архивы каналов с учётом дня архивирования (функция месячного архива).
		/// </summary>
		protected void ExecuteSpecialMonthArchiveTasks(IList<ParamTaskInfo> source)
		{
			var driver = CreateDriver();
			// Matches every channel parameter with a Month archive type. If this runs before other
			// handlers, it also takes month tasks they would otherwise receive.
			foreach (var task in TakeArchiveTasks(source, t =>
				t.ParamKind.Parent is ChannelParamDataInfo &&
				((ArchiveValueKind)t.ParamKind.ValueKind).Type == ArchiveType.Month))
			{
				var channel = ((ChannelParamDataInfo)task.ParamKind.Parent).ChannelInfo;
				ReadArchivePages(task, time =>
				{
					Log.Message("Запрос месячного архива с «{0}»...", LoggerLevel.Progress, time.ToString("dd.MM.yy"));
					// Timestamps come from the device (Item1) rather than being stepped locally,
					// because the archiving day decides when each month record starts.
					var values = driver.NetReadMonthArchive(channel, time, task.EndDateTime);
					return values.Select(v => new ParamTaskValue(
						ValueData.FromValue(task.ParamKind.Parent.Format, v.Item2),
						v.Item1)).ToList();
				});
			}
		}

		private static List<ReadArchiveParamTaskInfo> TakeArchiveTasks(IList<ParamTaskInfo> source, Func<ReadArchiveParamTaskInfo, bool> predicate)
		{
			// ToList materializes the matches before RemoveRange runs, so the query is not
			// enumerated while source is being modified.
			var tasks = source.OfType<ReadArchiveParamTaskInfo>().
				Where(t => t.ParamKind.ValueKind is ArchiveValueKind && predicate(t)).
				ToList();
			// Removing the tasks here is what lets several handlers share one task list without
			// reading the same task twice.
			source.RemoveRange(tasks);
			return tasks;
		}

		/// <summary>
		/// Читает архив страницами от начала задачи; следующая страница начинается после последнего
		/// полученного значения, пустая страница завершает чтение.
		/// </summary>
		private void ReadArchivePages(ReadArchiveParamTaskInfo task, Func<DateTime, IList<ParamTaskValue>> readPage)
		{
			var archiveType = ((ArchiveValueKind)task.ParamKind.ValueKind).Type;
			Log.Message(
				"Чтение архива «{0}» параметра «{1}» из устройства «{2}»...",
				LoggerLevel.Progress,
				archiveType.GetDescription(),
				task.ParamKind.Parent.FullName,
				this);
			ParamTaskInfoHelper.Execute(
				task,
				this,
				() =>
				{
					DateTime time = task.StartDateTime;
					// Pages are requested until time passes EndDateTime. For a daily archive from
					// the 1st to the 10th, a first page ending on the 5th makes the next request
					// start on the 6th.
					while (time <= task.EndDateTime)
					{
						IList<ParamTaskValue> values = null;
						// Each page request runs inside DriverProcessingPrivileged nested in
						// DriverProcessing. The returned failure decides whether paging continues.
						DeviceException failure = DriverProcessing(() =>
						{
							DriverProcessingPrivileged(() =>
							{
								values = readPage(time);
							});
						});
						if (failure is not null)
						{
							// Pages already delivered to the task stay with it. Only the remaining
							// range is abandoned.
							task.ResultReceive(this, failure);
							break;
						}
						Log.Message("Успешно прочитано «{0}» показаний", LoggerLevel.Success, values.Count);
						// An empty page ends paging, which also guards against calling Increment
						// on a missing timestamp.
						if (values.Count == 0)
						{
							break;
						}
						task.ResultReceive(this, values);
						// The next start follows the last returned timestamp, not the requested
						// one, so a device that returns fewer values than asked for is still read
						// without gaps.
						time = archiveType.Increment(values[values.Count - 1].SafeTimestamp);
					}
				});
		}

		#endregion

		#region Консоли

		/// <summary>
		/// Each factory lambda passes its own static field as the source factory. This works
		/// because the lambda runs only when a console is requested, after the field has been
		/// assigned.
		/// </summary>
		private static readonly IInteractionFactory legacyTariffFactory = InteractionFactory.Default(
			context => new TariffConsole(legacyTariffFactory, context.OfType<ElectroMeterModel>().First()),
			InteractionInfo<TariffConsole, ElectroMeterModel>.Single);

		/// <summary>
		/// Builds the same TariffConsole as the legacy factory. The console chooses its panel from
		/// model.ScheduleKind, and this factory differs only as the identity yielded by Factories.
		/// </summary>
		private static readonly IInteractionFactory dlmsTariffFactory = InteractionFactory.Default(
			context => new TariffConsole(dlmsTariffFactory, context.OfType<ElectroMeterModel>().First()),
			InteractionInfo<TariffConsole, ElectroMeterModel>.Single);

		/// <summary>
		/// Registered as Multiple, so one display-mode console receives every ElectroMeterModel in
		/// the context as an array.
		/// </summary>
		private static readonly IInteractionFactory menuConfigFactory = InteractionFactory.Default(
			context => new ContentConsole(menuConfigFactory, "Режимы индикации", "Device.Pulsar.Electro.Console.Menu",
				new MenuConfigPageViewModel(context.OfType<ElectroMeterModel>().ToArray())),
			InteractionInfo<ContentConsole, ElectroMeterModel>.Multiple);

		private static readonly IInteractionFactory relayConfigFactory = InteractionFactory.Default(
			context => new ContentConsole(relayConfigFactory, "Критерии отключения", "Device.Pulsar.Electro.Console.Relay",
				context.OfType<ElectroMeterModel>().First().relayConfig),
			InteractionInfo<ContentConsole, ElectroMeterModel>.Single);

		private static readonly IInteractionFactory vectorDiagramFactory = InteractionFactory.Default(
			context => new ContentConsole(vectorDiagramFactory, "Векторная диаграмма", "Device.Pulsar.Electro.Console.Vector",
				context.OfType<ElectroMeterModel>().First().vectorDiagram),
			InteractionInfo<ContentConsole, ElectroMeterModel>.Single);

		private static readonly IInteractionFactory eventJournalFactory = InteractionFactory.Default(
			context => new JournalConsole(eventJournalFactory, context.OfType<ElectroMeterModel>().First()),
			InteractionInfo<JournalConsole, ElectroMeterModel>.Single);

		/// <summary>
		/// Консоль с готовым содержимым (модель представления, отображаемая по шаблону данных).
		/// </summary>
		private sealed class ContentConsole : InteractionConsole
		{
			private readonly object content;

			public ContentConsole(IInteractionFactory sourceFactory, string caption, string iconKey, object content)
				: base(sourceFactory, new IconicHeader(caption, iconKey))
			{
				// A null content throws here rather than leaving an empty console.
				this.content = content ?? throw new ArgumentNullException(nameof(content));
			}

			public override object Content => content;
		}

		/// <summary>
		/// Тарифное расписание устройства: панель редактора с чтением и записью в счётчик.
		/// </summary>
		private sealed class TariffConsole : InteractionConsole
		{
			private readonly object view;

			public TariffConsole(IInteractionFactory sourceFactory, ElectroMeterModel model)
				: base(sourceFactory, new IconicHeader("Тарифное расписание", "Device.Pulsar.Electro.Console.Schedule"))
			{
				if (model is null)
				{
					throw new ArgumentNullException(nameof(model));
				}

				// The schedule format is fixed when the console is built. Each Read or Write press
				// opens its own connection task with a new driver.
				if (model.ScheduleKind == TariffScheduleKind.Dlms)
				{
					var panel = new DlmsPanel.TariffPanelModel();
					var dlmsView = new DlmsPanel.TariffPanelView { DataContext = panel };
					dlmsView.Read = new AsyncCommand(async () =>
					{
						Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS.TariffSchedule schedule = null;
						await model.CreateConnectionTask(() =>
						{
							Log.Message("Чтение тарифного расписания устройства «{0}»...", LoggerLevel.Progress, model);
							schedule = model.CreateDriver().NetDlmsSchedule;
							Log.Message("Тарифное расписание успешно прочитано", LoggerLevel.Success);
						});
						dlmsView.Read.AsyncFinalize();
						// A null schedule, for example when the read did not complete, leaves the
						// panel's current schedule untouched.
						if (schedule is not null)
						{
							panel.Source = schedule;
						}
					});
					dlmsView.Write = new AsyncCommand(async () =>
					{
						// The schedule is captured before the connection task, so the write sends
						// what the panel held when the command started.
						var schedule = panel.Source;
						await model.CreateConnectionTask(() =>
						{
							model.DriverProcessingPrivileged(() =>
							{
								Log.Message("Запись тарифного расписания в устройство «{0}»...", LoggerLevel.Progress, model);
								model.CreateDriver().NetDlmsSchedule = schedule;
								Log.Message("Тарифное расписание успешно записано", LoggerLevel.Success);
							});
						});
						dlmsView.Write.AsyncFinalize();
					});
					view = dlmsView;
				}
				else
				{
					var panel = new LegacyPanel.TariffPanelModel();
					var legacyView = new LegacyPanel.TariffPanelView { DataContext = panel };
					legacyView.ReadCommand = new AsyncCommand(async () =>
					{
						Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy.TariffScheduleModel schedule = null;
						await model.CreateConnectionTask(() =>
						{
							Log.Message("Чтение тарифного расписания устройства «{0}»...", LoggerLevel.Progress, model);
							schedule = model.CreateDriver().NetLegacySchedule;
							Log.Message("Тарифное расписание успешно прочитано", LoggerLevel.Success);
						});
						legacyView.ReadCommand.AsyncFinalize();
						if (schedule is not null)
						{
							// The existing SourceSchedule instance is updated in place rather than
							// replaced.
							panel.SourceSchedule.Assign(schedule);
						}
					});
					legacyView.WriteCommand = new AsyncCommand(async () =>
					{
						// Passes the panel's own SourceSchedule object, not a copy, to the driver
						// property.
						var schedule = panel.SourceSchedule;
						await model.CreateConnectionTask(() =>
						{
							model.DriverProcessingPrivileged(() =>
							{
								Log.Message("Запись тарифного расписания в устройство «{0}»...", LoggerLevel.Progress, model);
								model.CreateDriver().NetLegacySchedule = schedule;
								Log.Message("Тарифное расписание успешно записано", LoggerLevel.Success);
							});
						});
						legacyView.WriteCommand.AsyncFinalize();
					});
					view = legacyView;
				}
			}

			public override object Content => view;
		}

		/// <summary>
		/// Журнал событий электросчётчика: чтение записей выбранных событий и очистка журналов.
		/// </summary>
		private sealed class JournalConsole : InteractionConsole
		{
			private readonly ElectroMeterModel model;

			private readonly EventJournalView view;

			public JournalConsole(IInteractionFactory sourceFactory, ElectroMeterModel model)
				: base(sourceFactory, new IconicHeader("Журнал событий", "Device.Pulsar.Electro.Console.Journal"))
			{
				this.model = model ?? throw new ArgumentNullException(nameof(model));
				view = new EventJournalView { DataContext = model.eventJournal };
				view.RefreshCommand = new AsyncCommand(Refresh);
				view.RemoveCommand = new AsyncCommand(Remove);
			}

			public override object Content => view;

			private async void Refresh()
			{
				var journal = model.eventJournal;
				// The selected events are captured once, so changing the selection during a
				// refresh does not change which journals are read.
				var events = journal.Events.Where(e => e.IsSelected).ToArray();
				journal.RefreshProgressBar.Maximum = events.Length;
				journal.RefreshProgressBar.Progress = 0;
				// These maps are filled on the connection task and applied to the bound
				// collections only after the await.
				var read = new Dictionary<EventJournalModel.Event, List<ElectroMeterAdapter.JournalRecord>>();
				var failed = new Dictionary<EventJournalModel.Event, string>();
				var driver = model.CreateDriver();
				await model.CreateConnectionTask(() =>
				{
					foreach (var e in events)
					{
						Log.Message("Чтение журнала «{0}» устройства «{1}»...", LoggerLevel.Progress, e.Info.Name, model);
						var records = new List<ElectroMeterAdapter.JournalRecord>();
						// Each event gets its own DriverProcessing call, so a failure on one
						// journal records its message and the loop goes on to the next event.
						var failure = model.DriverProcessing(() =>
						{
							// Pages of JOURNAL_RECORDS_PER_PACKET; a short page is the last one.
							while (true)
							{
								// The offset is the number of records read so far. With a page
								// size of N, 2N + 3 records take pages of N, N and 3. Exactly N
								// records need a second request that returns an empty page.
								var page = driver.NetReadEventJournal(e.Info.Index, records.Count, ElectroMeterAdapter.JOURNAL_RECORDS_PER_PACKET);
								records.AddRange(page);
								if (page.Length < ElectroMeterAdapter.JOURNAL_RECORDS_PER_PACKET)
								{
									break;
								}
							}
						});
						if (failure is null)
						{
							read[e] = records;
							Log.Message("Прочитано записей: {0}", LoggerLevel.Success, records.Count);
						}
						else
						{
							failed[e] = failure.Message;
						}
					}
				});
				view.RefreshCommand.AsyncFinalize();

				// The collections are bound to the view, so they change here, after the connection task.
				foreach (var e in events)
				{
					// Progress advances while results are applied in the UI phase, not during the
					// device reads.
					journal.RefreshProgressBar.Progress++;
					if (failed.TryGetValue(e, out var message))
					{
						e.IsStatusError = true;
						e.Status = message;
						continue;
					}
					// An event that is in neither map, because the connection task did not reach
					// it, keeps its old records and status.
					if (!read.TryGetValue(e, out var records))
					{
						continue;
					}
					// ToArray takes a snapshot so AllRecords can be changed while removing this
					// event's old records.
					foreach (var old in journal.AllRecords.Where(r => r.Parent == e).ToArray())
					{
						journal.AllRecords.Remove(old);
					}
					foreach (var record in records)
					{
						journal.AllRecords.Add(new EventJournalModel.Record(e, record.StartDateTime)
						{
							EndDateTime = record.EndDateTime,
							DetailsRaw = record.Extension,
						});
					}
					e.IsStatusError = false;
					// Every successful read replaces the status, including the no-events case.
					e.Status = records.Count == 0 ? EventJournalModel.Event.STATUS_NO_EVENTS : $"записей: {records.Count}";
				}
			}

			private async void Remove()
			{
				var journal = model.eventJournal;
				var events = journal.Events.Where(e => e.IsSelected).ToArray();
				journal.RemoveProgressBar.Maximum = events.Length;
				journal.RemoveProgressBar.Progress = 0;
				var cleared = new List<EventJournalModel.Event>();
				var driver = model.CreateDriver();
				await model.CreateConnectionTask(() =>
				{
					// All clears run in one privileged block. If a clear call throws, the loop
					// ends and only events already added to cleared are updated below.
					model.DriverProcessingPrivileged(() =>
					{
						foreach (var e in events)
						{
							Log.Message("Очистка журнала «{0}» устройства «{1}»...", LoggerLevel.Progress, e.Info.Name, model);
							driver.NetClearEventJournal(e.Info.Index);
							cleared.Add(e);
						}
					});
				});
				view.RemoveCommand.AsyncFinalize();

				foreach (var e in cleared)
				{
					journal.RemoveProgressBar.Progress++;
					// Records are removed locally only for journals whose clear call returned.
					foreach (var old in journal.AllRecords.Where(r => r.Parent == e).ToArray())
					{
						journal.AllRecords.Remove(old);
					}
					e.IsStatusError = false;
					e.Status = EventJournalModel.Event.STATUS_NO_EVENTS;
				}
			}
		}

		#endregion

		#region Параметры

		/// <summary>
		/// Параметры, общие для одно- и трёхфазных счётчиков.
		/// </summary>
		protected static class Params
		{
			public static readonly ParamKindInfo SerialNumber;

			public static readonly ParamKindInfo Temperature;

			public static readonly ParamKindInfo BatteryVoltage;

			static Params()
			{
				// The serial number goes into SharedParamGroup. Temperature and battery voltage go
				// into the local "Прибор" group created below.
				var serial = new DriverPropertyParamDataInfo("3f1e2a7b-8c4d-4e6f-9a0b-1c2d3e4f5a61", "Заводской номер", InfoValueGroup.Default,
					UnsignedValueFormat.Rank8, ValueUnit.Empty, new(1.1, null), "NetSerialNumber");
				SharedParamGroup.AddChilds(serial);
				SerialNumber = new(serial, CurrentValueKind.ReadOnly);

				var pgroup = new ParamGroupInfo("7b2c9d4e-1f3a-4b5c-8d6e-9f0a1b2c3d42", "Прибор");

				var temperature = new DriverPropertyParamDataInfo("5d4c3b2a-1f0e-4d9c-8b7a-6f5e4d3c2b13", "Температура", AccountValueGroup.Instant,
					RealValueFormat.Rank0, ValueUnit.Celsius, new(1, null), "NetMcuTemperature");
				pgroup.AddChilds(temperature);
				Temperature = new(temperature, CurrentValueKind.ReadOnly);

				var battery = new DriverPropertyParamDataInfo("2e3f4a5b-6c7d-4e8f-9a0b-c1d2e3f4a5b6", "Напряжение батареи", AccountValueGroup.Instant,
					RealValueFormat.Rank3, ValueUnit.Volt, new(1, null), "NetBatteryVoltage");
				pgroup.AddChilds(battery);
				BatteryVoltage = new(battery, CurrentValueKind.ReadOnly);
			}

			/// <summary>
			/// Энергия по тарифам: текущие показания, суточный и месячный архивы.
			/// </summary>
			public static class TariffParameters
			{
				public static readonly IList<ParamKindInfo> EnergyActive;

				public static readonly IList<ParamKindInfo> EnergyReactive;

				public static readonly IList<ParamKindInfo> Reverse;

				/// <summary>
				/// Сумма по тарифам, для интервального архива.
				/// </summary>
				public static readonly ParamDataInfo ArchiveSummActiveParam;

				public static readonly ParamDataInfo ArchiveSummReactiveQ1Param;

				public static readonly ParamDataInfo ArchiveSummReactiveQ4Param;

				static TariffParameters()
				{
					var energy = new ParamGroupInfo("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c01", "Энергия");
					var active = new ParamGroupInfo("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c02", "Активная");
					var q1 = new ParamGroupInfo("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c03", "Реактивная Q1");
					var q4 = new ParamGroupInfo("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c04", "Реактивная Q4");
					var reverse = new ParamGroupInfo("0a1b2c3d-4e5f-4a6b-8c7d-9e0f1a2b3c05", "Активная выданная");
					energy.AddChilds(active, q1, q4, reverse);

					var energyActive = new List<ParamKindInfo>();
					var energyReactive = new List<ParamKindInfo>();
					var energyReverse = new List<ParamKindInfo>();

					// Creates one channel parameter in the given group and adds three read-only
					// kinds to the list: current value, Day1 archive and Month1 archive.
					ParamDataInfo add(ParamGroupInfo group, List<ParamKindInfo> list, string id, string name, ValueUnit unit, PulsarDeviceDriver.ChannelInfo channel)
					{
						var data = new ChannelParamDataInfo(id, name, AccountValueGroup.Integral, RealValueFormat.Rank2, unit, new(1.3, null), channel);
						group.AddChilds(data);
						list.Add(new(data, CurrentValueKind.ReadOnly));
						list.Add(new(data, ArchiveValueKind.Day1));
						list.Add(new(data, ArchiveValueKind.Month1));
						return data;
					}

					var blocks = ElectroMeterDriver.Channels.Tariff;
					// Every tariff block adds four parameters. The Q1 and Q4 parameters both go
					// into EnergyReactive.
					for (int i = 0; i < blocks.Length; i++)
					{
						// Ids append i as two digits, so tariff index 0 ends in 00 and index 3
						// ends in 03.
						add(active, energyActive, $"6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d4e{i:D2}", $"Тариф {i + 1}", ValueUnit.KWattH, blocks[i].Active);
						add(q1, energyReactive, $"6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d4f{i:D2}", $"Тариф {i + 1}", ValueUnit.KWarH, blocks[i].ReactiveQ1);
						add(q4, energyReactive, $"6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d50{i:D2}", $"Тариф {i + 1}", ValueUnit.KWarH, blocks[i].ReactiveQ4);
						// Indexes TariffReverse by the length of Tariff, so TariffReverse must be
						// at least as long as Tariff.
						add(reverse, energyReverse, $"6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d51{i:D2}", $"Тариф {i + 1}", ValueUnit.KWattH, ElectroMeterDriver.Channels.TariffReverse[i].Active);
					}

					var summ = ElectroMeterDriver.Channels.TariffSumm;
					// The sum ids reuse the tariff prefixes with the suffix 10, the text index 10
					// would produce. They stay distinct only while Tariff has at most 10 blocks.
					// The reverse group gets no sum.
					ArchiveSummActiveParam = add(active, energyActive, "6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d4e10", "Сумма", ValueUnit.KWattH, summ.Active);
					ArchiveSummReactiveQ1Param = add(q1, energyReactive, "6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d4f10", "Сумма", ValueUnit.KWarH, summ.ReactiveQ1);
					ArchiveSummReactiveQ4Param = add(q4, energyReactive, "6c1d2e3f-4a5b-4c6d-8e7f-0a1b2c3d5010", "Сумма", ValueUnit.KWarH, summ.ReactiveQ4);

					// Each list holds the tariff kinds in order followed by the sum kinds, three
					// kinds per parameter.
					EnergyActive = energyActive;
					EnergyReactive = energyReactive;
					Reverse = energyReverse;
				}
			}

			/// <summary>
			/// Лимиты журналов качества сети.
			/// </summary>
			public static class JournalLimits
			{
				public static readonly ParamGroupInfo VisualGroup = new ParamGroupInfo("8d7c6b5a-4f3e-4d2c-9b1a-0f9e8d7c6b21", "Лимиты журналов");
			}
		}

		#endregion
	}
}
