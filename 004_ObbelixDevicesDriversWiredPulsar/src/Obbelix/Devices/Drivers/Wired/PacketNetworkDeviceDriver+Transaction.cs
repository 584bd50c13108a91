using Obbelix.Protocols.Adapters;

namespace Obbelix.Devices.Drivers.Wired
{
    partial class PacketNetworkDeviceDriver
    {
        /// <summary>
        /// Runs the request through the given adapter; transport and device errors become
        /// exceptions, and a reply of another type than T is unexpected.
        /// </summary>
        protected T Transaction<T>(PacketAdapter.BaseOutgoingPacket request, PacketAdapter adapter) where T : PacketAdapter.BaseIncomingPacket
        {
            var packet = adapter.Transaction(request);

            CheckIncomingPacket(packet);

            var result = packet as T;

            if (result == null)
            {
                throw new PacketNetworkDeviceUnexpectedException(packet);
            }

            return result;
        }
    }
}
