/*
 * Finds out which kind of device answers at this address. It first reads parameter 0 over the
 * current protocol and, if that parameter is unsupported, asks again with the legacy adapter.
 */
using Obbelix.Connections.Model;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    partial class PulsarDeviceDriver
    {
        public DeviceInfo NetInfo
        {
            get
            {
                try
                {
                    return new DeviceInfo(this.NetReadParameter<ushort>(0), GenerationType.Iot);
                }
                catch (PulsarDeviceProtocolException ex)
                {
                    // Only protocol error 4, the unsupported-parameter error, leads to the legacy
                    // attempt. Every other protocol error propagates.
                    if (ex.Code != 4)
                    {
                        throw;
                    }
                }

                // The temporary adapter reuses this driver's connection and address, so the legacy
                // request goes to the same device over the same link.
                var adapter = new PulsarLegacyAdapter
                {
                    Connection = this.Connection,
                    Address = this.Address
                };

                try
                {
                    var resultIncomingPacket = Transaction<PulsarLegacyAdapter.ReadRegistersIncomingPacket>(new PulsarLegacyAdapter.ReadDeviceTypeOutgoingPacket(), adapter);

                    // The reply must hold exactly one register, whose first two bytes carry the
                    // type code.
                    if (resultIncomingPacket.Count != 1)
                    {
                        throw new NetworkDeviceBadContentException();
                    }

                    return new DeviceInfo(DataHelper.ConvertFrom<ushort>(resultIncomingPacket.Data, 0), GenerationType.Legacy);
                }
                catch (NetworkDeviceTimeoutException ex)
                {
                    if (ex.Direction != TransferDirection.Transmit)
                    {
                        throw;
                    }
                }

                // The result is null only when the legacy request timed out in the transmit
                // direction. Timeouts in any other direction are rethrown.
                return null;
            }
        }
    }
}
