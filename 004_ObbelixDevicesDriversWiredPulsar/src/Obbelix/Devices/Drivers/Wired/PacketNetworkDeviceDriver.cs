/*
 * Builds drivers that talk to a device by exchanging packets through a PacketAdapter: the
 * Connection property is forwarded to the adapter, requests go out through Transaction, and each
 * reply can be checked with CheckIncomingPacket, which turns transport error packets into the
 * device exception hierarchy. A further exception carries a reply that did not match what was
 * expected, keeping the packet for inspection.
 */
using System;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Devices.Helpers;
using Obbelix.Protocols.Adapters;

namespace Obbelix.Devices.Drivers.Wired
{
    public abstract partial class PacketNetworkDeviceDriver : NetworkDeviceDriver
    {
        #region Constructors

        protected PacketNetworkDeviceDriver(PacketAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }
            this.adapter = adapter;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Reads and writes pass straight to the adapter, so the driver holds no connection state
        /// of its own.
        /// </summary>
        public override IConnectionProvider Connection
        {
            get { return adapter.Connection; }
            set { adapter.Connection = value; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Ordinary packets return silently; only NetworkErrorPacket instances throw, mapping
        /// Cancel to cancellation, Interruption to lost connection, receive and transmit timeouts
        /// to timeouts tagged with their direction, and BrokenPacket to bad content, while any
        /// other error code throws ArgumentOutOfRangeException. Overrides can add device-specific
        /// checks.
        /// </summary>
        protected virtual void CheckIncomingPacket(PacketAdapter.BaseIncomingPacket packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }
            var errorPacket = packet as PacketAdapter.NetworkErrorPacket;
            if (errorPacket == null)
            {
                return;
            }
            switch (errorPacket.Error)
            {
                case PacketTransferError.Cancel:
                    throw new OperationCanceledDeviceException();
                case PacketTransferError.Interruption:
                    throw new NetworkDeviceNotConnectedException();
                case PacketTransferError.TimeoutRx:
                    throw new NetworkDeviceTimeoutException(TransferDirection.Receive, "Прибор не отвечает");
                case PacketTransferError.TimeoutTx:
                    throw new NetworkDeviceTimeoutException(TransferDirection.Transmit, "Ошибка передачи пакета");
                case PacketTransferError.BrokenPacket:
                    throw new NetworkDeviceBadContentException("Полученный пакет битый");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Delegates to the two-argument overload with this driver's own adapter, returning the
        /// reply typed as T.
        /// </summary>
        protected T Transaction<T>(PacketAdapter.BaseOutgoingPacket request) where T : PacketAdapter.BaseIncomingPacket
        {
            return Transaction<T>(request, adapter);
        }
        #endregion
        #region Fields

        protected readonly PacketAdapter adapter;

        #endregion
    }

    public abstract class PacketNetworkDeviceException : NetworkDeviceException
    {
        #region Constructors

        protected internal PacketNetworkDeviceException(string message)
            : base(message)
        { }

        #endregion
    }

    public sealed class PacketNetworkDeviceUnexpectedException : PacketNetworkDeviceException
    {
        #region Constructors

        internal PacketNetworkDeviceUnexpectedException(PacketAdapter.BaseIncomingPacket packet)
            : base("Не ожиданный ответ")
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }
            // Stores the offending reply so catchers can inspect what actually arrived.
            Packet = packet;
        }
        #endregion
        #region Properties

        public PacketAdapter.BaseIncomingPacket Packet { get; private set; }
        public override Obbelix.Helpers.Model.LoggerLevel Level => Obbelix.Helpers.Model.LoggerLevel.Error;
        #endregion
    }
}
