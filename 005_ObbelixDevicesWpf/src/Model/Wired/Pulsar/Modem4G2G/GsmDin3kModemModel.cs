/*
 * Models the Pulsar GSM DIN 3K modem: it identifies the device by product code, stores its serial
 * number and network address, and publishes its parameter list. Parameter reads and writes go
 * through the base Pulsar machinery, except the serial number, which is answered from storage. An
 * error dashboard shows the accumulated error mask and three channel error counters. Its refresh
 * and reset commands each open a connection, run driver property reads or writes inside it, then
 * update the dashboard items by their fixed positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.GsmDin3kModem;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.Value.Format.Logical;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using DashboardModel = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardModel;
using DashboardCommand = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardCommand;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.GsmDin3kModem
{
	/// <summary>
	/// Трёхканальный GSM-модем на DIN-рейку: три счётчика импульсов, веса импульсов, счётчики ошибок
	/// каналов, выход 12 В.
	/// </summary>
	[PulsarDeviceSupportPassword, PulsarDeviceSupportDateTime, PulsarDeviceSupportNetAddress]
	public sealed class GsmDin3kModemModel : PulsarIotDeviceModel, IPulsarSerialResponsible
	{
		/// <summary>
		/// Код продукта модема в версии устройства (выбран: в коде нигде не записан).
		/// </summary>
		private const int PRODUCT = 90;

		/// <summary>
		/// The stored serial number defaults to 0 until identification sets it; the constructor
		/// reads it back once.
		/// </summary>
		private static readonly UintPropertyDeviceInfo serialNumberProperty = new UintPropertyDeviceInfo("6b2d8f4a-0c1e-4a37-9b5d-3e7f1a9c2d40", 0);

		/// <summary>
		/// The factory entry carries the serial number property, so the value found during
		/// identification is kept in the storage this model is built from.
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("1c7e3a9f-5b2d-4f80-a6c4-8d0e2f4a6b91", serialNumberProperty);

		/// <summary>
		/// Биты маски ошибок.
		/// </summary>
		private static readonly Dictionary<byte, string> errorsNames = new Dictionary<byte, string>()
		{
			{ 0, "сброс" },
			{ 1, "внутренняя память" },
			{ 2, "внешняя память" },
			{ 3, "низкий заряд батареи" },
			{ 4, "низкочастотный кварцевый резонатор" },
			{ 6, "трансивер" },
			{ 7, "фильтр канала 1" },
			{ 8, "фильтр канала 2" },
			{ 9, "фильтр канала 3" },
		};

		/// <summary>
		/// Item order is fixed in the constructor: 0 is the accumulated mask and 1 to 3 are the
		/// channel counters; RefreshErrors and ResetErrors write by these indexes.
		/// </summary>
		private readonly DashboardModel errorsInfoDashboard;

		private readonly System.Windows.Input.ICommand resetErrorsCommand;

		private GsmDin3kModemModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
			summaryInfo.IconName = "088";
			SerialNumber = storage.Get(serialNumberProperty);

			errorsInfoDashboard = new DashboardModel() { Name = "Сведения об ошибках" };
			// Items start with null content until the first refresh.
			errorsInfoDashboard.Add("Накопленные ошибки", null);
			errorsInfoDashboard.Add("Ошибки канала 1", null);
			errorsInfoDashboard.Add("Ошибки канала 2", null);
			errorsInfoDashboard.Add("Ошибки канала 3", null);
			errorsInfoDashboard.RefreshCommand = new AsyncCommand(RefreshErrors);
			resetErrorsCommand = new AsyncCommand(ResetErrors);
			// The reset action uses the same command object that ResetErrors finalizes.
			errorsInfoDashboard.Actions.Add(new DashboardCommand("сброс", resetErrorsCommand, "сбросить накопленные ошибки и ошибки каналов"));
			summaryInfo.Dashboards.Add(errorsInfoDashboard);
		}

		public uint SerialNumber { get; }

		public override string FriendlyName => GetFriendlyName(DeviceGroup.PulseCounter, Manufacturer.Pulsar, "GSM DIN 3K");

		public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.PulseCounter);

		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				// Base parameters come first, then this model's list, which the Params static
				// constructor builds once.
				foreach (var item in base.ParamSet)
					yield return item;
				foreach (var item in Params.All)
					yield return item;
			}
		}

		protected override PulsarDeviceDriver CreatePulsarDriver() => CreateDriver();

		/// <summary>
		/// Hides the base CreateDriver so it returns the modem driver type; CreatePulsarDriver
		/// above routes the base class through it.
		/// </summary>
		public new GsmDin3kModemDriver CreateDriver() => CreateDriver<GsmDin3kModemDriver>();

		private async void RefreshErrors()
		{
			// Each slot stays null if the connection task fails before reaching its read.
			var values = new uint?[4];
			var driver = CreateDriver();
			await CreateConnectionTask(() =>
			{
				Log.Message("Чтение ошибок устройства «{0}»...", LoggerLevel.Progress, this);
				values[0] = driver.NetAccumulatedErrors;
				values[1] = driver.NetChannel1ErrorsCount;
				values[2] = driver.NetChannel2ErrorsCount;
				values[3] = driver.NetChannel3ErrorsCount;
				Log.Message("Ошибки успешно прочитаны", LoggerLevel.Success);
			});
			// The command is finalized before the dashboard is updated, whether or not the reads
			// succeeded.
			errorsInfoDashboard.RefreshCommand.AsyncFinalize();

			// On failure the mask item keeps its old text, while the counter items below are set
			// to null because each takes values[i]?.ToString().
			if (values[0].HasValue)
			{
				errorsInfoDashboard.Items[0].Content = MaskToString(values[0].Value);
			}
			for (int i = 1; i < values.Length; i++)
			{
				errorsInfoDashboard.Items[i].Content = values[i]?.ToString();
			}
		}

		private async void ResetErrors()
		{
			var driver = CreateDriver();
			// This is set only as the last step inside the privileged block, so it is true only
			// when all four writes completed.
			bool success = false;
			await CreateConnectionTask(() =>
			{
				DriverProcessingPrivileged(() =>
				{
					Log.Message("Сброс ошибок устройства «{0}»...", LoggerLevel.Progress, this);
					driver.NetAccumulatedErrors = 0;
					driver.NetChannel1ErrorsCount = 0;
					driver.NetChannel2ErrorsCount = 0;
					driver.NetChannel3ErrorsCount = 0;
					Log.Message("Ошибки сброшены", LoggerLevel.Success);
					success = true;
				});
			});
			resetErrorsCommand.AsyncFinalize();
			if (success)
			{
				// The dashboard is set to the zeroed state locally instead of being read again:
				// the mask shows "ошибок нет" and each counter shows "0".
				errorsInfoDashboard.Items[0].Content = MaskToString(0);
				for (int i = 1; i < errorsInfoDashboard.Items.Count; i++)
				{
					errorsInfoDashboard.Items[i].Content = "0";
				}
			}
		}

		private static string MaskToString(uint mask)
		{
			// Scans all 32 bits from the lowest up: mask 0x0A (bits 1 and 3) gives "внутренняя
			// память, низкий заряд батареи", and bit 5, which is absent from errorsNames, is shown
			// as "ошибка 5".
			var names = Enumerable.Range(0, 32).
				Where(bit => (mask & (1u << bit)) != 0).
				Select(bit => errorsNames.TryGetValue((byte)bit, out var name) ? name : $"ошибка {bit}").
				ToArray();
			return names.Length == 0 ? "ошибок нет" : string.Join(", ", names);
		}

		/// <summary>
		/// The serial number read is answered from the stored value.
		/// </summary>
		protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			// Only the first read of the serial parameter is taken out of the batch, so the base
			// never asks the driver for it; all other tasks go on to base.ExecuteParamTask.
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

			protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) => new GsmDin3kModemModel(storage);

			public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
			{
				// Without a version, the caller is asked to supply VersionProperty first; a
				// different product code means this factory does not claim the device.
				if (propertyScope[VersionProperty] is not VersionInfo version)
					return new PropertyIdentifyDeviceFeedback(VersionProperty);

				if (version.Product != PRODUCT)
					return null;

				var device = (PulsarDeviceModel)context;
				var driver = device.CreateDriver<GsmDin3kModemDriver>();
				// Serial number and address are written to the scope only inside the driver call,
				// and identification succeeds only when that call reports no failure.
				var failure = device.DriverProcessing(() =>
				{
					Log.Message("Чтение заводского номера устройства «{0}»...", LoggerLevel.Progress, device);
					var serialNumber = driver.NetSerialNumber;
					Log.Message("Успешно прочитан заводской номер «{0}»", LoggerLevel.Success, serialNumber);
					// A serial of 0 means none is programmed, so the address stands in for it.
					propertyScope.Set(serialNumberProperty, serialNumber == 0 ? driver.Address : serialNumber);
					propertyScope.Set(AddressProperty, driver.NetAddress);
				});

				return failure is null ? new SuccessIdentifyDeviceFeedback(Info) : null;
			}

			public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
			{
				// This factory answers only device identification; a request for a single property
				// always throws.
				throw new NotSupportedException();
			}
		}

		private static class Params
		{
			/// <summary>
			/// Filled once by the static constructor; here the serial parameter is part of the
			/// list, so it appears in ParamSet along with the others.
			/// </summary>
			public static readonly List<ParamKindInfo> All = new List<ParamKindInfo>();

			public static readonly ParamKindInfo SerialNumberParameter;

			static Params()
			{
				var channels = new ParamGroupInfo("3e5a7c9e-1b2d-4f46-8a0c-5e7a9c1e3b60", "Каналы");
				var settings = new ParamGroupInfo("3e5a7c9e-1b2d-4f46-8a0c-5e7a9c1e3b61", "Настройки");
				var service = new ParamGroupInfo("3e5a7c9e-1b2d-4f46-8a0c-5e7a9c1e3b62", "Служебные");

				var serial = new ParamDataInfo("3e5a7c9e-1b2d-4f46-8a0c-5e7a9c1e3b63", "Заводской номер", InfoValueGroup.Default,
					UnsignedValueFormat.Rank8, ValueUnit.Empty, new ParamVisualInfo(1.1, null));
				service.AddChilds(serial);
				SerialNumberParameter = new ParamKindInfo(serial, CurrentValueKind.ReadOnly);
				All.Add(SerialNumberParameter);

				// Every channel is readable as a current value; archived channels also get hour,
				// day and month archive kinds, while the work time and error mask channels stay
				// current only.
				void channel(string id, string name, ValueGroup group, ValueFormat format, ValueUnit unit, PulsarDeviceDriver.ChannelInfo info, bool archive)
				{
					var data = new ChannelParamDataInfo(id, name, group, format, unit, new ParamVisualInfo(2), info);
					channels.AddChilds(data);
					All.Add(new ParamKindInfo(data, CurrentValueKind.ReadOnly));
					if (archive)
					{
						All.Add(new ParamKindInfo(data, ArchiveValueKind.Hour1));
						All.Add(new ParamKindInfo(data, ArchiveValueKind.Day1));
						All.Add(new ParamKindInfo(data, ArchiveValueKind.Month1));
					}
				}

				// Properties are bound to driver members by the name string, so each name must
				// match a property of the modem driver; all of them go into ConfigValueGroup.
				void property(ParamGroupInfo group, string id, string name, ValueFormat format, ValueUnit unit, ValueKind kind, string propertyName)
				{
					var data = new DriverPropertyParamDataInfo(id, name, ConfigValueGroup.Default, format, unit, new ParamVisualInfo(2), propertyName);
					group.AddChilds(data);
					All.Add(new ParamKindInfo(data, kind));
				}

				channel("5a7c9e1b-3d4f-4a68-9c2e-7a9c1e3b5d01", "Канал 1", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.Empty, GsmDin3kModemDriver.Channel1ChannelInfo, true);
				channel("5a7c9e1b-3d4f-4a68-9c2e-7a9c1e3b5d02", "Канал 2", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.Empty, GsmDin3kModemDriver.Channel2ChannelInfo, true);
				channel("5a7c9e1b-3d4f-4a68-9c2e-7a9c1e3b5d03", "Канал 3", AccountValueGroup.Integral, RealValueFormat.Rank3, ValueUnit.Empty, GsmDin3kModemDriver.Channel3ChannelInfo, true);
				channel("5a7c9e1b-3d4f-4a68-9c2e-7a9c1e3b5d04", "Время нормальной работы", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Hour, GsmDin3kModemDriver.NormalOperationDurationChannelInfo, false);
				// The error channel formats its mask with the same errorsNames table the dashboard
				// uses.
				channel("5a7c9e1b-3d4f-4a68-9c2e-7a9c1e3b5d05", "Ошибки", AccountValueGroup.Interval, new ErrorMaskValueFormat(errorsNames), ValueUnit.Empty, GsmDin3kModemDriver.ErrorsChannelInfo, false);

				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f01", "Вес импульса канала 1", RealValueFormat.Rank4, ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetChannel1PulseWeight");
				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f02", "Вес импульса канала 2", RealValueFormat.Rank4, ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetChannel2PulseWeight");
				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f03", "Вес импульса канала 3", RealValueFormat.Rank4, ValueUnit.Empty, CurrentValueKind.ReadWrite, "NetChannel3PulseWeight");
				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f04", "Минимальная длительность низкого уровня", UnsignedValueFormat.Default, ValueUnit.Millisecond, CurrentValueKind.ReadWrite, "NetMinDurationOfLowLevelPulse");
				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f05", "Минимальная длительность высокого уровня", UnsignedValueFormat.Default, ValueUnit.Millisecond, CurrentValueKind.ReadWrite, "NetMinDurationOfHighLevelPulse");
				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f06", "Выход 12 В включён", BoolValueFormat.OnOff, ValueUnit.Empty, CurrentValueKind.ReadWrite, "Net_12vOutput_IsEnabled");
				property(settings, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f07", "Управление выходом 12 В", BoolValueFormat.OnOff, ValueUnit.Empty, CurrentValueKind.ReadWrite, "Net_12vOutput_AccessMode");
				property(service, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f08", "Время работы с ошибками", UnsignedValueFormat.Default, ValueUnit.Hour, CurrentValueKind.ReadOnly, "NetWorkingDurationWithErrors");
				property(service, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f09", "Время работы", UnsignedValueFormat.Default, ValueUnit.Hour, CurrentValueKind.ReadOnly, "NetWorkingDuration");
				property(service, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f10", "Напряжение батареи", UnsignedValueFormat.Default, ValueUnit.Millivolt, CurrentValueKind.ReadOnly, "NetBatteryVoltage");
				property(service, "7c9e1b3d-5f6a-4c80-ae4a-9c1e3b5d7f11", "Время работы GSM", UnsignedValueFormat.Default, ValueUnit.Second, CurrentValueKind.ReadOnly, "NetGsmWorkingDuration");
			}
		}
	}
}
