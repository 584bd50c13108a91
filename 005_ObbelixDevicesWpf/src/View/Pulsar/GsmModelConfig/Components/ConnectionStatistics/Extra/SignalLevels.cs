/*
 * Signal levels rise in value from Unknown (0) through Poor to Excellent (4).
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Extra
{
    internal enum SignalLevels
    {
        Unknown,
        Poor,
        Fair,
        Good,
        Excellent
    }
}
