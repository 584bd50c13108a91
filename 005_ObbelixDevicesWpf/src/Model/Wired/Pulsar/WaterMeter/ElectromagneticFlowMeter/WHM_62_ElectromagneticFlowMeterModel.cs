/*
 * Models the WHM-62 flow meter. Identification checks product 62, then reads the serial number and
 * address plus two optional facts into stored properties: whether reverse flow is counted and how
 * deep the event log is. Those stored values shape the model: the reverse volume parameters appear
 * only when reverse flow is on, and the event journal is offered only when the depth is above
 * zero. Two dashboards show stored facts and a refreshable state read from the driver, and the
 * serial number read is answered from storage rather than the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectromagneticFlowMeter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using DashboardModel = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectromagneticFlowMeter
{
	/// <summary>
	/// Электромагнитный расходомер WHM-62 (продукт 62): объёмы прямого и обратного потока, расход,
	/// параметры двух импульсных выходов; журнал событий, если у прибора есть его глубина.
	/// </summary>
	[PulsarDeviceSupportPassword, PulsarDeviceSupportDateTime, PulsarDeviceSupportNetAddress]
	public sealed class WHM_62_ElectromagneticFlowMeterModel : PulsarIotDeviceModel, IPulsarSerialResponsible
	{
		private static readonly UintPropertyDeviceInfo serialNumberProperty = new UintPropertyDeviceInfo("8e0a2c4e-6b1d-4f39-a5c7-1e3a5c7e9b20", 0);

		/// <summary>
		/// Stays 0 if the optional read during identification fails, which turns the event journal
		/// off.
		/// </summary>
		private static readonly UintPropertyDeviceInfo eventJournalArchiveDepthProperty = new UintPropertyDeviceInfo("8e0a2c4e-6b1d-4f39-a5c7-1e3a5c7e9b21", 0);

		/// <summary>
		/// Defaults to false, so a failed optional read hides the reverse volume parameters.
		/// </summary>
		private static readonly BoolPropertyDeviceInfo isReverseFlowEnabledProperty = new BoolPropertyDeviceInfo("8e0a2c4e-6b1d-4f39-a5c7-1e3a5c7e9b22", false);

		/// <summary>
		/// All three properties are registered with the factory, so the values found during
		/// identification persist in the storage passed to the constructor.
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
			"0c2e4a6c-8d1f-4b5a-9e7c-3a5c7e9b1d42",
			serialNumberProperty,
			eventJournalArchiveDepthProperty,
			isReverseFlowEnabledProperty);

		/// <summary>
		/// Биты флагов ошибок (канал 7).
		/// </summary>
		private static readonly Dictionary<byte, string> errorsNames = new Dictionary<byte, string>()
		{
			{ 0, "Сброс" },
			{ 1, "Внутренняя память" },
			{ 2, "Внешняя память" },
			{ 3, "Батарея питания" },
			{ 4, "Часовой кварц" },
			{ 5, "Трансивер" },
			{ 6, "Отсутствие сигнала" },
			{ 7, "Реверсивный поток воды" },
			{ 8, "Нет воды" },
			{ 9, "Низкий расход" },
			{ 10, "Высокий расход" },
			{ 11, "Катушка расходомера" },
		};

		private readonly DashboardModel aboutDashboard;

		private readonly DashboardModel stateDashboard;

		private WHM_62_ElectromagneticFlowMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
			summaryInfo.IconName = "062";
			SerialNumber = storage.Get(serialNumberProperty);

			aboutDashboard = new DashboardModel() { Name = "Об устройстве" };
			// The serial is padded to eight digits, so 1234 shows as "00001234".
			aboutDashboard.Add("Заводской номер", SerialNumber.ToString("D8"));
			aboutDashboard.Add("Учёт обратного потока", storage.Get(isReverseFlowEnabledProperty) ? "Включен" : "Выключен");
			// Inserted at position 0 so the device facts appear ahead of any dashboard already in
			// the list.
			summaryInfo.Dashboards.Insert(0, aboutDashboard);

			// Items 0 to 2 are battery voltage, coil current and overconsumption;
			// RefreshStateDashboard writes them by these indexes.
			stateDashboard = new DashboardModel() { Name = "Состояние" };
			stateDashboard.Add("Напряжение батареи", "Не прочитано");
			stateDashboard.Add("Ток катушки", "Не прочитано");
			stateDashboard.Add("Потребление сверх нормы", "Не прочитано");
			stateDashboard.RefreshCommand = new AsyncCommand(RefreshStateDashboard);
			summaryInfo.Dashboards.Add(stateDashboard);
		}

		public uint SerialNumber { get; }

		public override string FriendlyName => GetFriendlyName(DeviceGroup.WaterMeter, Manufacturer.Pulsar, "WHM-62");

		public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.WaterMeter);

		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				// Unlike in Params.All, the serial number is yielded on its own and always first.
				yield return Params.SerialNumberParameter;
				foreach (var item in base.ParamSet)
					yield return item;
				foreach (var item in Params.All)
					yield return item;
				// The flag is read from storage on every enumeration, so the list follows the
				// stored value.
				if (Storage.Get(isReverseFlowEnabledProperty))
					foreach (var item in Params.ReverseFlow)
						yield return item;
			}
		}

		protected override PulsarDeviceDriver CreatePulsarDriver() => CreateDriver();

		public new WHM_62_ElectromagneticFlowMeterDriver CreateDriver() => CreateDriver<WHM_62_ElectromagneticFlowMeterDriver>();

		/// <summary>
		/// The depth comes from identification; 0, including after a failed read, means no journal.
		/// </summary>
		protected override bool CheckEventJournalSupported() => Storage.Get(eventJournalArchiveDepthProperty) > 0;

		protected override List<EventModel> GetEvents()
		{
			// Two fixed single events come first, then one error event per errorsNames bit, keyed
			// by the bit number.
			var events = new List<EventModel>()
			{
				EventModel.CreateSingle("Прибор", "Запись даты и времени", 0xE905, null, CategoryKind.Info),
				EventModel.CreateSingle("Прибор", "Сброс микроконтроллера", 0xEA00, null, CategoryKind.Info),
			};
			foreach (var error in errorsNames)
			{
				// Bits 0 to 5 rank as alarms and higher bits as warnings: bit 3 (battery) is an
				// alarm and bit 8 (no water) is a warning.
				events.Add(EventModel.CreateError("Прибор", error.Value, error.Key, error.Key < 6 ? CategoryKind.Alarm : CategoryKind.Warning));
			}
			return events;
		}

		private async void RefreshStateDashboard()
		{
			// Each value stays null if the connection task fails before reading it, and it then
			// shows as "н/д".
			ushort? battery = null;
			float? coil = null;
			bool? overcurrent = null;
			var driver = CreateDriver();
			await CreateConnectionTask(() =>
			{
				Log.Message("Чтение состояния устройства «{0}»...", LoggerLevel.Progress, this);
				battery = driver.NetBatteryVoltage;
				coil = driver.NetCurrentMagneticCoil;
				overcurrent = driver.NetIsOvercurrent;
				Log.Message("Состояние успешно прочитано", LoggerLevel.Success);
			});
			// Finalized before the items are updated, whether or not the reads succeeded.
			stateDashboard.RefreshCommand.AsyncFinalize();

			stateDashboard.Items[0].Content = battery.HasValue ? $"{battery} мВ" : "н/д";
			// The coil current is shown without a unit, as the plain float text.
			stateDashboard.Items[1].Content = coil.HasValue ? $"{coil}" : "н/д";
			stateDashboard.Items[2].Content = overcurrent.HasValue ? (overcurrent.Value ? "Да" : "Нет") : "н/д";
		}

		/// <summary>
		/// The serial number read is answered from the stored value.
		/// </summary>
		protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			// Only the first serial read is removed from the batch and answered from the stored
			// SerialNumber; the remaining tasks go to the base.
			var task = source.OfType<ReadCurrentParamTaskInfo>().FirstOrDefault(t => Equals(t.ParamKind, Params.SerialNumberParameter));
			if (task != null)
			{
				source.Remove(task);
				task.Execute(this, () => task.ResultReceive(this, new ParamTaskValue(ValueData.FromUnsigned(SerialNumber))));
			}
			base.ExecuteParamTask(source);
		}

		private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
		{
			public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
			{
			}

			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) => new WHM_62_ElectromagneticFlowMeterModel(storage);

			public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				if (propertyScope[VersionProperty] is not VersionInfo version)
					return new PropertyIdentifyDeviceFeedback(VersionProperty);

				// A version with any other product code is not claimed by this factory.
				if (version.Product != 62)
					return null;

				var device = (PulsarDeviceModel)context;
				var driver = device.CreateDriver<WHM_62_ElectromagneticFlowMeterDriver>();
				var failure = device.DriverProcessing(() =>
				{
					Log.Message("Чтение заводского номера устройства «{0}»...", LoggerLevel.Progress, device);
					var serialNumber = driver.NetSerialNumber;
					Log.Message("Успешно прочитан заводской номер «{0}»", LoggerLevel.Success, serialNumber);
					// A zero serial is replaced by the driver's address, so a device with serial 0
					// at address 5 is stored with serial 5.
					propertyScope.Set(serialNumberProperty, serialNumber == 0 ? driver.Address : serialNumber);
					propertyScope.Set(AddressProperty, driver.NetAddress);

					// Optional reads: a failure leaves the default (no journal, no reverse flow).
					try
					{
						propertyScope.Set(isReverseFlowEnabledProperty, driver.NetIsReverseFlowEnabled);
						// The reads run in order, so if the depth read throws after the reverse
						// flag was set, the flag stays set and only the depth keeps its default of
						// 0.
						propertyScope.Set(eventJournalArchiveDepthProperty, (uint)driver.NetArchivingDepthInfo.EventLogDepth);
					}
					catch (Exception ex)
					{
						// The exception is caught inside the driver call, so it never turns
						// identification into a failure.
						Log.Message("Не удалось прочитать дополнительные сведения: {0}", LoggerLevel.Warning, ex.Message);
					}
				});

				return failure is null ? new SuccessIdentifyDeviceFeedback(Info) : null;
			}

			public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				// Only device identification is supported; a request for a single property always
				// throws.
				throw new NotSupportedException();
			}
		}

		private static class Params
		{
			/// <summary>
			/// All and ReverseFlow are filled once in the static constructor; ReverseFlow holds
			/// only the reverse volume channel and its archive kinds.
			/// </summary>
			public static readonly List<ParamKindInfo> All = new List<ParamKindInfo>();

			public static readonly List<ParamKindInfo> ReverseFlow = new List<ParamKindInfo>();

			public static readonly ParamKindInfo SerialNumberParameter;

			static Params()
			{
				var volumes = new ParamGroupInfo("4a6c8e0a-2b3d-4f57-9e1c-6a8c0e2a4c70", "Объёмы");
				var device = new ParamGroupInfo("4a6c8e0a-2b3d-4f57-9e1c-6a8c0e2a4c71", "Прибор");
				var outputs = new ParamGroupInfo("4a6c8e0a-2b3d-4f57-9e1c-6a8c0e2a4c72", "Импульсные выходы");

				var serial = new ParamDataInfo("4a6c8e0a-2b3d-4f57-9e1c-6a8c0e2a4c73", "Заводской номер", InfoValueGroup.Default,
					UnsignedValueFormat.Rank8, ValueUnit.Empty, new ParamVisualInfo(1.1, null));
				device.AddChilds(serial);
				SerialNumberParameter = new ParamKindInfo(serial, CurrentValueKind.ReadOnly);

				// Takes the target list so the reverse volume can go to ReverseFlow; archived
				// channels get month, day and hour kinds in that order.
				void channel(List<ParamKindInfo> list, ParamGroupInfo group, string id, string name, ValueGroup valueGroup, ValueFormat format, ValueUnit unit, PulsarDeviceDriver.ChannelInfo info, bool archive)
				{
					var data = new ChannelParamDataInfo(id, name, valueGroup, format, unit, new ParamVisualInfo(2), info);
					group.AddChilds(data);
					list.Add(new ParamKindInfo(data, CurrentValueKind.ReadOnly));
					if (archive)
					{
						list.Add(new ParamKindInfo(data, ArchiveValueKind.Month1));
						list.Add(new ParamKindInfo(data, ArchiveValueKind.Day1));
						list.Add(new ParamKindInfo(data, ArchiveValueKind.Hour1));
					}
				}

				// The path names nested driver members, such as "Output1" then "WorkingMode" for
				// an output's mode; every property goes into All.
				void property(ParamGroupInfo group, string id, string name, ValueGroup valueGroup, ValueFormat format, ValueUnit unit, ValueKind kind, params string[] path)
				{
					var data = new DriverPropertyParamDataInfo(id, name, valueGroup, format, unit, new ParamVisualInfo(2), path);
					group.AddChilds(data);
					All.Add(new ParamKindInfo(data, kind));
				}

				// Three decimals with a range of 0 to 99999.999, shared by the direct and reverse
				// volumes.
				var volume = new RealValueFormat(3, (0, 99999.999));
				channel(All, volumes, "6c8e0a2c-4d5f-4a79-b03e-8c0e2a4c6e01", "Объём подачи, прямой", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, WHM_62_ElectromagneticFlowMeterDriver.InputPipeVolumeChannelInfo, true);
				channel(ReverseFlow, volumes, "6c8e0a2c-4d5f-4a79-b03e-8c0e2a4c6e02", "Объём подачи, реверсный", AccountValueGroup.Integral, volume, ValueUnit.CubicMeter, WHM_62_ElectromagneticFlowMeterDriver.InputPipeReverseVolumeChannelInfo, true);
				channel(All, device, "6c8e0a2c-4d5f-4a79-b03e-8c0e2a4c6e03", "Время нормальной работы", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Minute, WHM_62_ElectromagneticFlowMeterDriver.DurationNormalOperationChannelInfo, false);
				channel(All, device, "6c8e0a2c-4d5f-4a79-b03e-8c0e2a4c6e04", "Ошибки", AccountValueGroup.Interval, new ErrorMaskValueFormat(errorsNames), ValueUnit.Empty, WHM_62_ElectromagneticFlowMeterDriver.ErrorFlagsChannelInfo, false);

				property(volumes, "8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8a01", "Расход", AccountValueGroup.Instant, RealValueFormat.Rank4, ValueUnit.CubicMeterPerHour, CurrentValueKind.ReadOnly, "NetConsumption");
				property(device, "8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8a02", "Время работы", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Minute, CurrentValueKind.ReadOnly, "NetWorkingDuration");
				property(device, "8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8a03", "Время работы с ошибками", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Minute, CurrentValueKind.ReadOnly, "NetWorkingWithErrorsDuration");
				property(device, "8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8a04", "Напряжение батареи", AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Millivolt, CurrentValueKind.ReadOnly, "NetBatteryVoltage");
				property(device, "8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8a05", "Температура прибора", AccountValueGroup.Instant, SignedValueFormat.Default, ValueUnit.Celsius, CurrentValueKind.ReadOnly, "NetMicrocontrollerTemperature");
				property(device, "8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8a06", "Ошибок за последний час", AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Empty, CurrentValueKind.ReadOnly, "NetErrorsByLastHour");

				// Builds four parameters per output; each id ends with the output number followed
				// by the item number, so output 2's pulse duration ends in "8b23".
				for (int output = 1; output <= 2; output++)
				{
					var name = $"Output{output}";
					// The mode list maps each enum value's integer to its friendly name.
					property(outputs, $"8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8b{output}1", $"Выход {output}, режим", ConfigValueGroup.Default,
						new VariantValueFormat(EnumHelper<WHM_62_ElectromagneticFlowMeterDriver.PulseOutputParameters.PulseOutputWorkingMode>.Values.ToDictionary(v => (int)v, v => v.FriendlyName())),
						ValueUnit.Empty, CurrentValueKind.ReadWrite, name, "WorkingMode");
					property(outputs, $"8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8b{output}2", $"Выход {output}, вес импульса", ConfigValueGroup.Default, RealValueFormat.Rank4, ValueUnit.LitersPerPulse, CurrentValueKind.ReadWrite, name, "Weight");
					property(outputs, $"8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8b{output}3", $"Выход {output}, длительность импульса", ConfigValueGroup.Default, UnsignedValueFormat.Default, ValueUnit.Millisecond, CurrentValueKind.ReadWrite, name, "Duration");
					property(outputs, $"8e0a2c4e-6f7a-4b91-a25e-0e2a4c6e8b{output}4", $"Выход {output}, инверсия", ConfigValueGroup.Default, BoolValueFormat.YesNo, ValueUnit.Empty, CurrentValueKind.ReadWrite, name, "IsInversion");
				}
			}
		}
	}
}
