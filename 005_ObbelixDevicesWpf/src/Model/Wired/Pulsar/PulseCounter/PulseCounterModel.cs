/*
 * Device model for the Pulsar pulse counter. It ties together the factory node, the parameter
 * catalogue and the dashboard tasks defined in the other parts of this class. The static
 * properties hold the serial number and channel count that identification stores. The constructor
 * reads both values back from storage, then builds two dashboards and their commands. The parts
 * that depend on the channel count get three or six channels. The same ChannelsCount value later
 * limits which parameters ParamSet exposes. Reads of the serial number parameter are answered from
 * the stored value without a driver call, and all other parameter tasks are passed on to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.PulseCounter;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Protocols;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter
{
	[PulsarDeviceSupportPassword]
	[PulsarDeviceSupportDateTime]
	[PulsarDeviceSupportNetAddress]
	public partial class PulseCounterModel : PulsarIotDeviceModel, IPulsarSerialResponsible
	{
		/// <summary>
		/// Filled during identification with the device serial, or with the driver address when
		/// that serial is zero; defaults to 0 when never stored.
		/// </summary>
		protected static readonly UintPropertyDeviceInfo serialNumberProperty = new UintPropertyDeviceInfo(
			id: "009943eb-12f8-494b-b611-eafe802c6c16", defaultValue: 0);

		/// <summary>
		/// Set during identification from the version modification; C3 is the default when never
		/// stored.
		/// </summary>
		protected static readonly EnumPropertyDeviceInfo<ChannelsCount> channelsCountProperty = new EnumPropertyDeviceInfo<Wpf.Model.Wired.Pulsar.PulseCounter.ChannelsCount>(
			id: "e88f8fcb-5901-421b-8287-8dee59aa8e21", defaultValue: ChannelsCount.C3);

		/// <summary>
		/// The factory node registers both properties as its children, so they are part of the
		/// scope it fills during identification and of the storage the constructor reads.
		/// </summary>
		public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode(
			"7a443a76-97ae-4d14-88cd-a139e49d33d5",
			serialNumberProperty,
			channelsCountProperty);

		/// <summary>
		/// Maps bit positions of the error mask to names; bit 5 has no entry and positions beyond
		/// 12 have none either, so those are shown as unknown errors.
		/// </summary>
		private static readonly Dictionary<byte, string> errorsNames = new Dictionary<byte, string>()
		{
			{ 0, "сброс" },
			{ 1, "внутренняя память" },
			{ 2, "внешняя память" },
			{ 3, "низкий заряд батареи" },
			{ 4, "низкочастотный кварцевый резонатор" },
			{ 6, "трансивер" } ,
			{ 7, "фильтр канала 1" },
			{ 8, "фильтр канала 2" },
			{ 9, "фильтр канала 3" },
			{10, "фильтр канала 4" },
			{11, "фильтр канала 5" },
			{12, "фильтр канала 6" },
		};

		/// <summary>
		/// Always holds exactly two items, current errors at index 0 and accumulated errors at
		/// index 1, which the task methods address by index.
		/// </summary>
		private readonly DashboardModel errorsInfoDashboard;
		/// <summary>
		/// Holds one item per channel in channel order, three or six depending on ChannelsCount.
		/// </summary>
		private readonly DashboardModel pulseInputsInfoDashboard;

		public uint SerialNumber { get; private set; }

		public override string ParamProviderName => ToString();
		public override ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo(2.2);

		/// <summary>
		/// Fixed at construction; the dashboard layout and every C6 branch in the task methods rely
		/// on it staying unchanged.
		/// </summary>
		public ChannelsCount ChannelsCount { get; private set; }

		public PulseCounterModel(PropertyDeviceInfoStorage storage)
			: base(storage)
		{
			summaryInfo.IconName = "088";
			SerialNumber = TypeValueStorageHelper.Get(storage, serialNumberProperty);
			ChannelsCount = TypeValueStorageHelper.Get(storage, channelsCountProperty);

			errorsInfoDashboard = new DashboardModel();
			errorsInfoDashboard.Name = "Сведения об ошибках";
			errorsInfoDashboard.Add("Текущие ошибки", null);
			errorsInfoDashboard.Add("Накопленные ошибки", null);
			errorsInfoDashboard.RefreshCommand = new AsyncCommand(RefreshErrorsInfoDashboard);
			ResetErrorsCommand = new AsyncCommand(ResetErrors);
			errorsInfoDashboard.Actions.Add(new DashboardCommand("сброс", ResetErrorsCommand, "сбросить накопленные ошибки "));
			summaryInfo.Dashboards.Add(errorsInfoDashboard);

			pulseInputsInfoDashboard = new DashboardModel();
			pulseInputsInfoDashboard.Name = "Счетчики импульсов -\nколичество ошибок шума";
			pulseInputsInfoDashboard.Add("Канал 1", null);
			pulseInputsInfoDashboard.Add("Канал 2", null);
			pulseInputsInfoDashboard.Add("Канал 3", null);
			// Items for channels 4 to 6 are added only here, which is why every later access to
			// indexes 3 to 5 checks for C6.
			if (ChannelsCount == ChannelsCount.C6)
			{
				pulseInputsInfoDashboard.Add("Канал 4", null);
				pulseInputsInfoDashboard.Add("Канал 5", null);
				pulseInputsInfoDashboard.Add("Канал 6", null);
			}
			pulseInputsInfoDashboard.RefreshCommand = new AsyncCommand(RefreshPulseInputsInfoDashboard);
			ResetAllPulseInputsErrorsCommand = new AsyncCommand(ResetAllPulseInputsErrors);
			ResetPulseInputsErrorsChannel1Command = new AsyncCommand(ResetPulseInputsErrorsChannel1);
			ResetPulseInputsErrorsChannel2Command = new AsyncCommand(ResetPulseInputsErrorsChannel2);
			ResetPulseInputsErrorsChannel3Command = new AsyncCommand(ResetPulseInputsErrorsChannel3);
			// On three-channel devices the commands for channels 4 to 6 stay null, and the
			// matching dashboard actions below are not added.
			if (ChannelsCount == ChannelsCount.C6)
			{
				ResetPulseInputsErrorsChannel4Command = new AsyncCommand(ResetPulseInputsErrorsChannel4);
				ResetPulseInputsErrorsChannel5Command = new AsyncCommand(ResetPulseInputsErrorsChannel5);
				ResetPulseInputsErrorsChannel6Command = new AsyncCommand(ResetPulseInputsErrorsChannel6);
			}
			pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сбросить всё", ResetAllPulseInputsErrorsCommand, "сбросить количество ошибок всех каналов"));
			pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сброс канал 1", ResetPulseInputsErrorsChannel1Command, "сбросить количество ошибок канала 1"));
			pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сброс канал 2", ResetPulseInputsErrorsChannel2Command, "сбросить количество ошибок канала 2"));
			pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сброс канал 3", ResetPulseInputsErrorsChannel3Command, "сбросить количество ошибок канала 3"));
			if (ChannelsCount == ChannelsCount.C6)
			{
				pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сброс канал 4", ResetPulseInputsErrorsChannel4Command, "сбросить количество ошибок канала 4"));
				pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сброс канал 5", ResetPulseInputsErrorsChannel5Command, "сбросить количество ошибок канала 5"));
				pulseInputsInfoDashboard.Actions.Add(new DashboardCommand("сброс канал 6", ResetPulseInputsErrorsChannel6Command, "сбросить количество ошибок канала 6"));
			}
			summaryInfo.Dashboards.Add(pulseInputsInfoDashboard);
		}

		public override string FriendlyName
		{
			get
			{
				return BaseDeviceModel.GetFriendlyName(DeviceGroup.PulseCounter, Manufacturer.Pulsar);
			}
		}

		public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.PulseCounter);

		/// <summary>
		/// Yields in a fixed order: base parameters, channels 1 to 3 with the timer, channels 4 to
		/// 6 when C6, common parameters, then weights 4 to 6 when C6. Apart from the base entries,
		/// a C3 device gets 13 + 10 = 23 entries and a C6 device gets 13 + 12 + 10 + 3 = 38.
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				foreach (var item in base.ParamSet)
					yield return item;
				foreach (var item in Params.ChannelsC3)
					yield return item;
				if (ChannelsCount == ChannelsCount.C6)
					foreach (var item in Params.ChannelsC6)
						yield return item;
				foreach (var item in Params.ParametersC3)
					yield return item;
				if (ChannelsCount == ChannelsCount.C6)
					foreach (var item in Params.ParametersC6)
						yield return item;
			}
		}

		/// <summary>
		/// Makes every driver the base class creates a PulseCounterDriver, so the pulse counter's
		/// own properties and channels are available.
		/// </summary>
		protected override PulsarDeviceDriver CreatePulsarDriver()
		{
			return CreateDriver();
		}

		public PulseCounterDriver CreateDriver()
		{
			return CreateDriver<PulseCounterDriver>();
		}

		protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
		{
			// Only the first current-value read task for the serial number is handled here, and it
			// is matched by the identical ParamKindInfo instance.
			var task = source.OfType<ReadCurrentParamTaskInfo>().FirstOrDefault(t =>
				object.Equals(t.ParamKind, Params.SerialNumberParameter));
			if (task != null)
			{
				// The task is removed before the base call so that the base class does not also
				// try to read it from the device.
				source.Remove(task);
				task.Execute(
					this,
					() => task.ResultReceive(this, new ParamTaskValue[] { new ParamTaskValue(value: ValueData.FromUnsigned(SerialNumber)) }));
			}
			base.ExecuteParamTask(source);
		}
	}
}
