/*
 * Holds the modem's connection statistics for display, taken from the driver's
 * GsmConnectionStatistic. Assign copies the counters and the last error into change-notifying
 * properties and passes the status to RefreshStatuses. RefreshStatuses redraws the fixed stage
 * list as a progress line: every stage returns to its default, the current stage becomes active
 * and the non-idle stages before it become completed. The private status field remembers the last
 * status drawn, so the indicators are rebuilt only when the status changes. Extra is a separate
 * nested model that Assign does not update.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Extra;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Status;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig
{
    /// <summary>
    /// Connection statistics of the modem: counters, last error, the stage list and the extra
    /// statistics.
    /// </summary>
    internal sealed class ModemStatisticsModel : BaseViewModel
    {
        /// <summary>
        /// Starts true, so the view treats the statistics as supported until the first Assign with
        /// null.
        /// </summary>
        bool isSupported = true;

        public bool IsSupported
        {
            get => isSupported;
            set => Set(ref isSupported, value, notify: true);
        }

        ushort successfulConnectionsCount;

        public ushort SuccessfulConnectionsCount
        {
            get => successfulConnectionsCount;
            set => Set(ref successfulConnectionsCount, value, notify: true);
        }

        ushort failedConnectionsCount;

        public ushort FailedConnectionsCount
        {
            get => failedConnectionsCount;
            set => Set(ref failedConnectionsCount, value, notify: true);
        }

        ushort errorsCount;

        public ushort ErrorsCount
        {
            get => errorsCount;
            set => Set(ref errorsCount, value, notify: true);
        }

        string lastError;

        public string LastError
        {
            get => lastError;
            set => Set(ref lastError, value, notify: true);
        }

        LoggerLevel lastErrorLevel;

        public LoggerLevel LastErrorLevel
        {
            get => lastErrorLevel;
            set => Set(ref lastErrorLevel, value, notify: true);
        }

        /// <summary>
        /// The last status drawn by RefreshStatuses; it is compared with the incoming status to
        /// skip a redraw that would change nothing.
        /// </summary>
        PulsarIotDeviceDriver.ModemStatus status;

        /// <summary>
        /// The stages in the order they are shown.
        /// </summary>
        public List<ModemStatusModel> Statuses { get; } = new List<ModemStatusModel>
        {
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.Reset, StageGroup.NonActive, StageIndicator.Disabled, StageIndicator.Activated),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.ModemIdle, StageGroup.NonActive, StageIndicator.Disabled, StageIndicator.Activated),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.ModemStartup, StageGroup.Startup, StageIndicator.Wait, StageIndicator.Blinking),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.CheckingSIMCard, StageGroup.Startup, StageIndicator.Wait, StageIndicator.Blinking),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.NetRegistering, StageGroup.Startup, StageIndicator.Wait, StageIndicator.Blinking),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.PdpActivating, StageGroup.Startup, StageIndicator.Wait, StageIndicator.Blinking),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.WaitConnection, StageGroup.Active, StageIndicator.Wait, StageIndicator.Blinking),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.Connecting, StageGroup.Active, StageIndicator.Wait, StageIndicator.Blinking),
            new ModemStatusModel(PulsarIotDeviceDriver.ModemStatus.Connected, StageGroup.Active, StageIndicator.Wait, StageIndicator.Activated),
        };

        /// <summary>
        /// Assign never writes to this object.
        /// </summary>
        public ExtraStaticticModel Extra { get; } = new ExtraStaticticModel();

        /// <summary>
        /// A null statistic marks the statistics as unsupported and keeps the previous counters.
        /// </summary>
        public void Assign(PulsarIotDeviceDriver.GsmConnectionStatistic data)
        {
            // The flag is written before anything else, so a null statistic still raises a change
            // for IsSupported even though the counters keep their old values.
            IsSupported = data != null;
            if (!IsSupported)
            {
                return;
            }

            SuccessfulConnectionsCount = data.SuccessfulConnectionsCount;
            FailedConnectionsCount = data.FailedConnectionsCount;
            ErrorsCount = data.ErrorsCount;
            LastError = data.LastError;
            // A status that equals the one already shown leaves every stage indicator as it is.
            RefreshStatuses(data.Status);
            LastErrorLevel = data.LastErrorLevel;
        }

        /// <summary>
        /// Every stage goes back to its default indicator, the current one becomes active and the
        /// non-idle stages before it (by enum value) are completed.
        /// </summary>
        void RefreshStatuses(PulsarIotDeviceDriver.ModemStatus value)
        {
            // Skipping an unchanged status keeps stages that are already completed or active from
            // being reset on each Assign that repeats the same status.
            if (status == value)
            {
                return;
            }

            status = value;
            foreach (var s in Statuses)
            {
                s.ToDefaultState();
            }

            // A status that has no entry in Statuses leaves all stages at their defaults, with
            // none active.
            var currentModel = Statuses.FirstOrDefault(p => p.Status == status);
            if (currentModel == null)
            {
                return;
            }

            currentModel.ToActiveState();
            // Stages are compared by enum value, not by list position. If the enum values follow
            // the list order, the status Connecting marks ModemStartup, CheckingSIMCard,
            // NetRegistering, PdpActivating and WaitConnection as completed. Reset and ModemIdle
            // stay at their defaults because they are in the NonActive group.
            foreach (var s in Statuses.Where(p => p.Group != StageGroup.NonActive).Where(p => p.Status < currentModel.Status))
            {
                s.Indicator = StageIndicator.Completed;
            }
        }
    }
}
