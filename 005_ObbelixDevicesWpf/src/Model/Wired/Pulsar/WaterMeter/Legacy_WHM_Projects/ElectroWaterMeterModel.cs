/*
 * Describes a family of Pulsar water meters, their readable parameters and their summary
 * dashboards. The static constructor builds parameter descriptors once for all instances, and
 * ParamSet combines the base set, the common list and entries that match the device's exact
 * product and modification. Each instance adds three dashboards to the summary view. Their refresh
 * commands open a connection, read through a driver from the subclass's CreateDriver, store the
 * values in private caches and then copy those values into dashboard items. Subclasses supply the
 * driver and EncodeErrors, which turns raw error masks into Errors flags.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Legacy_WHM_Projects
{
	/// <summary>
	/// Abstract base. Concrete versions must supply CreateDriver, which every read and the error
	/// reset use, and EncodeErrors for decoding both error masks.
	/// </summary>
	[PulsarDeviceSupportPassword]
	[PulsarDeviceSupportDateTime]
	[PulsarDeviceSupportNetAddress]
	public abstract class ElectroWaterMeterModel : PulsarIotDeviceModel
	{
		/// <summary>
		/// Runs once per type, so every instance shares these descriptor objects. The same
		/// volumeParam is reused for the current value and for the hour, day and month archive
		/// kinds.
		/// </summary>
		static ElectroWaterMeterModel()
		{
			ChannelParamDataInfo volumeParam = new ChannelParamDataInfo(
					id: "30ac503e-1d6f-47da-b8a9-86d0383264d2",
					name: "Объём",
					group: AccountValueGroup.Integral,
					format: RealValueFormat.Rank3,
					unit: ValueUnit.CubicMeter,
					visual: new ParamVisualInfo(1),
					channel: ElectroWaterMeterDriver.VolumeChannelInfo);

			ChannelParamDataInfo flowRateParam = new ChannelParamDataInfo(
					id: "a56142e8-4f47-45df-b43d-aa50a6f7c5f2",
					name: "Расход",
					group: AccountValueGroup.Instant,
					format: RealValueFormat.Default,
					unit: ValueUnit.CubicMeterPerHour,
					visual: new ParamVisualInfo(1),
					channel: ElectroWaterMeterDriver.ConsumptionChannelInfo);


			// Its name is the same constant used as the battery-voltage dashboard header, so both
			// show the same label.
			DriverPropertyParamDataInfo netBatteryVoltageParamData = new DriverPropertyParamDataInfo(
					id: "231e2f16-6012-4a02-9c4e-a2e3ab7502a1",
					name: NAME_ITEM_BATTERY_VOLTAGE,
					group: AccountValueGroup.Instant,
					format: UnsignedValueFormat.Default,
					unit: ValueUnit.Millivolt,
					visual: new ParamVisualInfo(1.7),
					driverPropertyName: new string[] { nameof(ElectroWaterMeterDriver.NetBatteryVoltage) });


			// Only the two threshold leaves appear in the parameter list below, both as ReadWrite.
			// The group is reached through them after AddChilds.
			ParamGroupInfo thresholdParamsGroup = new ParamGroupInfo(
					id: "3b32bc33-6b17-4860-83a3-791ea89bad78",
					name: "Порог контроля расхода");
			DriverPropertyParamDataInfo minFlowThresholdParam = new DriverPropertyParamDataInfo(
					id: "f708db31-5714-4fe6-9c78-76132877ed89",
					name: "Минимум",
					group: ConfigValueGroup.Default,
					format: RealValueFormat.Default,
					unit: ValueUnit.CubicMeterPerHour,
					visual: new ParamVisualInfo(1),
					driverPropertyName: new string[] { nameof(ElectroWaterMeterDriver.NetMinimumFlowControlThreshold) });
			DriverPropertyParamDataInfo maxFlowThresholdParam = new DriverPropertyParamDataInfo(
					id: "0803b502-9b2d-4682-a8e4-9d3054b365c5",
					name: "Максимум",
					group: ConfigValueGroup.Default,
					format: RealValueFormat.Default,
					unit: ValueUnit.CubicMeterPerHour,
					visual: new ParamVisualInfo(1),
					driverPropertyName: new string[] { nameof(ElectroWaterMeterDriver.NetMaximumFlowControlThreshold) });

			thresholdParamsGroup.AddChilds(minFlowThresholdParam);
			thresholdParamsGroup.AddChilds(maxFlowThresholdParam);


			// The M-Bus address in this group is only exposed through versionSpecificParameters,
			// never through the common list.
			ParamGroupInfo interfaceParamsGroup = new ParamGroupInfo(
					id: "0f343f66-e07c-4676-8954-1760042109ce",
					name: "Интерфейсы подключения");
			DriverPropertyParamDataInfo mBusAdressParamData = new DriverPropertyParamDataInfo(
					id: "e551e08c-249e-44e9-8a74-64ebda2b1f9f",
					name: "Сетевой адрес M-Bus",
					group: ConfigValueGroup.Default,
					format: UnsignedValueFormat.Default,
					unit: ValueUnit.Empty,
					visual: new ParamVisualInfo(1),
					driverPropertyName: new string[] { nameof(ElectroWaterMeterDriver.NetMBusAddress) });

			interfaceParamsGroup.AddChilds(mBusAdressParamData);


			parameters = new ParamKindInfo[]
			{
				// Архивы
				new ParamKindInfo(
						volumeParam,
						CurrentValueKind.ReadOnly),
				new ParamKindInfo(
						volumeParam,
						ArchiveValueKind.Hour1),
				new ParamKindInfo(
						volumeParam,
						ArchiveValueKind.Day1),
				new ParamKindInfo(
						volumeParam,
						ArchiveValueKind.Month1),
				// Мгновенные значения
				new ParamKindInfo(
						flowRateParam,
						CurrentValueKind.ReadOnly),
				// Состояние
				new ParamKindInfo(
						netBatteryVoltageParamData,
						CurrentValueKind.ReadOnly),
				// Настройка
				new ParamKindInfo(
						minFlowThresholdParam,
						CurrentValueKind.ReadWrite),
				new ParamKindInfo(
						maxFlowThresholdParam,
						CurrentValueKind.ReadWrite),
			};

			// This entry is included only when Version.Product is exactly 16 and
			// Version.Modification is exactly 2. Any other pair, such as 16 with 3, leaves the
			// M-Bus address out.
			versionSpecificParameters = new VersionSpecificParameter[]
			{
				// Интерфейсы подключения для определённых версий
				new VersionSpecificParameter(16, 2, new ParamKindInfo(
						mBusAdressParamData,
						CurrentValueKind.ReadWrite)),
			};
		}

		/// <summary>
		/// ResetStoredErrorsCommand must be assigned before InitializeUiElements. That method
		/// passes the command to the errors dashboard's reset action, which would otherwise get
		/// null.
		/// </summary>
		internal ElectroWaterMeterModel(PropertyDeviceInfoStorage storage)
			: base(storage)
		{
			summaryInfo.IconName = "016";
			Address = storage.Get(AddressProperty);
			ResetStoredErrorsCommand = new AsyncCommand(ResetStoredErrors);
			InitializeUiElements();
		}


		public static readonly ClassDeviceInfo Info = new ClassDeviceInfo(
			id: "2b56020e-8784-41cc-a89b-29e648dec8b3",
			childs: new BaseDeviceInfo[]
			{
				ElectroWaterMeterV16Model.Info,
				ElectroWaterMeterV32Model.Info
			});
		public override string FriendlyName
		{
			get
			{
				return GetFriendlyName(DeviceGroup.WaterMeter, Manufacturer.Pulsar);
			}
		}

		public override string SmallIconKey
		{
			get
			{
				return DeviceGroupHelper.GetIconKey(DeviceGroup.WaterMeter);
			}
		}

		/// <summary>
		/// Evaluated lazily, so Version is read each time the set is enumerated, not when the model
		/// is built. Entries come in this order: base, common, then matching version-specific ones.
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				foreach (var param in base.ParamSet)
					yield return param;
				foreach (var param in parameters)
					yield return param;
				foreach (var param in versionSpecificParameters)
				{
					if (Version.Product == param.Product && Version.Modification == param.Modification)
						yield return param.Parameter;
				}
			}
		}

		public override ParamVisualInfo ParamProviderVisualInfo { get { return new ParamVisualInfo(2); } }

		public override string ParamProviderName { get { return ToString(); } }

		/// <summary>
		/// Called twice per error read, once for the current mask and once for the saved mask, so
		/// one mapping must fit both.
		/// </summary>
		protected abstract Errors EncodeErrors(uint errorMask);

		public abstract ElectroWaterMeterDriver CreateDriver();

		protected override PulsarDeviceDriver CreatePulsarDriver()
		{
			return CreateDriver();
		}

		/// <summary>
		/// One flag per error row on the errors dashboard. Each row shows the current value and
		/// then the saved value.
		/// </summary>
		protected class Errors
		{
			public bool HardwareMalfunction { get; set; } // Аппаратная неисправность (Error / SystemMalfunction)

			public bool Reset { get; set; } // Сброс

			public bool LowBatteryVoltage { get; set; } // Разряд батареи

			public bool Transceiver { get; set; } // Неисправность трансивера

			public bool FlowMeter { get; set; } // Неисправность расходомера

			public bool ConsumptionAboveThreshold { get; set; } // Расход выше порога

			public bool ConsumptionBelowThreshold { get; set; } // Расход ниже порога

			public bool ReverseFlow { get; set; } // Обратный поток

			public bool MagnetDetector { get; set; } // Поднесение магнита
		}


		/// <summary>
		/// Matches on the exact header text and returns the first hit, or null if no item carries
		/// that header.
		/// </summary>
		protected DashboardItem GetDashboardItemByName(DashboardModel dashboard, string name)
		{
			return dashboard.Items.FirstOrDefault(i => i.Header.Equals(name));
		}

		/// <summary>
		/// Items are created with null content and filled later by the Update methods. Inserting at
		/// indices 1, 2 and 3 keeps the three dashboards in this order, right after whatever sits
		/// at index 0.
		/// </summary>
		private void InitializeUiElements()
		{
			modificationDashboard.Add(NAME_ITEM_AVAILABLE_INTERFACES, null);

			deviceStateDashboard.Add(NAME_ITEM_BATTERY_VOLTAGE, null);

			errorsDashboard.Add(NAME_ITEM_ERROR_RESET, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_HARDWARE_MALFUNCTION, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_LOW_BATTERY, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_RADIO_UNIT, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_FLOW_METER, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_HIGH_CONSUMPTION, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_LOW_CONSUMPTION, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_REVERSE_FLOW, null);
			errorsDashboard.Add(NAME_ITEM_ERROR_MAGNET_DETECTOR, null);

			summaryInfo.Dashboards.Insert(1, modificationDashboard);
			summaryInfo.Dashboards.Insert(2, deviceStateDashboard);
			summaryInfo.Dashboards.Insert(3, errorsDashboard);

			// "Состояние"

			deviceStateDashboard.RefreshCommand = new AsyncCommand(async () =>
			{
				// The item is updated only after the awaited read and finalizing the command. It
				// then shows whatever Voltage holds, which is "н/д" if nothing was stored.
				await CreateConnectionTask(ReadBatteryVoltage);
				AsyncCommandHelper.AsyncFinalize(deviceStateDashboard.RefreshCommand);
				UpdateVoltageDashboardItem();
			});

			// "Ошибки"

			errorsDashboard.RefreshCommand = new AsyncCommand(async () =>
			{
				// Same pattern as the state dashboard, for the two error masks.
				await CreateConnectionTask(ReadErrors);
				AsyncCommandHelper.AsyncFinalize(errorsDashboard.RefreshCommand);
				UpdateErrorsDashboardItems();
			});
			// The action uses the same header as the reset error row, so it is tied to that row by
			// name.
			errorsDashboard.Actions.Add(new DashboardCommand(NAME_ITEM_ERROR_RESET, ResetStoredErrorsCommand, "сбросить накопленные ошибки"));


			// From now on, each summary request either redraws from the caches or starts a read.
			SummaryInfoRequired += UpdateSummaryInfoHandler;
		}

		private void UpdateAvailableInterfaces()
		{
			// Only the last decimal digit of the modification selects the interface. For example,
			// 12 gives 2 (M-Bus) and 27 gives 7 (NB-IoT). Digits 8 and 9, and the negative
			// remainders that negative values produce, fall to the default text.
			int modificationCode = Version.Modification % 10;
			switch (modificationCode)
			{
				case 0:
					AvailableInterfaces = "Нет";
					break;
				case 1:
					AvailableInterfaces = "RS-485";
					break;
				case 2:
					AvailableInterfaces = "M-Bus";
					break;
				case 3:
					AvailableInterfaces = "IoT";
					break;
				case 4:
					AvailableInterfaces = "LoRa WAN";
					break;
				case 5:
					AvailableInterfaces = "Импульсный выход";
					break;
				case 6:
					AvailableInterfaces = "wM-Bus";
					break;
				case 7:
					AvailableInterfaces = "NB-IoT";
					break;
				default:
					AvailableInterfaces = "Неизвестный интерфейс";
					break;
			}

			// AvailableInterfaces is set even when the item is missing, but then nothing is shown.
			var item = GetDashboardItemByName(modificationDashboard, NAME_ITEM_AVAILABLE_INTERFACES);
			if (item == null)
			{
				return;
			}
			item.Content = AvailableInterfaces;
		}

		private void UpdateVoltageDashboardItem()
		{
			var item = GetDashboardItemByName(deviceStateDashboard, NAME_ITEM_BATTERY_VOLTAGE);
			if (item == null)
			{
				return;
			}
			// A reading of 3600 is shown as "3600 мВ". Before any successful read, the item shows
			// "н/д".
			item.Content = Voltage != null ? $"{Voltage} мВ" : "н/д";
		}

		/// <summary>
		/// Every row shows "н/д" unless both caches are filled. A missing item ends the method
		/// early, so later rows keep their old content.
		/// </summary>
		private void UpdateErrorsDashboardItems()
		{
			var item1 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_RESET);
			if (item1 == null)
			{
				return;
			}
			item1.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.Reset.ToLocalizedString() + " / " + SavedErrors.Reset.ToLocalizedString();

			var item2 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_HARDWARE_MALFUNCTION);
			if (item2 == null)
			{
				return;
			}
			item2.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.HardwareMalfunction.ToLocalizedString() + " / " + SavedErrors.HardwareMalfunction.ToLocalizedString();

			var item3 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_LOW_BATTERY);
			if (item3 == null)
			{
				return;
			}
			item3.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.LowBatteryVoltage.ToLocalizedString() + " / " + SavedErrors.LowBatteryVoltage.ToLocalizedString();

			var item4 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_RADIO_UNIT);
			if (item4 == null)
			{
				return;
			}
			item4.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.Transceiver.ToLocalizedString() + " / " + SavedErrors.Transceiver.ToLocalizedString();

			var item5 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_FLOW_METER);
			if (item5 == null)
			{
				return;
			}
			item5.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.FlowMeter.ToLocalizedString() + " / " + SavedErrors.FlowMeter.ToLocalizedString();

			var item6 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_HIGH_CONSUMPTION);
			if (item6 == null)
			{
				return;
			}
			item6.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.ConsumptionAboveThreshold.ToLocalizedString() + " / " + SavedErrors.ConsumptionAboveThreshold.ToLocalizedString();

			var item7 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_LOW_CONSUMPTION);
			if (item7 == null)
			{
				return;
			}
			item7.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.ConsumptionBelowThreshold.ToLocalizedString() + " / " + SavedErrors.ConsumptionBelowThreshold.ToLocalizedString();

			var item8 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_REVERSE_FLOW);
			if (item8 == null)
			{
				return;
			}
			item8.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.ReverseFlow.ToLocalizedString() + " / " + SavedErrors.ReverseFlow.ToLocalizedString();

			var item9 = GetDashboardItemByName(errorsDashboard, NAME_ITEM_ERROR_MAGNET_DETECTOR);
			if (item9 == null)
			{
				return;
			}
			item9.Content = (CurrentErrors == null || SavedErrors == null) ? "н/д" : CurrentErrors.MagnetDetector.ToLocalizedString() + " / " + SavedErrors.MagnetDetector.ToLocalizedString();
		}

		/// <summary>
		/// Caches are filled only by the read methods, so once both errors and voltage are stored,
		/// later summary requests reuse them. Only the refresh commands or a reset read the device
		/// again.
		/// </summary>
		private void UpdateSummaryInfoHandler()
		{
			UpdateAvailableInterfaces();
			if (Voltage != null)
			{
				UpdateVoltageDashboardItem();
			}
			else
			{
				RelayCommandHelper.SafeExecute(deviceStateDashboard.RefreshCommand, null);
			}
			if (CurrentErrors != null && SavedErrors != null)
			{
				UpdateErrorsDashboardItems();
			}
			else
			{
				RelayCommandHelper.SafeExecute(errorsDashboard.RefreshCommand, null);
			}
		}


		public AsyncCommand ResetStoredErrorsCommand { get; }
		/// <summary>
		/// Writes 0 to the saved error mask under privileged driver processing. It then starts the
		/// errors refresh so the dashboard shows the cleared state read back from the device, and
		/// finally finalizes the reset command.
		/// </summary>
		private async void ResetStoredErrors()
		{
			await CreateConnectionTask(() =>
			{
				var driver = CreateDriver();
				Log.Message("Сброс накопленных ошибок устройства «{0}»...", LoggerLevel.Info, this);
				DriverProcessingPrivileged(() =>
				{
					driver.NetSavedErrors = 0;
				});
				Log.Message("Успешно сброшены накопленные ошибки устройства «{0}»", LoggerLevel.Notice, this);
			});
			errorsDashboard.RefreshCommand.Execute(null);
			AsyncCommandHelper.AsyncFinalize(ResetStoredErrorsCommand);
		}

		/// <summary>
		/// Null means not read yet. Voltage, CurrentErrors and SavedErrors are written only by the
		/// read methods below.
		/// </summary>
		private string AvailableInterfaces { get; set; }
		private uint? Voltage { get; set; }
		private Errors CurrentErrors { get; set; }
		private Errors SavedErrors { get; set; }

		/// <summary>
		/// Runs inside a connection task and creates a fresh driver on each call.
		/// </summary>
		private void ReadBatteryVoltage()
		{
			var driver = CreateDriver();
			Log.Message(string.Format("Чтение напряжения батареи устройства «{0}»...", this), LoggerLevel.Info);
			Voltage = driver.NetBatteryVoltage;
			Log.Message("Напряжение батареи успешно прочитано", LoggerLevel.Info);
		}

		/// <summary>
		/// If the saved-mask read throws, CurrentErrors has already been replaced while SavedErrors
		/// keeps its earlier value.
		/// </summary>
		private void ReadErrors()
		{
			var driver = CreateDriver();
			Log.Message(string.Format("Чтение информации об ошибках устройства «{0}»...", this), LoggerLevel.Info);
			CurrentErrors = EncodeErrors(driver.NetCurrentErrors);
			SavedErrors = EncodeErrors(driver.NetSavedErrors);
			Log.Message("Информация об ошибках устройства успешно прочитана", LoggerLevel.Info);
		}


		private static readonly IList<ParamKindInfo> parameters;

		private static readonly IList<VersionSpecificParameter> versionSpecificParameters;

		/// <summary>
		/// Pairs one exact product and modification number with the parameter to add for that
		/// version.
		/// </summary>
		private class VersionSpecificParameter
		{
			public VersionSpecificParameter(int product, int modification, ParamKindInfo parameter)
			{
				Product = product;
				Modification = modification;
				Parameter = parameter;
			}

			public int Product { get; }
			public int Modification { get; }
			public ParamKindInfo Parameter { get; }
		}


		/// <summary>
		/// These names become the dashboard titles. The errors title states the current/saved order
		/// that each row's text uses.
		/// </summary>
		private readonly DashboardModel modificationDashboard = new DashboardModel() { Name = "Характеристики" };

		private readonly DashboardModel deviceStateDashboard = new DashboardModel() { Name = "Состояние" };

		private readonly DashboardModel errorsDashboard = new DashboardModel() { Name = "Ошибки (Текущие/Накопленные)" };

		// Наименования панелей параметров

		private const string NAME_ITEM_AVAILABLE_INTERFACES = "Интерфейс";

		/// <summary>
		/// Shared by the battery-voltage parameter descriptor and the state dashboard item, which
		/// lookups find by this text.
		/// </summary>
		private const string NAME_ITEM_BATTERY_VOLTAGE = "Напряжение батареи";

		/// <summary>
		/// Used both as the reset error row header and as the label of the reset action.
		/// </summary>
		private const string NAME_ITEM_ERROR_RESET = "Сброс";

		private const string NAME_ITEM_ERROR_HARDWARE_MALFUNCTION = "Аппаратная неисправность";

		private const string NAME_ITEM_ERROR_LOW_BATTERY = "Разряд батареи";

		private const string NAME_ITEM_ERROR_RADIO_UNIT = "Неисправность трансивера";

		private const string NAME_ITEM_ERROR_FLOW_METER = "Неисправность расходомера";

		private const string NAME_ITEM_ERROR_HIGH_CONSUMPTION = "Расход выше порога";

		private const string NAME_ITEM_ERROR_LOW_CONSUMPTION = "Расход ниже порога";

		private const string NAME_ITEM_ERROR_REVERSE_FLOW = "Обратный поток";

		private const string NAME_ITEM_ERROR_MAGNET_DETECTOR = "Поднесение магнита";
	}
}
