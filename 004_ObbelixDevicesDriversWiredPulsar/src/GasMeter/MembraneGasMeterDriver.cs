/*
 * Exposes a membrane gas meter over the Pulsar protocol as numbered device parameters and archive
 * channels. The static ChannelInfo fields give each archive channel an index and value type. Each
 * Net property reads or writes one parameter number through the inherited NetReadParameter and
 * NetWriteParameter. NetReadArchive turns one channel into a bit mask and sends a single archive
 * request through a GasMeterAdapter transaction. It checks the mask and start time the device
 * sends back, then builds a timestamped list that has null entries for missing slots.
 * ValveCondition names the three states that the valve parameter decodes to.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter
{
	public class MembraneGasMeterDriver : PulsarIotDeviceDriver
	{
		/// <summary>
		/// The number given to each ChannelInfo is the channel index, which NetReadArchive turns
		/// into bit 1 &lt;&lt; Index of the request mask, so index 4 here selects mask 16.
		/// </summary>
		public static readonly ChannelInfo VolumeChannelInfo = new ChannelInfo<float>(0);
		public static readonly ChannelInfo VolumeWithoutCorrectionChannelInfo = new ChannelInfo<float>(4);
		public static readonly ChannelInfo GasTemperatureChannelInfo = new ChannelInfo<float>(2);
		public static readonly ChannelInfo NormalOperationDurationChannelInfo = new ChannelInfo<uint>(6);
		public static readonly ChannelInfo ErrorsChannelInfo = new ChannelInfo<uint>(7);

		public static readonly ChannelInfo SubstitutionGasCompressibilityFactorChannelInfo = new ChannelInfo<float, double>(14);
		public static readonly ChannelInfo SubstitutionGasPressureChannelInfo = new ChannelInfo<float, double>(15);
		public static readonly ChannelInfo SubstitutionGasTemperatureChannelInfo = new ChannelInfo<float, double>(16);
		public static readonly ChannelInfo ChangedSettingsChannelInfo = new ChannelInfo<uint>(17);

		/// <summary>
		/// The public constructor supplies a new GasMeterAdapter; the protected internal one lets
		/// derived drivers pass their own adapter to the base.
		/// </summary>
		public MembraneGasMeterDriver() : this(new Protocols.Adapters.Devices.GasMeterAdapter()) { }
		protected internal MembraneGasMeterDriver(Protocols.Adapters.Devices.GasMeterAdapter adapter) : base(adapter) { }

		/// <summary>
		/// Each property passes one parameter number to NetReadParameter or NetWriteParameter, with
		/// the type taken from the generic argument or the value; properties without a setter can
		/// only be read through this class.
		/// </summary>
		public uint NetBatteryVoltage => NetReadParameter<uint>(64);
		public uint NetSupercapacitorVoltage => NetReadParameter<uint>(68);
		public uint NetSerialNumber { get => NetReadParameter<uint>(3); set => NetWriteParameter(3, value); }
		public uint NetWorkingDurationWithErrors { get => NetReadParameter<uint>(7); set => NetWriteParameter(7, value); }
		public uint NetWorkingDuration => NetReadParameter<uint>(10);
		/// <summary>
		/// The raw parameter bytes are decoded as ASCII, so any byte above 127 becomes '?'.
		/// </summary>
		public string NetVersionInPassport => System.Text.Encoding.ASCII.GetString(NetReadParameter(12));
		public uint NetAccumulatedErrors { get => NetReadParameter<uint>(13); set => NetWriteParameter(13, value); }
		public byte NetOpticalPortShutdownTime { get => NetReadParameter<byte>(241); set => NetWriteParameter(241, value); }
		public float NetConsumption => NetReadParameter<float>(256);
		public float NetConsumptionWithoutCorrection => NetReadParameter<float>(303);
		public float NetFlowControlLowerLimit { get => NetReadParameter<float>(259); set => NetWriteParameter(259, value); }
		public float NetSubstitutionGasTemperature { get => NetReadParameter<float>(315); set => NetWriteParameter(315, value); }
		public float NetSubstitutionGasPressure { get => NetReadParameter<float>(338); set => NetWriteParameter(338, value); }
		public float NetSubstitutionGasCompressibilityFactor { get => NetReadParameter<float>(368); set => NetWriteParameter(368, value); }
		/// <summary>
		/// The byte is cast straight to ValveCondition, so 0, 1 and 2 map to Open, Close and
		/// Changing in declaration order, and any other byte yields an unnamed enum value instead
		/// of an error.
		/// </summary>
		public ValveCondition NetValveCondition { get => (ValveCondition)NetReadParameter<byte>(496); set => NetWriteParameter(496, (byte)value); }
		/// <summary>
		/// A flag reads true only for a stored 1, and any other byte such as 2 or 255 reads false;
		/// writes send 1 or 0.
		/// </summary>
		public bool NetIsClosingValveWhenBatteryDischarged { get => NetReadParameter<byte>(497) == 1; set => NetWriteParameter(497, value ? 1 : 0); }
		public bool NetIsClosingValveWhenBatteryModuleOpen { get => NetReadParameter<byte>(498) == 1; set => NetWriteParameter(498, value ? 1 : 0); }
		public bool NetIsUseSubstitutionConsumption { get => NetReadParameter<byte>(500) == 1; set => NetWriteParameter(500, value ? 1 : 0); }
		public bool NetIsClosingValveWhenIncreasedConsumption { get => NetReadParameter<byte>(501) == 1; set => NetWriteParameter(501, value ? 1 : 0); }
		public uint NetDetectIncreasedConsumptionErrorTime { get => NetReadParameter<uint>(502); set => NetWriteParameter(502, value); }
		public bool NetIsCreateNetworkSessionWhenIncreasedConsumption { get => NetReadParameter<byte>(503) == 1; set => NetWriteParameter(503, value ? 1 : 0); }
		public bool NetIsCreateNetworkSessionWhenBatteryModuleOpen { get => NetReadParameter<byte>(504) == 1; set => NetWriteParameter(504, value ? 1 : 0); }
		public bool NetIsCreateNetworkSessionWhenLowGasTemperature { get => NetReadParameter<byte>(505) == 1; set => NetWriteParameter(505, value ? 1 : 0); }
		public bool NetIsCreateNetworkSessionWhenHighGasTemperature { get => NetReadParameter<byte>(506) == 1; set => NetWriteParameter(506, value ? 1 : 0); }
		public bool NetIsValveWorkingProhibited { get => NetReadParameter<byte>(507) == 1; set => NetWriteParameter(507, value ? 1 : 0); }
		public uint NetAccumulatedConnectionReasons { get => NetReadParameter<uint>(508); set => NetWriteParameter(508, value); }
		public byte NetLastConnectionReason => NetReadParameter<byte>(509);
		public bool NetIsClosingValveWhenMagnetFieldDetected { get => NetReadParameter<byte>(511) == 1; set => NetWriteParameter(511, value ? 1 : 0); }
		public ushort NetMagneticFieldErrorDetectionTime { get => NetReadParameter<ushort>(512); set => NetWriteParameter(512, value); }
		/// <summary>
		/// These two pass the raw byte through instead of mapping it to bool, so callers see and
		/// write the device value unchanged.
		/// </summary>
		public byte NetIsCreateNetworkSessionWhenCaseOpened { get => NetReadParameter<byte>(514); set => NetWriteParameter(514, value); }
		public byte NetIsClosingValveWhenCaseOpened { get => NetReadParameter<byte>(515); set => NetWriteParameter(515, value); }
		public uint NetGSMTotalWorkingTime { get => NetReadParameter<uint>(4866); set => NetWriteParameter(4866, value); }

		public byte NetDayArchiveControlOffset { get => NetReadParameter<byte>(131); set => NetWriteParameter(131, value); }
		public byte NetHourArchiveControlOffset { get => NetReadParameter<byte>(132); set => NetWriteParameter(132, value); }

		/// <summary>
		/// Reads one channel of an archive for a time range in one transaction. The result first
		/// holds a null entry for each archive step from the requested start up to the start the
		/// device reports. It then holds one entry for each value the device returned. Its length
		/// is therefore the skipped steps plus the returned values, and endDateTime does not cap
		/// it.
		/// </summary>
		public System.Collections.Generic.IList<System.Tuple<System.DateTime, object>> NetReadArchive(ChannelInfo channelInfo, System.DateTime startDateTime, System.DateTime endDateTime, global::Obbelix.Helpers.ArchiveType archiveType)
		{
			startDateTime = global::Obbelix.Helpers.ArchiveTypeHelper.Celling(archiveType, startDateTime);
			endDateTime = global::Obbelix.Helpers.ArchiveTypeHelper.Celling(archiveType, endDateTime);
			// Index 0 gives mask 1 and index 7 gives 128; the reply must carry the same mask.
			uint channelMask = (uint)(1 << channelInfo.Index);
			var incomingPacket = Transaction<Protocols.Adapters.Devices.GasMeterAdapter.SpecialReadArchiveIncomingPacket>(new Protocols.Adapters.Devices.GasMeterAdapter.SpecialReadArchiveOutgoingPacket(channelMask, startDateTime, endDateTime, archiveType));
			// A different mask in the reply means the values belong to other channels and cannot
			// be decoded with this channel's type.
			if (channelMask != incomingPacket.ChannelMask)
			{
				throw new NetworkDeviceBadContentException("Полученная маска каналов не соответствует запрашиваемой!");
			}
			var deviceStartDateTime = incomingPacket.StartDateTime;
			// The device start must lie inside the normalized range, with both ends included,
			// because the padding loop below only moves forward from startDateTime.
			if (deviceStartDateTime < startDateTime || deviceStartDateTime > endDateTime)
			{
				throw new NetworkDeviceBadContentException("Полученная дата начала показаний не корректна!");
			}

			var archiveValues = new System.Collections.Generic.List<System.Tuple<System.DateTime, object>>();

			// Adds a null value at each step of the archive type until the device start is
			// reached; in an hourly archive where the device starts three hours later, three null
			// entries are added.
			for (; startDateTime < deviceStartDateTime; startDateTime = global::Obbelix.Helpers.ArchiveTypeHelper.Increment(archiveType, startDateTime))
			{
				archiveValues.Add(new System.Tuple<System.DateTime, object>(startDateTime, null)); // null значения архива
			}

			foreach (var item in incomingPacket.Values)
			{
				var data = item.Data;
				// An empty value keeps the current slot time and gets a null payload.
				bool isEmpty = Protocols.Adapters.Generic.Pulsar.PulsarAdapter.IsEmptyValue(data, data.Length, 0);
				// deviceStartDateTime is the slot for this item here, since it moves forward one
				// step after every item, whether the item is empty or not.
				var value = deviceStartDateTime;
				if (!isEmpty)
				{
					// The item's Minute, Hour and Day fields are added as offsets to the slot
					// time. Hour is added only for types that compare at least Hour, and Day minus
					// one only for types that compare at least Day, so Day 1 adds nothing. For
					// example, a daily item with Minute 15, Hour 2 and Day 1 is stamped 2 hours 15
					// minutes after its slot.
					value = value.AddMinutes(item.Minute);
					if (archiveType >= global::Obbelix.Helpers.ArchiveType.Hour)
					{
						value = value.AddHours(item.Hour);
					}
					if (archiveType >= global::Obbelix.Helpers.ArchiveType.Day)
					{
						value = value.AddDays(item.Day - 1);
					}
				}
				// Non-empty data is converted with the channel's ConvertFromRaw, starting at
				// offset 0.
				var archiveItem = new System.Tuple<System.DateTime, object>(value, isEmpty ? null : channelInfo.ConvertFromRaw(data, 0));
				archiveValues.Add(archiveItem);
				deviceStartDateTime = global::Obbelix.Helpers.ArchiveTypeHelper.Increment(archiveType, deviceStartDateTime);
			}

			return archiveValues;
		}
		/// <summary>
		/// Member order fixes the numeric values 0, 1 and 2 that NetValveCondition reads and
		/// writes; the Description texts are display names.
		/// </summary>
		public enum ValveCondition
		{
			[System.ComponentModel.Description("Открыт")]
			Open,
			[System.ComponentModel.Description("Закрыт")]
			Close,
			[System.ComponentModel.Description("Переключается")]
			Changing
		}
	}
}
