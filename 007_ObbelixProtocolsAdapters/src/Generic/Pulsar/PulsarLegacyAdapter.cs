/*
 * Frames and parses the legacy Pulsar protocol. An outgoing frame is the adapter's raw address
 * bytes, then a command byte, a big-endian register address and register count, then a CRC16
 * computed by Crc16.Pulsar over all preceding bytes. TransactionCheckup validates a reply before
 * it is decoded: length, echoed address, command byte and checksum. DecodePacket then strips the
 * 4-byte address and 2-byte CRC and picks the packet type. A reply that begins with the broadcast
 * address is read as address detection; otherwise only the register-read command is accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;
using Obbelix.Helpers.Hash;

namespace Obbelix.Protocols.Adapters.Generic.Pulsar {
    /// <summary>
    /// Базовый адаптер протоколов устройств связи «Пульсар» (устаревший).
    /// </summary>
    public sealed class PulsarLegacyAdapter : BasePulsarAdapter {
        /// <summary>
        /// The first four reply bytes are compared with this value in host byte order to recognise
        /// an address-detection reply.
        /// </summary>
        private const uint ADDRESS_BROADCAST = 0xF00F0FF0;

        private const string STRING_UNKNOWN_PACKET = "unknown outgoing packet type";

        /// <summary>Размер поля «function code».</summary>
        private const int FIELD_SIZE_FUNCTION = 1;

        /// <summary>Размер поля «length».</summary>
        private const int FIELD_SIZE_LENGTH = 1;

        /// <summary>Размер в байтах поля «register».</summary>
        private const int FIELD_SIZE_REGISTER = 2;

        // ============================================================

        /// <summary>Команда чтения регистров.</summary>
        private const int COMMAND_REGISTER_READ = 3;

        // ============================================================

        private static bool IskBroadcastAddress( byte[] data, int offset ) {
            return BitConverter.ToUInt32( data, offset ) == ADDRESS_BROADCAST;
        }

        /// <inheritdoc/>
        protected override byte[] EncodePacket( PacketAdapter.BaseOutgoingPacket request ) {
            // Only this adapter's OutgoingPacket subclasses can be framed here; any other type
            // fails the cast.
            var packet = (OutgoingPacket) request;

            var data = new List<byte>();
            data.AddRange( rawAddress );
            var tmp = new List<byte>();
            packet.Encode( tmp );
            data.AddRange( tmp );

            // The CRC covers the address and the packet body, and its two bytes are appended in
            // host byte order.
            var crc = Crc16.Pulsar( data, data.Count );
            data.AddRange( BitConverter.GetBytes( crc ) );

            return data.ToArray();
        }

        /// <inheritdoc/>
        protected override PacketAdapter.BaseIncomingPacket DecodePacket( PacketAdapter.BaseOutgoingPacket request, byte[] data ) {
            var offset = 0;

            var isBroadcast = IskBroadcastAddress( data, 0 );
            // The body passed to the packet excludes the leading 4-byte address and the trailing
            // 2-byte CRC, so the checks in TransactionCheckup must already have ensured that
            // length.
            var tmp = new byte[data.Length - sizeof( uint ) /* address */- sizeof( ushort ) /* crc16 */];
            Array.Copy( data, sizeof( uint ), tmp, 0, tmp.Length );

            Type packetType = null;
            if ( isBroadcast )
                packetType = typeof(DetectAddressIncomingPacket);
            else {
                // For register replies, decoding starts past the function and length bytes, which
                // sit at the front of the stripped body.
                offset += FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH;

                // The command byte sits right after the address, at index 4 of the full frame,
                // which is index 0 of the body.
                switch ( data[sizeof( uint ) /* address */] ) {
                    case COMMAND_REGISTER_READ:
                        packetType = typeof(ReadRegistersIncomingPacket);
                        break;
                }
            }

            if ( packetType == null )
                throw new InvalidOperationException( STRING_UNKNOWN_PACKET );

            var packet = (IncomingPacket) Activator.CreateInstance( packetType );
            // A negative result from the packet's Decode turns the reply into null rather than a
            // packet.
            return packet.Decode( request, tmp, offset ) < 0 ? null : packet;
        }

        /// <inheritdoc/>
        protected override PacketTransferStatus TransactionCheckup( byte[] send, byte[] recv ) {
            // A reply shorter than address plus function plus length (six bytes) is too short for
            // either form.
            if ( recv.Length < sizeof( uint ) + FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH )
                return PacketTransferStatus.LowerSize;
            // The reply must echo the four address bytes that were sent.
            if ( !DataHelper.ComapreLists( send, 0, recv, 0, sizeof( uint ) ) )
                return PacketTransferStatus.InvalidContent;

            var minimalSize = 0;
            if ( IskBroadcastAddress( recv, 0 ) ) {
                // An address-detection reply needs 10 bytes: the broadcast address, a device-type
                // byte, a record-count byte and a 4-byte address.
                minimalSize = sizeof( uint ) + 1 /* device type */+ 1 /* record count */+ 4 /* address */;
                if ( recv.Length < minimalSize )
                    return PacketTransferStatus.LowerSize;
            }
            else {
                minimalSize = sizeof( uint ) + FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH;

                if ( recv.Length < sizeof( uint ) + FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH )
                    return PacketTransferStatus.LowerSize;

                // The frame size is 6 plus the length byte at index 5 plus 2 CRC bytes. For
                // example, a length byte of 4 requires at least 12 bytes.
                minimalSize += recv[sizeof( uint ) + FIELD_SIZE_FUNCTION] + sizeof( ushort );
                if ( recv.Length < minimalSize )
                    return PacketTransferStatus.LowerSize;

                if ( recv[sizeof( uint )] != COMMAND_REGISTER_READ )
                    return PacketTransferStatus.InvalidContent;
            }

            // The computed frame size is passed to ChecksumValidate, and its result alone decides
            // between Success and InvalidContent.
            return ChecksumValidate( recv, minimalSize )
                ? PacketTransferStatus.Success
                : PacketTransferStatus.InvalidContent;
        }

        #region IncomingPacket classes ====================================

        /// <summary>
        /// Базовый класс входящего пакета.
        /// </summary>
        public abstract class IncomingPacket : PacketAdapter.BaseIncomingPacket { }

        /// <summary>
        /// Входящий пакет: определение адреса.
        /// </summary>
        public sealed class DetectAddressIncomingPacket : IncomingPacket {
            /// <summary>
            /// Адрес из пакета.
            /// </summary>
            public uint Address { get; private set; }

            /// <inheritdoc/>
            protected override void Decode( byte[] data, ref int offset ) {
                base.Decode( data, ref offset );

                var size = data.Length - offset;
                // Exactly four bytes must remain; they are read as a little-endian BCD value
                // through BCD4LE.
                if ( size != 4 )
                    throw new BadContentException();

                var raw = new byte[4];
                Array.Copy( data, offset, raw, 0, raw.Length );
                Address = new BCD4LE { Data = raw }.Value;

                offset += size;
            }
        }

        /// <summary>
        /// Входящий пакет: чтение регистров.
        /// </summary>
        public sealed class ReadRegistersIncomingPacket : IncomingPacket {
            /// <summary>
            /// Байтовый массив данных.
            /// </summary>
            public byte[] Data { get; private set; }

            /// <summary>
            /// Кол-во регистров.
            /// </summary>
            public int Count => Data == null ? 0 : Data.Length / sizeof( ushort );

            /// <inheritdoc/>
            protected override void Decode( byte[] data, ref int offset ) {
                base.Decode( data, ref offset );

                var size = data.Length - offset;
                // Registers are two bytes each, so an odd byte count is rejected. For example, 6
                // bytes give Count 3.
                if ( size % sizeof( ushort ) != 0 )
                    throw new BadContentException();

                Data = new byte[size];
                Array.Copy( data, offset, Data, 0, size );

                offset += size;
            }
        }

        #endregion

        #region OutgoingPacket classes ====================================

        /// <summary>
        /// Базовый класс исходящего пакета.
        /// </summary>
        public abstract class OutgoingPacket : PacketAdapter.BaseOutgoingPacket {
            /// <summary>Команда.</summary>
            public abstract byte Command { get; }

            /// <summary>Адрес чтения.</summary>
            public abstract ushort Address { get; }

            /// <summary>Кол-во регистров.</summary>
            public abstract ushort Count { get; }

            /// <inheritdoc/>
            public override void Encode( List<byte> dest ) {
                base.Encode( dest );
                dest.Add( Command );
                // Address and count bytes are reversed after GetBytes, which yields big-endian on
                // a little-endian host. For example, a register address of 0x246 with count 1
                // encodes as 03 02 46 00 01.
                dest.AddRange( BitConverter.GetBytes( Address ).Reverse().ToArray() );
                dest.AddRange( BitConverter.GetBytes( Count ).Reverse().ToArray() );
            }
        }

        /// <summary>
        /// Исходящий пакет для определения адреса.
        /// </summary>
        public sealed class DetectAddressOutgoingPacket : OutgoingPacket {
            /// <inheritdoc/>
            public override byte Command => 0;

            /// <inheritdoc/>
            public override ushort Address => 0;

            /// <inheritdoc/>
            public override ushort Count => 0;
        }

        /// <summary>
        /// Исходящий пакет для чтения регистров.
        /// </summary>
        public abstract class CustomReadRegistersOutgoingPacket : OutgoingPacket {
            /// <inheritdoc/>
            public sealed override byte Command => COMMAND_REGISTER_READ;
        }

        /// <summary>
        /// Исходящий пакет для чтения типа устройства.
        /// </summary>
        public sealed class ReadDeviceTypeOutgoingPacket : CustomReadRegistersOutgoingPacket {
            /// <inheritdoc/>
            public override ushort Address => 0x246;

            /// <inheritdoc/>
            public override ushort Count => 1;
        }

        /// <summary>
        /// Исходящий пакет для чтения регистров.
        /// </summary>
        public sealed class ReadRegistersOutgoingPacket : CustomReadRegistersOutgoingPacket {
            /// <summary>
            /// These values are fixed at construction and returned by the overridden Address and
            /// Count, which Encode reads.
            /// </summary>
            private readonly ushort address;
            private readonly ushort count;

            /// <summary>
            /// Создать пакет.
            /// </summary>
            /// <param name="address">Адрес.</param>
            /// <param name="count">Кол-во.</param>
            public ReadRegistersOutgoingPacket( ushort address, ushort count ) {
                this.count = count;
                this.address = address;
            }

            /// <inheritdoc/>
            public override ushort Address => address;

            /// <inheritdoc/>
            public override ushort Count => count;
        }

        #endregion
    }
}
