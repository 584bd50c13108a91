/*
 * Adds a firmware-write exchange (function code 19) to the Pulsar adapter. The outgoing packet
 * carries a 4-byte write offset followed by at most 240 data bytes. The reply may carry an
 * extended section with flags and a reboot time, which becomes an UpdateInfo1.
 * ResolveIncomingPacketType asks the base adapter first and falls back to the local registered
 * list only when the base returns null, so a function code the base already knows takes
 * precedence.
 */
using System;
using System.Collections.Generic;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using IncomingPacket = Obbelix.Protocols.Adapters.Generic.Pulsar.PulsarAdapter.IncomingPacket;
using OutgoingPacket = Obbelix.Protocols.Adapters.Generic.Pulsar.PulsarAdapter.OutgoingPacket;

namespace Obbelix.Protocols.Adapters.Devices {
    /// <summary>
    /// Адаптер DFU устройств.
    /// </summary>
    public sealed class DfuAdapter : PulsarAdapter {
        /// <summary>
        /// Информация о обновлении №1.
        /// </summary>
        public sealed class UpdateInfo1 {
            /// <summary>
            /// Создать класс с информацией об обновлении №1.
            /// </summary>
            /// <param name="rebootTime">Время перезагрузки.</param>
            /// <param name="isSecretKeyNeeded">Нужен секретный ключ.</param>
            internal UpdateInfo1( int rebootTime, bool isSecretKeyNeeded ) {
                // A negative reboot time is rejected here; the decoder separately rejects raw
                // values above int.MaxValue before casting, so both paths end with 0..int.MaxValue
                // milliseconds.
                if ( rebootTime < 0 )
                    throw new ArgumentOutOfRangeException( nameof( rebootTime ) );
                RebootTime = rebootTime;
                IsSecretKeyNeeded = isSecretKeyNeeded;
            }

            /// <summary>По умолчанию.</summary>
            public static readonly UpdateInfo1 Default = new UpdateInfo1( 10000, false );

            /// <summary>Время перезагрузки после обновления (в миллисекундах).</summary>
            public int RebootTime { get; }

            /// <summary>Нужен ли "секретный" ключ.</summary>
            public bool IsSecretKeyNeeded { get; }
        }

        /// <summary>
        /// The same code is placed on both the incoming and outgoing packet attributes, so a write
        /// request and its reply resolve to the matching pair.
        /// </summary>
        private const int WRITE_FIRMWARE_FUNCTION_CODE = 19;

        private const int FIRMWARE_OFFSET_SIZE = sizeof( uint );

        /// <summary>Максимальный размер одного блока.</summary>
        public const int MAX_BLOCK_DATA_SIZE = 240;

        /// <summary>Максимальный размер одного блока для Радиоконвертора.</summary>
        public const int MAX_BLOCK_DATA_SIZE_RADIOLINK = 46;

        /// <summary>
        /// This is the fallback lookup table for ResolveIncomingPacketType; a reply type must be
        /// listed here to be decoded when the base adapter does not know its code.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = {
            typeof(WriteFirmwareIncomingPacket)
        };

        /// <inheritdoc/>
        protected override Type ResolveIncomingPacketType( int function ) {
            return base.ResolveIncomingPacketType( function )
                ?? FunctionCodeHelper.ResolveTypeByFunction( RegisteredPacketTypes, function );
        }

        #region IncomingPacket classes ====================================

        /// <summary>
        /// Входящий пакет: запись фрагмента программы.
        /// </summary>
        [FunctionCode( WRITE_FIRMWARE_FUNCTION_CODE )]
        public sealed class WriteFirmwareIncomingPacket : IncomingPacket {
            /// <inheritdoc/>
            protected override void Decode( byte[] data, ref int offset ) {
                // Parsing continues from where the base header ended; offset always finishes at
                // data.Length because any unread tail is skipped at the end.
                base.Decode( data, ref offset );

                // At least two bytes must follow the header, and those two are stepped over
                // without being read.
                var size = data.Length - offset;
                if ( size < 2 )
                    throw new BadContentException();

                offset += 2;
                size -= 2;

                // The extended section is read only when at least eight bytes remain; with fewer,
                // UpdateInfo1 stays null. For example, with 12 bytes after the header, 2 are
                // skipped, 8 are parsed, and the last 2 are skipped below.
                if ( size >= 8 ) {
                    var flags = BitConverter.ToUInt32( data, offset );
                    offset += sizeof( uint );
                    size -= sizeof( uint );

                    var rebootTime = BitConverter.ToUInt32( data, offset );
                    offset += sizeof( uint );
                    size -= sizeof( uint );
                    if ( rebootTime > int.MaxValue )
                        throw new BadContentException();

                    // Only bit 0 of the flags word is used; for example, flags 0x00000003 gives
                    // IsSecretKeyNeeded true.
                    UpdateInfo1 = new UpdateInfo1( (int) rebootTime, ( flags & 1 ) != 0 );
                }

                offset += size;
            }

            /// <summary>
            /// Информация об обновлении.
            /// </summary>
            public UpdateInfo1 UpdateInfo1 { get; private set; }
        }

        #endregion

        #region OutgoingPacket classes ====================================

        /// <summary>
        /// Исходящий пакет: запись фрагмента программы.
        /// </summary>
        [FunctionCode( WRITE_FIRMWARE_FUNCTION_CODE )]
        public sealed class WriteFirmwareOutgoingPacket : OutgoingPacket {
            /// <summary>
            /// Создать пакет.
            /// </summary>
            public WriteFirmwareOutgoingPacket() { }

            /// <summary>
            /// Создать пакет.
            /// </summary>
            /// <param name="offset">Смещение в памяти для записи.</param>
            /// <param name="data">Байты данных.</param>
            public WriteFirmwareOutgoingPacket( int offset, byte[] data ) {
                if ( offset < 0 )
                    throw new ArgumentOutOfRangeException( nameof( offset ) );
                // The limit is MAX_BLOCK_DATA_SIZE (240), even for callers writing to a radio
                // link.
                if ( data.Length > MAX_BLOCK_DATA_SIZE )
                    throw new ArgumentOutOfRangeException( nameof( data ) );

                Offset = offset;
                Data = data ?? throw new ArgumentNullException( nameof( data ) );
            }

            /// <summary>Смещение в памяти для записи.</summary>
            public int? Offset { get; private set; }

            /// <summary>Байты данных.</summary>
            public byte[] Data { get; private set; }

            /// <inheritdoc/>
            public override void Encode( List<byte> dest ) {
                base.Encode( dest );

                // A packet built with the parameterless constructor has a null Offset, so only the
                // base fields are encoded.
                if ( Offset == null )
                    return;

                // The offset is written as a uint in host byte order, followed by the raw block.
                // For example, offset 480 on a little-endian host becomes E0 01 00 00.
                dest.AddRange( BitConverter.GetBytes( (uint) Offset.Value ) );
                dest.AddRange( Data );
            }
        }

        #endregion
    }
}
