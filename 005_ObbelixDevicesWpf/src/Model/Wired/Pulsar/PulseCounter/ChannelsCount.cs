namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter
{
    /// <summary>
    /// Values equal the real channel count, so casting to int gives the number of channels
    /// directly.
    /// </summary>
    public enum ChannelsCount
    {
        /// <summary>
        /// 3 канала
        /// </summary>
        C3 = 3,

        /// <summary>
        /// 6 каналов
        /// </summary>
        C6 = 6
    }
}
