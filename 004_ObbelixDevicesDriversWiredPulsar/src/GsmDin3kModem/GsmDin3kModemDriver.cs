/*
 * Presents a GSM DIN modem on the Pulsar protocol as a set of numbered parameters. It defines five
 * archive channel descriptors, per-channel pulse weights and error counters for three channels,
 * pulse duration limits, battery voltage and a 12 V output. Each one is read or written through
 * the inherited NetReadParameter and NetWriteParameter.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.GsmDin3kModem
{
    public class GsmDin3kModemDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// Channel indexes run from 0 to 4 without gaps; used as in the gas meter's archive read,
        /// each index is the bit position in the channel mask.
        /// </summary>
        public static readonly PulsarDeviceDriver.ChannelInfo Channel1ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(0);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel2ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(1);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel3ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(2);
        public static readonly PulsarDeviceDriver.ChannelInfo NormalOperationDurationChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(3);
        public static readonly PulsarDeviceDriver.ChannelInfo ErrorsChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(4);
        public uint NetSerialNumber { get => NetReadParameter<uint>(3); set => NetWriteParameter(3, value); }
        public uint NetWorkingDurationWithErrors { get => NetReadParameter<uint>(6); set => NetWriteParameter(6, value); }
        public uint NetWorkingDuration => NetReadParameter<uint>(8);
        public uint NetAccumulatedErrors { get => NetReadParameter<uint>(9); set => NetWriteParameter(9, value); }

        public float NetChannel1PulseWeight { get => NetReadParameter<float>(32); set => NetWriteParameter(32, value); }
        public float NetChannel2PulseWeight { get => NetReadParameter<float>(33); set => NetWriteParameter(33, value); }
        public float NetChannel3PulseWeight { get => NetReadParameter<float>(34); set => NetWriteParameter(34, value); }
        public ushort NetMinDurationOfLowLevelPulse { get => NetReadParameter<ushort>(64); set => NetWriteParameter(64, value); }
        public ushort NetMinDurationOfHighLevelPulse { get => NetReadParameter<ushort>(65); set => NetWriteParameter(65, value); }

        public uint NetChannel1ErrorsCount { get => NetReadParameter<uint>(128); set => NetWriteParameter(128, value); }
        public uint NetChannel2ErrorsCount { get => NetReadParameter<uint>(129); set => NetWriteParameter(129, value); }
        public uint NetChannel3ErrorsCount { get => NetReadParameter<uint>(130); set => NetWriteParameter(130, value); }

        public ushort NetBatteryVoltage => NetReadParameter<ushort>(176);

        /// <summary>
        /// Flags are written as an explicit byte 1 or 0 and read true only for a stored 1.
        /// </summary>
        public bool Net_12vOutput_IsEnabled { get => NetReadParameter<byte>(192) == 1; set => NetWriteParameter<byte>(192, (byte)(value ? 1 : 0)); }
        public bool Net_12vOutput_AccessMode { get => NetReadParameter<byte>(193) == 1; set => NetWriteParameter<byte>(193, (byte)(value ? 1 : 0)); }

        /// <summary>
        /// Parameter 4866 is read as a 64-bit value and only its upper 32 bits are returned, so a
        /// raw 0x0000000500000007 gives 5; the gas meter driver reads the same parameter number as
        /// a uint.
        /// </summary>
        public uint NetGsmWorkingDuration => (uint)(NetReadParameter<ulong>(4866) >> 32);
    }
}
