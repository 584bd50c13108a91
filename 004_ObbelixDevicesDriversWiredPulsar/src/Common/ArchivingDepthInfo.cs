/*
 * Splits one 64-bit device parameter into four 16-bit archive depths. The parameter is fetched
 * through the driver the first time any depth is read, and that value is reused afterwards.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.Common
{
    public class ArchivingDepthInfo
    {
        protected const ushort PARAM_ADDRESS = 130;
        protected readonly PulsarIotDeviceDriver driver;
        /// <summary>
        /// Stays null until the first property read and is never cleared, so later changes on the
        /// device are not seen. Example: 0x0004_0003_0002_0001 gives hourly 1, daily 2, monthly 3
        /// and event log 4.
        /// </summary>
        protected ulong? mask;

        public ArchivingDepthInfo(PulsarIotDeviceDriver driver)
        {
            this.driver = driver;
        }

        public ushort HourlyArchiveDepth
        {
            get => (ushort)GetMask();
        }

        public ushort DailyArchiveDepth
        {
            get => (ushort)(GetMask() >> 16);
        }

        public ushort MonthlyArchiveDepth
        {
            get => (ushort)(GetMask() >> 32);
        }

        public ushort EventLogDepth
        {
            get => (ushort)(GetMask() >> 48);
        }

        protected virtual ulong GetMask()
        {
            if (!mask.HasValue)
                mask = driver.NetReadParameter<ulong>(PARAM_ADDRESS);
            return mask.Value;
        }
    }
}
