/*
 * Describes the family of product-15 heat meters: mechanical, flat ultrasonic and house
 * ultrasonic. At identification, IdentifyOnSerialNumberDevice reads the serial number and the
 * energy-accounting settings from the driver into the property scope. The constructor reads the
 * serial number and accounting type back from storage and shows both on an "О приборе" dashboard.
 * The accounting type decides whether the device is named and iconed as a water meter or a heat
 * meter. ParamSet yields the base parameters, then the current parameters shared by all meters,
 * then hour, day and month archives of each archivable channel, all built once in the static
 * constructor of Params.
 */
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Mechanical;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using DashboardModel = Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel.DashboardModel;
using EnergyAccountingType = Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.HeatMeterDriver.EnergyAndTemperatureMeteringInfo.EnergyAccountingType;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015
{
	/// <summary>
	/// Общая модель теплосчётчиков продукта 15: механический, квартирный и домовой ультразвуковые.
	/// Тип учёта энергии и заводской номер читаются при определении.
	/// </summary>
	[
		PulsarDeviceSupportDateTime,
		PulsarDeviceSupportNetAddress,
		PulsarDeviceSupportPassword
	]
	public abstract class HeatMeterModel : PulsarIotDeviceModel, IPulsarSerialResponsible
	{
		#region Static properties

		/// <summary>
		/// Default 0. The constructor prints this value with D8, padded to eight digits.
		/// </summary>
		protected static readonly UintPropertyDeviceInfo serialNumberProperty = new UintPropertyDeviceInfo("e1b0d7a4-6c3f-4e29-8a15-3d9f0c2b7e61", 0);

		/// <summary>
		/// Default Heat. Only EnergyAccountingType.WaterMeter switches the device's name and icon
		/// to those of a water meter.
		/// </summary>
		protected static readonly EnumPropertyDeviceInfo<EnergyAccountingType> energyAccountingTypeProperty =
			new EnumPropertyDeviceInfo<EnergyAccountingType>("5c2a9e17-0b4d-4f83-9e6a-7d1c8b3f2a09", EnergyAccountingType.Heat);

		/// <summary>
		/// Место установки (обратный трубопровод) и виртуальный термометр обратки: из той же маски учёта
		/// энергии, что и тип учёта; читаются при определении.
		/// </summary>
		protected static readonly BoolPropertyDeviceInfo isInstallOnReturnPipeProperty = new BoolPropertyDeviceInfo("3d8b1f6a-2c4e-4a97-b05d-8e1f3a6c9d24", false);

		/// <summary>
		/// Stored as a bool, although the driver field is numeric; see the conversion during
		/// identification.
		/// </summary>
		protected static readonly BoolPropertyDeviceInfo outputThermometerIsVirtualProperty = new BoolPropertyDeviceInfo("6f0c3e8b-4a1d-4c52-9e7b-1a5d8c3f0e46", false);

		/// <summary>
		/// Lists the three product-15 model infos and the four properties filled during
		/// identification.
		/// </summary>
		public static readonly new ClassDeviceInfo Info = new ClassDeviceInfo(
			"a7e3c5b1-9d2f-4e06-8b4a-1f6c0d9e3b72",
			MechanicalHeatMeterModel.Info,
			FlatUltrasonicHeatMeterModel.Info,
			HouseUltrasonicHeatMeterModel.Info,
			serialNumberProperty,
			energyAccountingTypeProperty,
			isInstallOnReturnPipeProperty,
			outputThermometerIsVirtualProperty);

		/// <summary>
		/// Читает заводской номер и тип учёта энергии в область свойств; при ошибке чтения
		/// устройство не определяется этой моделью.
		/// </summary>
		protected static IdentifyDeviceFeedback IdentifyOnSerialNumberDevice(
			BaseDeviceModel context,
			PropertyDeviceInfoScope propertyScope,
			FactoryDeviceInfo info)
		{
			// The context must be a PulsarDeviceModel, or the cast throws before any read.
			var device = (PulsarDeviceModel)context;
			var driver = device.CreateDriver<HeatMeterDriver>();

			// All reads run inside one DriverProcessing call. Its result is used only as a null or
			// non-null signal.
			var failure = device.DriverProcessing(() =>
			{
				Log.Message("Чтение заводского номера устройства «{0}»...", LoggerLevel.Progress, device);
				uint serialNumber = driver.NetSerialNumber;
				Log.Message("Успешно прочитан заводской номер «{0}»", LoggerLevel.Success, serialNumber);
				propertyScope.Set(serialNumberProperty, serialNumber);

				Log.Message("Чтение типа учёта энергии устройства «{0}»...", LoggerLevel.Progress, device);
				var accounting = driver.NetEnergyAndTemperatureMeteringInfo.NetEnergyAccounting;
				Log.Message("Успешно прочитан тип учёта энергии «{0}»", LoggerLevel.Success, accounting.FriendlyName());
				propertyScope.Set(energyAccountingTypeProperty, accounting);
				propertyScope.Set(isInstallOnReturnPipeProperty, driver.NetEnergyAndTemperatureMeteringInfo.NetIsInstallOnReturnPipe);
				// Any nonzero driver value counts as virtual; for example, 1 or 2 both store true,
				// and only 0 stores false.
				propertyScope.Set(outputThermometerIsVirtualProperty, driver.NetEnergyAndTemperatureMeteringInfo.NetOutputThermometerIsVirtual != 0);
			});

			// On success the feedback carries the factory info passed in by the caller.
			return failure is null ? new SuccessIdentifyDeviceFeedback(info) : null;
		}

		#endregion

		/// <summary>
		/// Protected, so subclasses can add rows to the same dashboard after this constructor has
		/// put it in summaryInfo.Dashboards.
		/// </summary>
		protected readonly DashboardModel aboutDashboard;

		protected HeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
		{
			// Both values are read from storage once here. The get-only properties and the
			// dashboard text then keep them for the model's lifetime.
			SerialNumber = storage.Get(serialNumberProperty);
			EnergyAccountingType = storage.Get(energyAccountingTypeProperty);

			aboutDashboard = new DashboardModel() { Name = "О приборе" };
			// D8 pads with zeros, so a serial number of 1234 is shown as "00001234".
			aboutDashboard.Add("Заводской номер", SerialNumber.ToString("D8"));
			aboutDashboard.Add("Тип учёта", EnergyAccountingType.FriendlyName());
			summaryInfo.Dashboards.Add(aboutDashboard);
		}

		public uint SerialNumber { get; }

		public EnergyAccountingType EnergyAccountingType { get; }

		/// <summary>
		/// Any accounting type other than WaterMeter, including the default Heat, is treated as a
		/// heat meter by FriendlyName and SmallIconKey.
		/// </summary>
		public bool IsWaterMeter => EnergyAccountingType == EnergyAccountingType.WaterMeter;

		public override string FriendlyName => GetFriendlyName(IsWaterMeter ? DeviceGroup.WaterMeter : DeviceGroup.HeatMeter, Manufacturer.Pulsar);

		public override string SmallIconKey => DeviceGroupHelper.GetIconKey(IsWaterMeter ? DeviceGroup.WaterMeter : DeviceGroup.HeatMeter);

		/// <summary>
		/// Params.Currents holds 18 entries (11 channels and 7 driver properties). The 11
		/// archivable channels expand to 33 archive entries, so this set adds 51 entries after the
		/// base set.
		/// </summary>
		public override IEnumerable<ParamKindInfo> ParamSet
		{
			get
			{
				foreach (var param in base.ParamSet)
				{
					yield return param;
				}

				foreach (var param in Params.Currents)
				{
					yield return param;
				}

				foreach (var param in GetArchiveChannels(Params.ArchivableChannels))
				{
					yield return param;
				}
			}
		}

		protected override bool CheckEventJournalSupported() => true;

		/// <summary>
		/// Часовой, суточный и месячный архивы для каждого архивируемого канала.
		/// </summary>
		protected virtual IEnumerable<ParamKindInfo> GetArchiveChannels(IEnumerable<ChannelParamDataInfo> archivableChannels)
		{
			// Virtual, so subclasses can change which archive depths a channel gets. The order is
			// hour, day, month for each channel in turn.
			foreach (var channel in archivableChannels)
			{
				yield return new ParamKindInfo(channel, ArchiveValueKind.Hour1);
				yield return new ParamKindInfo(channel, ArchiveValueKind.Day1);
				yield return new ParamKindInfo(channel, ArchiveValueKind.Month1);
			}
		}

		/// <summary>
		/// Каналы и параметры, общие для всех теплосчётчиков продукта 15. Имена «Мощность» и
		/// «Температура прибора» служат опорными точками в наборах параметров наследников.
		/// </summary>
		protected class Params
		{
			/// <summary>
			/// Public, unlike the other groups, which are locals of the static constructor, so code
			/// outside Params can place channels in the volumes group.
			/// </summary>
			public static readonly ParamGroupInfo VolumesGroup;

			/// <summary>
			/// Only the channel helper adds here, so driver properties such as battery voltage are
			/// never archived.
			/// </summary>
			internal static readonly IList<ChannelParamDataInfo> ArchivableChannels = new List<ChannelParamDataInfo>();

			internal static readonly IList<ParamKindInfo> Currents = new List<ParamKindInfo>();

			static Params()
			{
				var temperatures = new ParamGroupInfo("c4d8e2f6-1a3b-4c5d-9e7f-0a2b4c6d8e01", "Температуры");
				VolumesGroup = new ParamGroupInfo("c4d8e2f6-1a3b-4c5d-9e7f-0a2b4c6d8e02", "Объёмы");
				var inputs = new ParamGroupInfo("c4d8e2f6-1a3b-4c5d-9e7f-0a2b4c6d8e03", "Импульсные входы");
				var device = new ParamGroupInfo("c4d8e2f6-1a3b-4c5d-9e7f-0a2b4c6d8e04", "Прибор");
				var settings = new ParamGroupInfo("c4d8e2f6-1a3b-4c5d-9e7f-0a2b4c6d8e05", "Настройки учёта");
				var power = new ParamGroupInfo("c4d8e2f6-1a3b-4c5d-9e7f-0a2b4c6d8e06", "Тепловая мощность");

				// Every channel goes into three places: its display group, Currents as a read-only
				// current value, and ArchivableChannels.
				void channel(ParamGroupInfo group, string id, string name, ValueGroup valueGroup, ValueFormat format, ValueUnit unit, PulsarDeviceDriver.ChannelInfo info)
				{
					var data = new ChannelParamDataInfo(id, name, valueGroup, format, unit, new ParamVisualInfo(1.5, null), info);
					group.AddChilds(data);
					Currents.Add(new ParamKindInfo(data, CurrentValueKind.ReadOnly));
					ArchivableChannels.Add(data);
				}

				// Properties are named by a string, so nothing at compile time ties the name to
				// the driver. The kind is chosen per call: read-only for readings, read-write for
				// settings.
				void property(ParamGroupInfo group, string id, string name, ValueGroup valueGroup, ValueFormat format, ValueUnit unit, ValueKind kind, string propertyName)
				{
					var data = new DriverPropertyParamDataInfo(id, name, valueGroup, format, unit, new ParamVisualInfo(1.5, null), propertyName);
					group.AddChilds(data);
					Currents.Add(new ParamKindInfo(data, kind));
				}

				// The call order sets the order of both Currents and ArchivableChannels, and
				// therefore the order of ParamSet.
				channel(temperatures, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e501", "Температура подачи", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, HeatMeterDriver.Channels.InputTemperatureChannelInfo);
				channel(temperatures, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e502", "Температура обратки", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, HeatMeterDriver.Channels.OutputTemperatureChannelInfo);
				channel(temperatures, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e503", "Перепад температур", AccountValueGroup.Instant, RealValueFormat.Rank2, ValueUnit.Celsius, HeatMeterDriver.Channels.DifferenceTemperatureChannelInfo);
				channel(power, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e504", "Мощность", AccountValueGroup.Instant, RealValueFormat.Rank4, ValueUnit.KWatt, HeatMeterDriver.Channels.PowerChannelInfo);
				channel(VolumesGroup, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e505", "Объём", AccountValueGroup.Integral, RealValueFormat.Rank4, ValueUnit.CubicMeter, HeatMeterDriver.Channels.VolumeChannelInfo);
				channel(VolumesGroup, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e506", "Расход", AccountValueGroup.Instant, RealValueFormat.Rank4, ValueUnit.CubicMeterPerHour, HeatMeterDriver.Channels.ConsumptionChannelInfo);
				channel(inputs, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e507", "Вход 1", AccountValueGroup.Integral, RealValueFormat.Rank4, ValueUnit.CubicMeter, HeatMeterDriver.Channels.PulseInputs.Input1);
				channel(inputs, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e508", "Вход 2", AccountValueGroup.Integral, RealValueFormat.Rank4, ValueUnit.CubicMeter, HeatMeterDriver.Channels.PulseInputs.Input2);
				channel(inputs, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e509", "Вход 3", AccountValueGroup.Integral, RealValueFormat.Rank4, ValueUnit.CubicMeter, HeatMeterDriver.Channels.PulseInputs.Input3);
				channel(inputs, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e510", "Вход 4", AccountValueGroup.Integral, RealValueFormat.Rank4, ValueUnit.CubicMeter, HeatMeterDriver.Channels.PulseInputs.Input4);
				channel(device, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e511", "Время нормальной работы", AccountValueGroup.Integral, UnsignedValueFormat.Default, ValueUnit.Hour, HeatMeterDriver.Channels.DurationNormalOperationChannelInfo);

				// Device temperature and battery voltage are instant read-only values.
				property(device, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e512", "Температура прибора", AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Celsius, CurrentValueKind.ReadOnly, "NetMicrocontrollerTemperature");
				property(device, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e513", "Напряжение батареи", AccountValueGroup.Instant, UnsignedValueFormat.Default, ValueUnit.Millivolt, CurrentValueKind.ReadOnly, "NetBatteryVoltage");
				// The five accounting settings belong to ConfigValueGroup and are read-write, so
				// they can be changed on the device.
				property(settings, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e514", "Гистерезис перепада температур", ConfigValueGroup.Default, RealValueFormat.Rank2, ValueUnit.Celsius, CurrentValueKind.ReadWrite, "NetTemperatureDropHysteresis");
				property(settings, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e515", "Минимальный перепад температур", ConfigValueGroup.Default, RealValueFormat.Rank2, ValueUnit.Celsius, CurrentValueKind.ReadWrite, "NetMinimumTemperatureDifference");
				property(settings, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e516", "Порог чувствительности расхода", ConfigValueGroup.Default, RealValueFormat.Rank4, ValueUnit.CubicMeterPerHour, CurrentValueKind.ReadWrite, "NetFlowSensitivity");
				property(settings, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e517", "Минимальный расход", ConfigValueGroup.Default, RealValueFormat.Rank4, ValueUnit.CubicMeterPerHour, CurrentValueKind.ReadWrite, "NetMinimumConsumption");
				property(settings, "d1e2f3a4-b5c6-4d7e-8f90-a1b2c3d4e518", "Максимальный расход", ConfigValueGroup.Default, RealValueFormat.Rank4, ValueUnit.CubicMeterPerHour, CurrentValueKind.ReadWrite, "NetMaximumConsumption");
			}
		}
	}
}
