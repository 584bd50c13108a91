/*
 * Groups connection stages into three values; NonActive is 0, the default.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Status
{
    internal enum StageGroup
    {
        NonActive,
        Startup,
        Active
    }
}
