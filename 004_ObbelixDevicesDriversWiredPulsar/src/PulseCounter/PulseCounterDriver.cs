/*
 * Presents a six-channel pulse counter as properties, each tied to a fixed parameter number. Every
 * access reads from or writes to the device through the inherited NetReadParameter and
 * NetWriteParameter calls, with no caching. Per-channel settings sit at consecutive numbers, so
 * channel n uses the block's base plus n − 1. The static ChannelInfo fields pair channel indices
 * with the value type used for them.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.PulseCounter
{
    public class PulseCounterDriver : PulsarIotDeviceDriver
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

        /// <summary>
        /// Getter only: this driver can read parameter 8 but offers no way to write it.
        /// </summary>
        public uint NetWorkingDuration
        {
            get => NetReadParameter<uint>(8);
        }

        public uint NetAccumulatedErrors
        {
            get => NetReadParameter<uint>(9);
            set => NetWriteParameter(9, value);
        }

        /// <summary>
        /// Pulse weights for channels 1–6 occupy parameters 32–37 as floats. For example, channel 4
        /// maps to 32 + 3 = 35.
        /// </summary>
        public float NetChannel1PulseWeight
        {
            get => NetReadParameter<float>(32);
            set => NetWriteParameter(32, value);
        }

        public float NetChannel2PulseWeight
        {
            get => NetReadParameter<float>(33);
            set => NetWriteParameter(33, value);
        }

        public float NetChannel3PulseWeight
        {
            get => NetReadParameter<float>(34);
            set => NetWriteParameter(34, value);
        }

        public float NetChannel4PulseWeight
        {
            get => NetReadParameter<float>(35);
            set => NetWriteParameter(35, value);
        }

        public float NetChannel5PulseWeight
        {
            get => NetReadParameter<float>(36);
            set => NetWriteParameter(36, value);
        }

        public float NetChannel6PulseWeight
        {
            get => NetReadParameter<float>(37);
            set => NetWriteParameter(37, value);
        }

        /// <summary>
        /// Parameters 64 and 65 are 16-bit values, with one of each rather than one per channel.
        /// </summary>
        public ushort NetMinDurationOfLowLevelPulse
        {
            get => NetReadParameter<ushort>(64);
            set => NetWriteParameter(64, value);
        }

        public ushort NetMinDurationOfHighLevelPulse
        {
            get => NetReadParameter<ushort>(65);
            set => NetWriteParameter(65, value);
        }

        /// <summary>
        /// Per-channel error counters use parameters 128–133, so channel 6 maps to 128 + 5 = 133.
        /// These counters can be written as well as read.
        /// </summary>
        public uint NetChannel1ErrorsCount
        {
            get => NetReadParameter<uint>(128);
            set => NetWriteParameter(128, value);
        }

        public uint NetChannel2ErrorsCount
        {
            get => NetReadParameter<uint>(129);
            set => NetWriteParameter(129, value);
        }

        public uint NetChannel3ErrorsCount
        {
            get => NetReadParameter<uint>(130);
            set => NetWriteParameter(130, value);
        }

        public uint NetChannel4ErrorsCount
        {
            get => NetReadParameter<uint>(131);
            set => NetWriteParameter(131, value);
        }

        public uint NetChannel5ErrorsCount
        {
            get => NetReadParameter<uint>(132);
            set => NetWriteParameter(132, value);
        }

        public uint NetChannel6ErrorsCount
        {
            get => NetReadParameter<uint>(133);
            set => NetWriteParameter(133, value);
        }
        
        /// <summary>
        /// Read-only 16-bit value at parameter 176, the same number the modem driver uses for its
        /// battery voltage.
        /// </summary>
        public ushort NetBatteryVoltage
        {
            get => NetReadParameter<ushort>(176);
        }

        /// <summary>
        /// Reads parameter 4866 as a 64-bit value and returns only its upper 32 bits. A raw value
        /// of 0x0000000500000009 yields 5.
        /// </summary>
        public uint NetGsmWorkingDuration
        {
            get => (uint)(NetReadParameter<ulong>(4866) >> 32);
        }

        /// <summary>
        /// Channel descriptors are zero-based: index 0 belongs to Channel1 and index 5 to Channel6,
        /// and each is typed as float.
        /// </summary>
        public static readonly PulsarDeviceDriver.ChannelInfo Channel1ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(0);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel2ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(1);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel3ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(2);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel4ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(3);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel5ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(4);
        public static readonly PulsarDeviceDriver.ChannelInfo Channel6ChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(5);

        /// <summary>
        /// Indices 16 and 17 are typed as uint and match the two descriptors declared in the modem
        /// driver.
        /// </summary>
        public static readonly PulsarDeviceDriver.ChannelInfo NormalOperationDurationChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(16);
        public static readonly PulsarDeviceDriver.ChannelInfo ErrorsChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(17);
    }
}
