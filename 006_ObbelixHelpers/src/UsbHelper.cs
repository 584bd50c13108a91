/*
 * Lists the attached USB devices that have a COM port by reading the Windows registry. Enumerate
 * first collects the port names in the serial communication map, which holds the ports present
 * now. It then walks every device key and instance key under the USB enumeration key. An instance
 * is kept only when its Device Parameters give a PortName that is in that set and reads as COM
 * followed by a number. Device holds only the joined hardware ids and the port number.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Helpers
{
    /// <summary>
    /// USB devices that have a COM port (Windows only).
    /// </summary>
    public static class UsbHelper
    {
        public sealed class Device
        {
            private const string USB_ENUM_KEY = @"SYSTEM\CurrentControlSet\Enum\USB";
            private const string SERIALCOMM_KEY = @"HARDWARE\DEVICEMAP\SERIALCOMM";

            /// <summary>
            /// Only Enumerate creates devices.
            /// </summary>
            private Device(string hardwareId, int com)
            {
                HardwareId = hardwareId;
                COM = com;
            }

            /// <summary>
            /// Hardware ids of the device joined by ';', e.g. "USB\VID_0483&amp;PID_5740&amp;REV_0200;USB\VID_0483&amp;PID_5740".
            /// </summary>
            public string HardwareId { get; private set; }

            /// <summary>
            /// Number of the device's COM port (5 for COM5).
            /// </summary>
            public int COM { get; private set; }

            /// <summary>
            /// Devices present now with a COM port; empty where there is no Windows registry.
            /// </summary>
            public static IEnumerable<Device> Enumerate()
            {
                var result = new List<Device>();
                // The registry calls below exist only on Windows, so other systems get the empty
                // list.
                if (!OperatingSystem.IsWindows())
                    return result;

                HashSet<string> presentPorts;
                using (RegistryKey serialComm = Registry.LocalMachine.OpenSubKey(SERIALCOMM_KEY))
                {
                    // Without the map no port counts as present, so nothing could match.
                    if (serialComm == null)
                        return result;
                    // Only string values are kept. The set ignores case, so a PortName of com5
                    // still matches COM5.
                    presentPorts = new HashSet<string>(serialComm.GetValueNames().Select(name => serialComm.GetValue(name) as string)
                        .Where(port => port != null), StringComparer.OrdinalIgnoreCase);
                }

                using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(USB_ENUM_KEY))
                {
                    if (usb == null)
                        return result;

                    // Every instance under every device key is checked. A key that fails to open
                    // is skipped and does not end the scan.
                    foreach (string deviceName in usb.GetSubKeyNames())
                    {
                        using (RegistryKey deviceKey = usb.OpenSubKey(deviceName))
                        {
                            if (deviceKey == null)
                                continue;

                            foreach (string instanceName in deviceKey.GetSubKeyNames())
                            {
                                using (RegistryKey instanceKey = deviceKey.OpenSubKey(instanceName))
                                using (RegistryKey parametersKey = instanceKey?.OpenSubKey("Device Parameters"))
                                {
                                    string port = parametersKey?.GetValue("PortName") as string;
                                    int com;
                                    // Trace: a PortName of COM12 that is listed in the map gives
                                    // 12. LPT1, a port missing from the map or COMX is skipped.
                                    if (port == null || !presentPorts.Contains(port) ||
                                        !port.StartsWith("COM", StringComparison.OrdinalIgnoreCase) ||
                                        !int.TryParse(port.Substring(3), out com))
                                        continue;

                                    // instanceKey is not null here, because a null key would have
                                    // left port null above.
                                    var ids = instanceKey.GetValue("HardwareID") as string[];
                                    // Falls back to USB\ plus the device key name when HardwareID
                                    // is absent or is not a string array.
                                    string hardwareId = ids != null ? string.Join(";", ids) : @"USB\" + deviceName;
                                    result.Add(new Device(hardwareId, com));
                                }
                            }
                        }
                    }
                }
                return result;
            }
        }
    }
}
