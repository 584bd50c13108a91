/*
 * Extends the membrane gas meter driver with one more archive channel and further numbered
 * parameters, mostly alarm-device handling, pulse output settings and a schedule calendar flag,
 * using the same parameter reads and writes as the base driver.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter
{
	public class MembraneGasMeterSmartDriver : MembraneGasMeterDriver
	{
		/// <summary>
		/// Index 18 continues the base driver's channel numbering, so NetReadArchive selects it
		/// with mask bit 18, which is 262144.
		/// </summary>
		public static readonly ChannelInfo ChangedSettingsExtChannelInfo = new ChannelInfo<uint>(18);

		/// <summary>
		/// Passes its own new GasMeterAdapter to the base class's protected internal constructor.
		/// </summary>
		public MembraneGasMeterSmartDriver() : base(new Protocols.Adapters.Devices.GasMeterAdapter()) { }

		public uint NetMinimalConsumptionErrorDetectionTime { get => NetReadParameter<uint>(516); set => NetWriteParameter(516, value); }
		public bool NetIsClosingValveByAlarmDevice { get => NetReadParameter<byte>(517) == 1; set => NetWriteParameter(517, value ? 1 : 0); }
		public bool NetIsCreateNetworkSessionByAlarmDevice { get => NetReadParameter<byte>(518) == 1; set => NetWriteParameter(518, value ? 1 : 0); }
		public bool NetIsClosingValveByAlarmDeviceFailure { get => NetReadParameter<byte>(519) == 1; set => NetWriteParameter(519, value ? 1 : 0); }
		public bool NetIsCreateNetworkSessionByAlarmDeviceFailure { get => NetReadParameter<byte>(520) == 1; set => NetWriteParameter(520, value ? 1 : 0); }
		public float NetSubstitutionMaximumConsumption { get => NetReadParameter<float>(254); set => NetWriteParameter(254, value); }
		public byte NetAlarmDevicesChState => NetReadParameter<byte>(705);
		public byte NetAlarmDevicesCoState => NetReadParameter<byte>(706);
		/// <summary>
		/// Write-only: there is no getter and only 0 is accepted; any other value throws
		/// ArgumentOutOfRangeException before anything is sent to parameter 704.
		/// </summary>
		public byte NetAlarmDevicesSystemReset
		{
			set
			{
				if (value != 0)
				{
					throw new System.ArgumentOutOfRangeException(nameof(value), "В параметр сброса системы сигнализаторов можно записать только 0.");
				}
				NetWriteParameter(704, value);
			}
		}

		public float NetPulseOut1PulseWeight { get => NetReadParameter<float>(161); set => NetWriteParameter(161, value); }		//4…65535 [0,01 ст.куб.м]
		public ushort NetPulseOut1PulseWidth { get => NetReadParameter<ushort>(162); set => NetWriteParameter(162, value); }	//0…65535 [4 мс]
		public byte NetPulseOut1Correction { get => NetReadParameter<byte>(163); set => NetWriteParameter(163, value); }		//no | yes

		public bool IsScheduleCalendarUsage { get => NetReadParameter<byte>(4944) == 1; set => NetWriteParameter(4944, value); }
	}
}
