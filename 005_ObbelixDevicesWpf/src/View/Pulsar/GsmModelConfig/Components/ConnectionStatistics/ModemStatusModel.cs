/*
 * Represents one modem status stage in the connection display, with its group and two indicators
 * given at construction. ToDefaultState and ToActiveState switch Indicator between those
 * indicators, and ToString shows the status's friendly name.
 */
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Status;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics
{
    internal sealed class ModemStatusModel : BaseViewModel
    {
        public ModemStatusModel(PulsarIotDeviceDriver.ModemStatus status, StageGroup group, StageIndicator defaultIndicator, StageIndicator activeIndicator)
        {
            Status = status;
            Group = group;
            this.defaultIndicator = defaultIndicator;
            this.activeIndicator = activeIndicator;

            // Starting in the default state means Indicator is set as soon as the object exists.
            ToDefaultState();
        }


        readonly StageIndicator defaultIndicator;
        readonly StageIndicator activeIndicator;

        StageIndicator indicator;

        public PulsarIotDeviceDriver.ModemStatus Status { get; }
        public StageGroup Group { get; }

        public StageIndicator Indicator
        {
            get => indicator;
            set => Set(ref indicator, value, notify: true);
        }


        public void ToDefaultState()
        {
            Indicator = defaultIndicator;
        }

        public void ToActiveState()
        {
            Indicator = activeIndicator;
        }

        public override string ToString()
        {
            return Status.FriendlyName();
        }
    }
}
