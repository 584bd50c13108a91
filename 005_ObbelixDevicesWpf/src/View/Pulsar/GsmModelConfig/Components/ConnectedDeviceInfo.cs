/*
 * Describes one connected GSM module by its version, network address and type name, plus
 * capability flags that other code sets later. Support is decided once, in the constructor, from
 * the product and modification numbers. An unsupported device is marked as needing another
 * configurator and an error is logged. Two instances are equal when address, type name and version
 * all match.
 */
using System;

using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components
{
    internal sealed class ConnectedDeviceInfo
        : IEquatable<ConnectedDeviceInfo>
    {
        /// <summary>
        /// Version must be assigned before CheckDeviceSupported runs, because the check reads it. A
        /// null version throws. A null type name is accepted as is.
        /// </summary>
        public ConnectedDeviceInfo(
            VersionInfo version,
            uint networkAddress,
            string deviceTypeName)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            NetworkAddress = networkAddress;
            DeviceTypeName = deviceTypeName;
            IsDeviceSupported = CheckDeviceSupported();
        }

        public VersionInfo Version { get; }
        public uint NetworkAddress { get; }
        public string DeviceTypeName { get; }
        public uint? Password { get; set; }
        public uint? SerialNumber { get; set; }
        /// <summary>
        /// Set from CheckDeviceSupported at construction, but still writable, so a later assignment
        /// can override that result.
        /// </summary>
        public bool IsDeviceSupported { get; set; }

        public bool IsOtherConfiguratorNeeded { get; private set; }
        public bool IsStatisticSupported { get; set; }
        public bool IsExtraStatisticSupported { get; set; }
        public bool IsServerModeSupported { get; set; }

        /// <summary>
        /// True when either the newer or the older schedule mode change flag is set.
        /// </summary>
        public bool IsScheduleModeChangeSupported =>
            IsScheduleModeChangeSupportedSmart ||
            IsScheduleModeChangeSupportedOld;
        public bool IsScheduleModeChangeSupportedSmart { get; set; }
        public bool IsScheduleModeChangeSupportedOld { get; set; }

        public bool IsAdditionalConnectAttemptsSupported { get; set; }
        public bool IsEnableScheduleWriteSupported { get; set; }
        public bool IsConnectEveryDayModeInScheduleCalendarSupported { get; set; }

        public byte GsmModemConfigurationsCount { get; set; }
        public bool CanActivateConfigurations { get; set; }
        public bool CanReadSimInfo { get; set; }
        public bool CanReadIpAddress { get; set; }
        public bool CanSetNetworkTypePriority { get; set; }
        public bool CanConnectToServerPool { get; set; }

        public bool IsMasterModeSupported { get; set; }
        public byte[] MasterModePorts { get; set; }
        public bool IsMccMncCodeSupported { get; set; }

        /// <summary>
        /// Rejects product 29 when the last decimal digit of the modification is 5. For example,
        /// modification 15 gives 15 % 10 = 5 and is rejected, while 12 passes. A rejection sets
        /// IsOtherConfiguratorNeeded and logs an error saying this tool does not support the
        /// device.
        /// </summary>
        private bool CheckDeviceSupported()
        {
            const int moduleGsmNetworkDevice = 29;

            if (Version.Product == moduleGsmNetworkDevice && Version.Modification % 10 == 5)
            {
                IsOtherConfiguratorNeeded = true;
                Log.Message(
                    "Ошибка при работе с устройством: \"{0}\"", 
                    LoggerLevel.Error,
                    "Данное устройство не поддерживается инструментом \"Настройка GSM модуля\""
                    );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Capability flags, password and serial number are left out of the comparison, so two
        /// reads of the same device compare equal even when their flags differ.
        /// </summary>
        public bool Equals(ConnectedDeviceInfo other)
        {
            if (other == null)
                return false;

            return NetworkAddress == other.NetworkAddress
                && DeviceTypeName == other.DeviceTypeName
                && Version.Equals(other.Version);
        }
    }
}
