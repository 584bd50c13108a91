/*
 * Exposes a modem's settings and counters as properties, each mapped to a numbered device
 * parameter that is read or written through the inherited NetReadParameter and NetWriteParameter
 * calls. Most properties go to the device on every access. The four RS-485 line settings instead
 * share one packed byte at parameter 241, which is cached until a write marks it stale. Setting
 * one of them reads the other three first, so the rebuilt byte carries them over.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.Modem4G2G
{
	public class Modem4G2GDriver : PulsarIotDeviceDriver
	{
		public uint NetSerialNumber
		{
			get => NetReadParameter<uint>(3);
			set => NetWriteParameter(3, value);
		}

		public uint NetWorkingDurationWithErrors
		{
			get => NetReadParameter<uint>(6);
			set => NetWriteParameter(6, value);
		}

		public uint NetWorkingDuration
		{
			get => NetReadParameter<uint>(8);
		}

		public uint NetAccumulatedErrors
		{
			get => NetReadParameter<uint>(9);
			set => NetWriteParameter(9, value);
		}

		public ushort NetBatteryVoltage
		{
			get => NetReadParameter<ushort>(176);
		}

		public ushort NetSupercapVoltage
        {
			get => NetReadParameter<ushort>(180);
		}
		
		public uint NetGsmWorkingDuration
		{
			// Parameter 4866 is read as 64 bits, and only the upper 32 bits are kept.
			get => (uint)(NetReadParameter<ulong>(4866) >> 32);
		}

		public void ForseConnect()
		{
			NetWriteParameter(4864, (byte)0);
		}

		public RoutingBuses NetRs485BusNumber
		{
			get => (RoutingBuses)NetReadParameter<byte>(145);
			set => NetWriteParameter(145, (byte)value);
		}

		public RoutingBuses NetUsbBusNumber
		{
			get => (RoutingBuses)NetReadParameter<byte>(146);
			set => NetWriteParameter(146, (byte)value);
		}

		public RoutingBuses NetGsmBusNumber
		{
			get => (RoutingBuses)NetReadParameter<byte>(147);
			set => NetWriteParameter(147, (byte)value);
		}

		/// <summary>
		/// Cached copy of parameter 241 and its validity flag. The flag starts false and is cleared
		/// after each write, so the next getter rereads the device.
		/// </summary>
		byte rs485SettingsMask;
		bool isRs485SettingsMaskActual;

		private byte GetActualRs485SettingsMask()
		{
			if (isRs485SettingsMaskActual)
				return rs485SettingsMask;
			isRs485SettingsMaskActual = true;
			return rs485SettingsMask = NetReadParameter<byte>(241);
		}

		private BaudRates _netRs485BaudRate;
		private DataBits _netRs485DataBits;
		private StopBits _netRs485StopBits;
		private Parities _netRs485Parity;

		/// <summary>
		/// Rebuilds the whole packed byte from all four fields, first read from the device, so the
		/// settings not written keep what the device holds. Unchanged values skip the write.
		/// </summary>
		private void ChangeParameter<T> (ref T field, T value)
        {
			// Evaluating the tuple runs all four getters. Each getter stores its decoded value in
			// its backing field, so the fields match the device before one of them is replaced.
			_ = (NetRs485BaudRate, NetRs485DataBits, NetRs485StopBits, NetRs485Parity);
			if (field.Equals(value))
				return;
			field = value;
			// Bits 0–3 hold the baud rate, bit 4 the data bits, bit 5 the stop bits and bits 6–7
			// the parity. For example, baud 3, data 1, stop 0 and parity 2 give 3 | 16 | 0 | 128 =
			// 147.
			short parameterValue =
				(byte)((byte)_netRs485BaudRate
				| ((byte)_netRs485DataBits << 4)
				| ((byte)_netRs485StopBits << 5)
				| ((byte)_netRs485Parity << 6));
            NetWriteParameter<short>(241, parameterValue);
			isRs485SettingsMaskActual = false;
		}

		public BaudRates NetRs485BaudRate
		{
			get => _netRs485BaudRate = (BaudRates)(GetActualRs485SettingsMask() & 15u);
			set => ChangeParameter(ref _netRs485BaudRate, value);
		}

		public DataBits NetRs485DataBits
		{
			get => _netRs485DataBits = (DataBits)((GetActualRs485SettingsMask() >> 4) & 1u);
			set => ChangeParameter(ref _netRs485DataBits, value);
		}

		public StopBits NetRs485StopBits
		{
			get => _netRs485StopBits = (StopBits)((GetActualRs485SettingsMask() >> 5) & 1u);
			set => ChangeParameter(ref _netRs485StopBits, value);
		}

		public Parities NetRs485Parity
		{
			get => _netRs485Parity = (Parities)(GetActualRs485SettingsMask() >> 6);
			set => ChangeParameter(ref _netRs485Parity, value);
		}

		public static readonly PulsarDeviceDriver.ChannelInfo NormalOperationDurationChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(16);
		public static readonly PulsarDeviceDriver.ChannelInfo ErrorsChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(17);
	}
}
