/*
 * Lists a stage indicator's display states; Disabled is 0, the default value.
 */
namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Status
{
    internal enum StageIndicator
    {
        Disabled,
        Wait,
        Blinking,
        Activated,
        Completed
    }
}
