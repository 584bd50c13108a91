/*
 * Holds the optional extra connection statistics for display. Assign copies a driver record and
 * marks the whole block unsupported when the record is null. SignalLevel is derived from
 * SignalStrength, and the SignalStrength setter raises its change. Technology is built as a
 * slash-joined list of the supported radio types.
 */
using System;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConnectionStatistics.Extra
{
    internal sealed class ExtraStaticticModel : BaseViewModel
    {
        bool isSupported = true;

        public bool IsSupported
        {
            get => isSupported;

            set
            {
                // Losing support also clears server-mode support, so the UI cannot show it for an
                // unsupported block.
                Set(ref isSupported, value, notify: true);

                if (!isSupported)
                {
                    IsServerModeSupported = false;
                }
            }
        }

        TimeSpan gsmTotalWorkingTime;

        public TimeSpan GsmTotalWorkingTime
        {
            get => gsmTotalWorkingTime;
            set => Set(ref gsmTotalWorkingTime, value, notify: true);
        }

        /// <summary>
        /// Thresholds are checked top-down: -70 gives Excellent, -90 gives Fair and -101 gives
        /// Poor. A null strength matches no relational pattern and falls through to Unknown.
        /// </summary>
        public SignalLevels SignalLevel => SignalStrength switch
        {
            >= -70 => SignalLevels.Excellent,
            >= -85 => SignalLevels.Good,
            >= -100 => SignalLevels.Fair,
            < -100 => SignalLevels.Poor,
            _ => SignalLevels.Unknown,
        };

        sbyte? signalStrength;

        public sbyte? SignalStrength
        {
            get => signalStrength;

            set
            {
                Set(ref signalStrength, value, notify: true);

                DoPropertyChanged(nameof(SignalLevel));
            }
        }

        bool isServerModeSupported;

        public bool IsServerModeSupported
        {
            get => isServerModeSupported;
            set => Set(ref isServerModeSupported, value, notify: true);
        }

        string technology;

        public string Technology
        {
            get => technology;
            set => Set(ref technology, value, notify: true);
        }

        public void Assign(PulsarIotDeviceDriver.GsmConnectionExtraStatistic data)
        {
            // On a null record it returns early, and the previous statistics other than
            // IsServerModeSupported stay as they were.
            IsSupported = data is not null;

            if (!IsSupported)
            {
                return;
            }

            IsServerModeSupported = data.IsServerModeSupported;
            SignalStrength = data.SignalStrength;

            // A reading of 127 is shown as no value, which SignalLevel then reports as Unknown.
            if (data.SignalStrength == 127)
            {
                SignalStrength = null;
            }

            // The driver value is treated as a count of seconds.
            GsmTotalWorkingTime = TimeSpan.FromSeconds(data.GsmTotalWorkingTime);
            Technology = string.Empty;

            // Both flags give "2G/NB-IOT", and neither flag leaves an empty string.
            if (data.Is2gSupported)
            {
                Technology += "2G";
            }

            if (data.IsNbIotSupported)
            {
                if (Technology.Length > 0)
                {
                    Technology += '/';
                }

                Technology += "NB-IOT";
            }
        }
    }
}
