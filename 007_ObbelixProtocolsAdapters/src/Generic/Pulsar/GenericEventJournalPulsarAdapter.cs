/*
 * Builds read requests for a device's event journal and two change-history journals over the
 * Pulsar protocol, and decodes the replies into typed records. Requests come in two layouts:
 * function 12 sends a record offset and count, while function 13 puts a journal kind byte and a
 * payload length before them. All three journals answer under function 13, so the request-aware
 * resolver picks the reply type from the request's Kind. Each reply's payload after the base
 * header is cut into fixed-size slices by DecodeRecords, which hands each slice to the matching
 * Parse method and drops records whose timestamp does not decode.
 */
using Obbelix.Connections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obbelix.Protocols.Adapters.Generic.Pulsar
{
    public class GenericEventJournalPulsarAdapter : PulsarAdapter
    {
        /// <summary>
        /// Older request layout without a kind byte; its reply is parsed as plain event-journal
        /// records.
        /// </summary>
        private const int READ_JOURNAL_FUNCTION_CODE = 12;
        private const int READ_NEW_JOURNAL_FUNCTION_CODE = 13;
        /// <summary>
        /// The three function 13 constants share one value, so the packets tagged with them cannot
        /// be told apart by code alone; ResolveIncomingPacketType(request, function) uses the
        /// request's Kind instead.
        /// </summary>
        private const int READ_PARAMETER_HISTORY_FUNCTION_CODE = 13;
        private const int READ_RADIO_CONFIGURATION_HISTORY_FUNCTION_CODE = 13;


        /// <summary>
        /// Searched by the request-less resolver and as a fallback after the base adapter; three
        /// entries carry code 13, and for that code the request-aware overload is what separates
        /// them.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = new Type[]
        {
            typeof(ReadEventJournalIncomingPacket),
            typeof(ReadNewEventJournalIncomingPacket),
            typeof(ReadParameterHistoryIncomingPacket),
            typeof(ReadRadioConfigurationHistoryIncomingPacket),
        };


        /// <summary>
        /// Sent as the first payload byte of a function 13 request, so the numeric values are wire
        /// values and must not be renumbered.
        /// </summary>
        public enum JournalKind : byte
        {
            [Description("Журнал событий")]
            EventJournal = 0,

            [Description("Перепрограммирование параметров")]
            ParameterHistory = 1,

            [Description("Перепрограммирование радиоконфигурации")]
            RadioConfigurationHistory = 2,
        }


        /// <summary>
        /// Common view of the three record types, letting callers sort or filter mixed records by
        /// timestamp.
        /// </summary>
        public interface IJournalRecord
        {
            DateTime DateTime { get; }
        }


        /// <summary>
        /// Values 0 to 4 are what ParseChangeSource maps from the low three bits of a record's
        /// source field; Unknown covers raw values 5 to 7.
        /// </summary>
        public enum JournalChangeSource
        {
            [Description("Не указано")]
            Unspecified = 0,

            [Description("Меню устройства")]
            DeviceMenu = 1,

            [Description("UART")]
            Uart = 2,

            [Description("Оптопорт")]
            Optoport = 3,

            [Description("GSM")]
            Gsm = 4,

            [Description("Неизвестно")]
            Unknown = 5,
        }


        /// <summary>
        /// One event-journal entry: a timestamp of DATE_TIME_SIZE bytes followed by a little-endian
        /// 16-bit event code.
        /// </summary>
        public sealed class JournalRecord : IJournalRecord
        {
            private const int EVENT_CODE_SIZE = sizeof(ushort);
            /// <summary>
            /// Internal so the incoming packet can pass it to DecodeRecords as the slice width.
            /// </summary>
            internal const int RECORD_SIZE = DATE_TIME_SIZE + EVENT_CODE_SIZE;


            public DateTime DateTime { get; private set; }
            public ushort EventCode { get; private set; }


            private JournalRecord(DateTime dateTime, ushort eventCode)
            {
                DateTime = dateTime;
                EventCode = eventCode;
            }


            /// <summary>
            /// Returns null instead of throwing when the timestamp does not decode, which
            /// DecodeRecords treats as a record to skip; the whole record must fit in source, or
            /// ArgumentOutOfRangeException is thrown before anything is read.
            /// </summary>
            public static JournalRecord Parse(byte[] source, int offset = 0)
            {
                if (source == null) { throw new ArgumentNullException("source"); }
                if (offset < 0 || offset + RECORD_SIZE > source.Length) { throw new ArgumentOutOfRangeException("offset"); }

                var dateTime = DecodeDateTimeSafe(source, offset);
                if (!dateTime.HasValue) { return null; }

                offset += DATE_TIME_SIZE;
                // Bytes 0x2A, 0x01 after the timestamp give event code 0x012A.
                var eventCode = ReadUInt16LittleEndian(source, offset);

                return new JournalRecord(dateTime.Value, eventCode);
            }


            public override string ToString()
            {
                // Event code in lowercase hex, then the date in general format, e.g. "12a"
                // followed by the timestamp.
                return string.Format("{0:x} {1:G}", EventCode, DateTime);
            }
        }


        /// <summary>
        /// One parameter-change entry: timestamp, 16-bit source field, 16-bit parameter code, then
        /// 8 raw bytes of parameter data.
        /// </summary>
        public sealed class ParameterHistoryRecord : IJournalRecord
        {
            private const int SOURCE_SIZE = sizeof(ushort);
            private const int PARAMETER_CODE_SIZE = sizeof(ushort);
            internal const int PARAMETER_DATA_SIZE = 8;
            internal const int RECORD_SIZE = DATE_TIME_SIZE + SOURCE_SIZE + PARAMETER_CODE_SIZE + PARAMETER_DATA_SIZE;


            public DateTime DateTime { get; private set; }
            public JournalChangeSource Source { get; private set; }
            public ushort ParameterCode { get; private set; }
            public byte[] ParameterData { get; private set; }


            private ParameterHistoryRecord(DateTime dateTime, JournalChangeSource source, ushort parameterCode, byte[] parameterData)
            {
                DateTime = dateTime;
                Source = source;
                ParameterCode = parameterCode;
                ParameterData = parameterData;
            }


            public static ParameterHistoryRecord Parse(byte[] source, int offset = 0)
            {
                if (source == null) { throw new ArgumentNullException("source"); }
                if (offset < 0 || offset + RECORD_SIZE > source.Length) { throw new ArgumentOutOfRangeException("offset"); }

                var dateTime = DecodeDateTimeSafe(source, offset);
                if (!dateTime.HasValue) { return null; }

                offset += DATE_TIME_SIZE;

                var rawSource = ReadUInt16LittleEndian(source, offset); //sizeof(ushort)
                // Only the low three bits of the 16-bit field are used; e.g. raw 0x0103 masks to
                // 3, Optoport, and the higher bits are discarded.
                var changeSource = ParseChangeSource((byte)(rawSource & 0x7));
                offset += SOURCE_SIZE;

                var parameterCode = ReadUInt16LittleEndian(source, offset); //sizeof(ushort)
                offset += PARAMETER_CODE_SIZE;

                // A fresh array per record, so the returned data does not share storage with the
                // packet buffer.
                var parameterData = new byte[PARAMETER_DATA_SIZE];
                Array.Copy(source, offset, parameterData, 0, parameterData.Length);

                return new ParameterHistoryRecord(dateTime.Value, changeSource, parameterCode, parameterData);
            }


            public override string ToString()
            {
                return string.Format("{0:x} {1} {2:G}", ParameterCode, Source, DateTime);
            }
        }


        /// <summary>
        /// Same layout as ParameterHistoryRecord but with a 152-byte configuration block, so each
        /// record takes DATE_TIME_SIZE + 156 bytes; requests for this kind are limited to one
        /// record.
        /// </summary>
        public sealed class RadioConfigurationHistoryRecord : IJournalRecord
        {
            private const int SOURCE_SIZE = sizeof(ushort);
            private const int PARAMETER_CODE_SIZE = sizeof(ushort);
            internal const int RADIO_CONFIGURATION_DATA_SIZE = 152;
            internal const int RECORD_SIZE = DATE_TIME_SIZE + SOURCE_SIZE + PARAMETER_CODE_SIZE + RADIO_CONFIGURATION_DATA_SIZE;


            public DateTime DateTime { get; private set; }
            public JournalChangeSource Source { get; private set; }
            public ushort ParameterCode { get; private set; }
            public byte[] RadioConfigurationData { get; private set; }


            private RadioConfigurationHistoryRecord(DateTime dateTime, JournalChangeSource source, ushort parameterCode, byte[] radioConfigurationData)
            {
                DateTime = dateTime;
                Source = source;
                ParameterCode = parameterCode;
                RadioConfigurationData = radioConfigurationData;
            }


            public static RadioConfigurationHistoryRecord Parse(byte[] source, int offset = 0)
            {
                if (source == null) { throw new ArgumentNullException("source"); }
                if (offset < 0 || offset + RECORD_SIZE > source.Length) { throw new ArgumentOutOfRangeException("offset"); }

                var dateTime = DecodeDateTimeSafe(source, offset);
                if (!dateTime.HasValue) { return null; }

                offset += DATE_TIME_SIZE;

                var rawSource = ReadUInt16LittleEndian(source, offset); //sizeof(ushort)
                // Masked as in ParameterHistoryRecord.Parse; raw values 5 to 7 become Unknown.
                var changeSource = ParseChangeSource((byte)(rawSource & 0x7));
                offset += SOURCE_SIZE;

                var parameterCode = ReadUInt16LittleEndian(source, offset); //sizeof(ushort)
                offset += PARAMETER_CODE_SIZE;

                var radioConfigurationData = new byte[RADIO_CONFIGURATION_DATA_SIZE];
                Array.Copy(source, offset, radioConfigurationData, 0, radioConfigurationData.Length);

                return new RadioConfigurationHistoryRecord(dateTime.Value, changeSource, parameterCode, radioConfigurationData);
            }


            public override string ToString()
            {
                return string.Format("{0:x} {1} {2:G}", ParameterCode, Source, DateTime);
            }
        }


        /// <summary>
        /// Function 12 request body: four bytes, record offset then count, both little-endian,
        /// written after whatever the base packet encodes.
        /// </summary>
        public abstract class ReadEventJournalOutgoingPacketBase : OutgoingPacket
        {
            public int Offset { get; private set; }
            public int Count { get; private set; }


            protected ReadEventJournalOutgoingPacketBase(int offset, int count)
            {
                // Offset must fit the 16-bit field; count is capped by JOURNAL_RECORDS_PER_PACKET,
                // so a count of 0 or 31 throws.
                if (offset < 0 || offset > ushort.MaxValue) { throw new ArgumentOutOfRangeException("offset"); }
                if (count < 1 || count > JOURNAL_RECORDS_PER_PACKET) { throw new ArgumentOutOfRangeException("count"); }

                Offset = offset;
                Count = count;
            }


            public override void Encode(List<byte> dest)
            {
                // The base header goes first so the offset and count follow it in the frame.
                base.Encode(dest);

                // The casts keep every value because the constructor bounded both to 16 bits;
                // offset 300 writes 0x2C, 0x01.
                WriteUInt16LittleEndian(dest, (ushort)Offset);
                WriteUInt16LittleEndian(dest, (ushort)Count);
            }
        }


        [FunctionCode(READ_JOURNAL_FUNCTION_CODE)]
        public sealed class ReadEventJournalOutgoingPacket : ReadEventJournalOutgoingPacketBase
        {
            public ReadEventJournalOutgoingPacket(int offset, int count)
                : base(offset, count)
            {
                
            }
        }


        /// <summary>
        /// Function 13 request base; each derived class fixes Kind, so one encoding serves all
        /// three journals.
        /// </summary>
        public abstract class ReadNewEventJournalOutgoingPacketBase : OutgoingPacket
        {
            public JournalKind Kind { get; private set; }
            public int Offset { get; private set; }
            public int Count { get; private set; }


            protected ReadNewEventJournalOutgoingPacketBase(JournalKind kind, int offset, int count)
            {
                if (!Enum.IsDefined(typeof(JournalKind), kind)) { throw new ArgumentOutOfRangeException("kind"); }
                if (offset < 0 || offset > ushort.MaxValue) { throw new ArgumentOutOfRangeException("offset"); }
                // The upper bound depends on kind: 30 events, 13 parameter changes or 1 radio
                // configuration, so ReadParameterHistoryOutgoingPacket(0, 14) throws.
                if (count < 1 || count > GetMaxRecordsPerPacket(kind)) { throw new ArgumentOutOfRangeException("count"); }

                Kind = kind;
                Offset = offset;
                Count = count;
            }


            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // Re-validates, then writes kind, payload length and the offset/count pair; see
                // EncodeUniversalJournalRequest.
                EncodeUniversalJournalRequest(dest, Kind, Offset, Count);
            }
        }


        [FunctionCode(READ_NEW_JOURNAL_FUNCTION_CODE)]
        public sealed class ReadNewEventJournalOutgoingPacket : ReadNewEventJournalOutgoingPacketBase
        {
            public ReadNewEventJournalOutgoingPacket(int offset, int count)
                : base(JournalKind.EventJournal, offset, count)
            {
                
            }
        }


        [FunctionCode(READ_PARAMETER_HISTORY_FUNCTION_CODE)]
        public sealed class ReadParameterHistoryOutgoingPacket : ReadNewEventJournalOutgoingPacketBase
        {
            public ReadParameterHistoryOutgoingPacket(int offset, int count)
                : base(JournalKind.ParameterHistory, offset, count)
            {

            }
        }


        [FunctionCode(READ_RADIO_CONFIGURATION_HISTORY_FUNCTION_CODE)]
        public sealed class ReadRadioConfigurationHistoryOutgoingPacket : ReadNewEventJournalOutgoingPacketBase
        {
            public ReadRadioConfigurationHistoryOutgoingPacket(int offset, int count)
                : base(JournalKind.RadioConfigurationHistory, offset, count)
            {

            }
        }


        /// <summary>
        /// Shared by the function 12 reply and the event-journal function 13 reply, which carry the
        /// same record layout.
        /// </summary>
        public abstract class ReadEventJournalIncomingPacketBase : IncomingPacket
        {
            public JournalRecord[] Records { get; private set; }


            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Everything from offset to the end of data is treated as records.
                var records = DecodeRecords(data, offset, JournalRecord.RECORD_SIZE, JournalRecord.Parse);
                offset += records.Count * JournalRecord.RECORD_SIZE;

                Records = records.ToArray();
            }
        }


        [FunctionCode(READ_JOURNAL_FUNCTION_CODE)]
        public sealed class ReadEventJournalIncomingPacket : ReadEventJournalIncomingPacketBase
        {
            
        }


        [FunctionCode(READ_NEW_JOURNAL_FUNCTION_CODE)]
        public sealed class ReadNewEventJournalIncomingPacket : ReadEventJournalIncomingPacketBase
        {

        }


        /// <summary>
        /// Chosen for code 13 when the request was a ReadParameterHistoryOutgoingPacket; the
        /// payload is split into ParameterHistoryRecord.RECORD_SIZE slices.
        /// </summary>
        [FunctionCode(READ_PARAMETER_HISTORY_FUNCTION_CODE)]
        public sealed class ReadParameterHistoryIncomingPacket : IncomingPacket
        {
            public ParameterHistoryRecord[] Records { get; private set; }


            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var records = DecodeRecords(data, offset, ParameterHistoryRecord.RECORD_SIZE, ParameterHistoryRecord.Parse);
                offset += records.Count * ParameterHistoryRecord.RECORD_SIZE;

                Records = records.ToArray();
            }
        }


        /// <summary>
        /// Chosen for code 13 when the request was a ReadRadioConfigurationHistoryOutgoingPacket;
        /// each slice is RadioConfigurationHistoryRecord.RECORD_SIZE bytes.
        /// </summary>
        [FunctionCode(READ_RADIO_CONFIGURATION_HISTORY_FUNCTION_CODE)]
        public sealed class ReadRadioConfigurationHistoryIncomingPacket : IncomingPacket
        {
            public RadioConfigurationHistoryRecord[] Records { get; private set; }


            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var records = DecodeRecords(data, offset, RadioConfigurationHistoryRecord.RECORD_SIZE, RadioConfigurationHistoryRecord.Parse);
                offset += records.Count * RadioConfigurationHistoryRecord.RECORD_SIZE;

                Records = records.ToArray();
            }
        }


        /// <summary>
        /// Length byte of a function 13 request, counting the two 16-bit fields written after it.
        /// </summary>
        private const byte READ_JOURNAL_PAYLOAD_SIZE = 4;


        /// <summary>
        /// Limit for function 12 requests; EVENT_JOURNAL_RECORDS_PER_PACKET is the limit for
        /// event-journal requests under function 13.
        /// </summary>
        public const int JOURNAL_RECORDS_PER_PACKET = 30;
        public const int EVENT_JOURNAL_RECORDS_PER_PACKET = 30;
        public const int PARAMETER_HISTORY_RECORDS_PER_PACKET = 13;
        public const int RADIO_CONFIGURATION_HISTORY_RECORDS_PER_PACKET = 1;


        /// <summary>
        /// Used without the request: the base adapter's types take priority, and
        /// RegisteredPacketTypes is searched only when the base returns null.
        /// </summary>
        protected override Type ResolveIncomingPacketType(int function)
        {
            return base.ResolveIncomingPacketType(function)
                ?? FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }

        protected override Type ResolveIncomingPacketType(BaseOutgoingPacket request, int function)
        {
            var readNewJournalRequest = request as ReadNewEventJournalOutgoingPacketBase;
            // Both conditions must hold; a function 13 reply to any other kind of request falls
            // through to the generic lookup below.
            if (function == READ_NEW_JOURNAL_FUNCTION_CODE && readNewJournalRequest != null)
            {
                switch (readNewJournalRequest.Kind)
                {
                    case JournalKind.EventJournal:
                        return typeof(ReadNewEventJournalIncomingPacket);

                    case JournalKind.ParameterHistory:
                        return typeof(ReadParameterHistoryIncomingPacket);

                    case JournalKind.RadioConfigurationHistory:
                        return typeof(ReadRadioConfigurationHistoryIncomingPacket);

                    default:
                        // Not reached for Kind values that passed the constructor's Enum.IsDefined
                        // check.
                        throw new ArgumentOutOfRangeException("Kind");
                }
            }

            return base.ResolveIncomingPacketType(request, function)
                ?? FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }


        /// <summary>
        /// The one place that sets the per-kind count limit, used by both the constructor and the
        /// encoder.
        /// </summary>
        private static int GetMaxRecordsPerPacket(JournalKind kind)
        {
            switch (kind)
            {
                case JournalKind.EventJournal:
                    return EVENT_JOURNAL_RECORDS_PER_PACKET;

                case JournalKind.ParameterHistory:
                    return PARAMETER_HISTORY_RECORDS_PER_PACKET;

                case JournalKind.RadioConfigurationHistory:
                    return RADIO_CONFIGURATION_HISTORY_RECORDS_PER_PACKET;

                default:
                    throw new ArgumentOutOfRangeException("kind");
            }
        }


        /// <summary>
        /// Writes six bytes: kind, READ_JOURNAL_PAYLOAD_SIZE, then offset and count little-endian.
        /// For ReadParameterHistoryOutgoingPacket(256, 13) that is 0x01, 0x04, 0x00, 0x01, 0x0D,
        /// 0x00.
        /// </summary>
        private static void EncodeUniversalJournalRequest(List<byte> dest, JournalKind kind, int offset, int count)
        {
            if (dest == null) { throw new ArgumentNullException("dest"); }
            if (!Enum.IsDefined(typeof(JournalKind), kind)) { throw new ArgumentOutOfRangeException("kind"); }
            if (offset < 0 || offset > ushort.MaxValue) { throw new ArgumentOutOfRangeException("offset"); }
            // Each bound keeps the later casts to ushort within range.
            if (count < 1 || count > ushort.MaxValue || count > GetMaxRecordsPerPacket(kind)) { throw new ArgumentOutOfRangeException("count"); }

            dest.Add((byte)kind);
            dest.Add(READ_JOURNAL_PAYLOAD_SIZE);
            WriteUInt16LittleEndian(dest, (ushort)offset);
            WriteUInt16LittleEndian(dest, (ushort)count);
        }


        /// <summary>
        /// Splits data from offset to the end into payloadLength / recordSize slices and parses
        /// each in order; slices for which the parser returns null are dropped, so the result can
        /// hold fewer records than there were slices.
        /// </summary>
        private static List<TRecord> DecodeRecords<TRecord>(byte[] data, int offset, int recordSize, Func<byte[], int, TRecord> parse)
            where TRecord : class
        {
            if (data == null) { throw new ArgumentNullException("data"); }
            if (parse == null) { throw new ArgumentNullException("parse"); }
            if (offset < 0 || offset > data.Length) { throw new ArgumentOutOfRangeException("offset"); }
            if (recordSize <= 0) { throw new ArgumentOutOfRangeException("recordSize"); }

            var payloadLength = data.Length - offset;
            // A partial trailing record makes the frame malformed; e.g. with recordSize 10, a
            // 30-byte payload gives 3 slices, but 31 bytes throws BadContentException. An empty
            // payload yields an empty list.
            if (payloadLength % recordSize != 0) { throw new BadContentException(); }

            var records = new List<TRecord>();

            var count = payloadLength / recordSize;
            for (var i = 0; i < count; i++)
            {
                var record = parse(data, offset);
                // Advances even when the record is null, so later records stay aligned with their
                // slices.
                offset += recordSize;

                if (record != null)
                {
                    records.Add(record);
                }
            }

            return records;
        }


        private static JournalChangeSource ParseChangeSource(byte source)
        {
            // Masks again so the mapping holds for any byte, not only values that were already
            // masked.
            switch (source & 0x7)
            {
                case 0:
                    return JournalChangeSource.Unspecified;

                case 1:
                    return JournalChangeSource.DeviceMenu;

                case 2:
                    return JournalChangeSource.Uart;

                case 3:
                    return JournalChangeSource.Optoport;

                case 4:
                    return JournalChangeSource.Gsm;

                default:
                    return JournalChangeSource.Unknown;
            }
        }


        /// <summary>
        /// Low byte first: 0x34, 0x12 reads as 0x1234. Throws unless both bytes lie inside source.
        /// </summary>
        private static ushort ReadUInt16LittleEndian(byte[] source, int offset)
        {
            if (source == null) { throw new ArgumentNullException("source"); }
            if (offset < 0 || offset + sizeof(ushort) > source.Length) { throw new ArgumentOutOfRangeException("offset"); }

            return (ushort)(source[offset]
                + (source[offset + 1] << 8)
                );
        }


        /// <summary>
        /// Inverse of ReadUInt16LittleEndian: 0x1234 appends 0x34 then 0x12.
        /// </summary>
        private static void WriteUInt16LittleEndian(List<byte> dest, ushort value)
        {
            if (dest == null) { throw new ArgumentNullException("dest"); }

            dest.Add((byte)(value));
            dest.Add((byte)(value >> 8));
        }
    }
}
