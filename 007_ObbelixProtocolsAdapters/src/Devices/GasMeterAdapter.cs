/*
 * Adds a "special archive read" exchange, function 0xF4, on top of the event-journal Pulsar
 * adapter. The request encodes a channel mask, an archive type byte, a reserved zero byte, and
 * start and end datetimes. The reply returns the mask, a start datetime and a run of fixed 7-byte
 * records, each holding 4 raw value bytes plus day, hour and minute. ResolveIncomingPacketType
 * asks the base adapter first, then falls back to the local list, which also registers journal and
 * history reply types.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using IncomingPacket = Obbelix.Protocols.Adapters.Generic.Pulsar.PulsarAdapter.IncomingPacket;
using OutgoingPacket = Obbelix.Protocols.Adapters.Generic.Pulsar.PulsarAdapter.OutgoingPacket;

namespace Obbelix.Protocols.Adapters.Devices {
    /// <summary>
    /// Адаптер протокола счетчика газа (<see cref="GenericEventJournalPulsarAdapter"/>).
    /// </summary>
    public class GasMeterAdapter : GenericEventJournalPulsarAdapter {
        /// <summary>Функция: специальное чтение архива.</summary>
        private const int SPECIAL_READ_ARCHIVE_FUNCTION_CODE = 0xF4;

        /// <summary>
        /// These types are found only when the base adapter returns null for the function code.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = {
            typeof(ReadEventJournalIncomingPacket),
            typeof(ReadNewEventJournalIncomingPacket),
            typeof(ReadParameterHistoryIncomingPacket),
            typeof(ReadRadioConfigurationHistoryIncomingPacket),
            typeof(SpecialReadArchiveIncomingPacket)
        };

        /// <inheritdoc/>
        protected override Type ResolveIncomingPacketType( int function ) {
            return base.ResolveIncomingPacketType( function )
                ?? FunctionCodeHelper.ResolveTypeByFunction( RegisteredPacketTypes, function );
        }

        #region IncomingPacket classes ====================================

        /// <summary>
        /// Входящий пакет: специальное чтение архива
        /// </summary>
        [FunctionCode( SPECIAL_READ_ARCHIVE_FUNCTION_CODE )]
        public sealed class SpecialReadArchiveIncomingPacket : IncomingPacket {
            /// <summary>Значения.</summary>
            public sealed class Value {
                /// <summary>Создать значение.</summary>
                public Value( byte[] data, byte day, byte hour, byte minute ) {
                    // The four data bytes are kept raw; interpreting them is left to the caller.
                    Data = data;
                    Day = day;
                    Hour = hour;
                    Minute = minute;
                }

                /// <summary>Данные.</summary>
                public byte[] Data { get; }

                /// <summary>День.</summary>
                public byte Day { get; }

                /// <summary>Час.</summary>
                public byte Hour { get; }

                /// <summary>Минута.</summary>
                public byte Minute { get; }
            }

            /// <summary>Битовая маска каналов (стартовый индекс для pulsar.Mc11 == 1).</summary>
            public uint ChannelMask { get; private set; }

            /// <summary>Начальная дата-время.</summary>
            public DateTime StartDateTime { get; private set; }

            /// <summary>Значения.</summary>
            public Value[] Values { get; private set; }

            /// <inheritdoc/>
            protected override void Decode( byte[] data, ref int offset ) {
                base.Decode( data, ref offset );
                // Ten bytes are the minimum: a 4-byte channel mask plus a datetime of three ushort
                // fields.
                if ( data.Length - offset < 10 )
                    throw new BadContentException();

                ChannelMask = BitConverter.ToUInt32( data, offset );
                // The returned index is discarded here.
                GetFirstSetBitIndex( ChannelMask );
                offset += sizeof( uint );

                // DecodeDateTime does not move offset itself, so the six bytes of the three ushort
                // fields are skipped by hand on the next line.
                StartDateTime = DecodeDateTime( data, offset );
                offset += 3 * sizeof( ushort );

                // The record count is the remaining length divided by 7, rounded down. For
                // example, 25 bytes after the header give (25 − 10) / 7 = 2 records, and the
                // single leftover byte is left unconsumed.
                Values = new Value[( data.Length - offset ) / 7 /* 4(Data) + 3(Day+Hour+Minute) */];
                for ( var i = 0; i < Values.Length; i++ ) {
                    var valueData = new byte[4];
                    Array.Copy( data, offset, valueData, 0, valueData.Length );
                    offset += valueData.Length;

                    // Each record contributes three single bytes after its four value bytes,
                    // advancing offset by 7 per loop.
                    var day = data[offset++];
                    var hour = data[offset++];
                    var minute = data[offset++];

                    Values[i] = new Value( valueData, day, hour, minute );
                }
            }
        }

        #endregion

        #region OutgoingPacket classes ====================================

        /// <summary>
        /// Исходящий пакет: специальное чтение архива.
        /// </summary>
        [FunctionCode( SPECIAL_READ_ARCHIVE_FUNCTION_CODE )]
        public sealed class SpecialReadArchiveOutgoingPacket : OutgoingPacket {
            /// <param name="channelMask">Битовая маска каналов (стартовый индекс для pulsar.Mc11 == 1).</param>
            /// <param name="startDateTime">Начальная дата-время.</param>
            /// <param name="endDateTime">Конечная дата-время.</param>
            /// <param name="archiveType">Тип архива.</param>
            public SpecialReadArchiveOutgoingPacket( uint channelMask, DateTime startDateTime, DateTime endDateTime, ArchiveType archiveType ) {
                // A zero mask would select no channels, so it is refused before the index lookup.
                if ( channelMask == 0 )
                    throw new ArgumentOutOfRangeException( nameof(channelMask) );
                GetFirstSetBitIndex( channelMask );

                ValidateDateTime( startDateTime );
                ValidateDateTime( endDateTime );
                // Equal start and end times are allowed; only a reversed range throws.
                if ( startDateTime > endDateTime )
                    throw new ArgumentException( "invalid datetimes" );

                EndDateTime = endDateTime;
                StartDateTime = startDateTime;
                ChannelMask = channelMask;
                ArchiveType = archiveType;
            }

            /// <summary>Битовая маска каналов (стартовый индекс для pulsar.Mc11 == 1).</summary>
            public readonly uint ChannelMask;

            /// <summary>Начальная дата-время.</summary>
            public readonly DateTime StartDateTime;

            /// <summary>Конечная дата-время.</summary>
            public readonly DateTime EndDateTime;

            /// <summary>Тип архива.</summary>
            public readonly ArchiveType ArchiveType;

            /// <inheritdoc/>
            public override void Encode( List<byte> dest ) {
                // The wire order after the base header is: mask (4 bytes, host order), archive
                // type byte, reserved zero, start datetime, then end datetime; a decoder must keep
                // this exact order.
                base.Encode( dest );
                dest.AddRange( BitConverter.GetBytes( ChannelMask ) );
                dest.Add( ArchiveTypeToRaw( ArchiveType ) );
                dest.Add( 0 ); // reserved
                EncodeDateTime( StartDateTime, dest );
                EncodeDateTime( EndDateTime, dest );
            }
        }

        #endregion
    }
}
