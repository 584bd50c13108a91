/*
 * Adds event-journal reading under function code 12 to two heat meter adapters built on
 * PulsarAdapter. A caller builds a ReadJournalOutgoingPacket with a start position and a record
 * count. The reply is mapped through ResolveIncomingPacketType to a ReadJournalIncomingPacket. Its
 * Decode splits the bytes after the base header into 8-byte JournalRecord entries. The two
 * adapters differ only in undecodable dates: HeatMeterAdapter drops those records, while
 * HeatMeterCalcAdapter rejects the whole reply with BadContentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Connections;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Protocols.Adapters.Devices {
    public class HeatMeterAdapter : PulsarAdapter {

        const int READ_JOURNAL_FUNCTION_CODE = 12;

        /// <summary>
        /// Incoming packet types this adapter resolves when its base resolves none for a function
        /// code.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = new[] {
            /* Чтение архива событий */ typeof (ReadJournalIncomingPacket)
        };

        /// <summary>
        /// The base adapter's mapping is asked first, and the local table answers only when the
        /// base returns null. A base type registered under code 12 would therefore take precedence
        /// over ReadJournalIncomingPacket.
        /// </summary>
        protected override Type ResolveIncomingPacketType(int function) {
            return base.ResolveIncomingPacketType(function) ?? FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }

		#region Чтение архива событий

        public sealed class JournalRecord {
            const int EVENT_CODE_SIZE = 2;
            internal const int RECORD_SIZE = 8;

            public DateTime DateTime { get; private set; }
            public ushort EventCode { get; private set; }

            JournalRecord(DateTime dateTime, ushort eventCode) {
                DateTime = dateTime;
                EventCode = eventCode;
            }

            /// <summary>
            /// Record layout is a date-time decoded from the record start by DecodeDateTimeSafe,
            /// then a 2-byte event code at bytes 6 and 7. Returns null, without throwing, when the
            /// date cannot be decoded. Throws when fewer than 8 bytes remain from offset, for
            /// example offset 5 in a 12-byte array.
            /// </summary>
            public static JournalRecord Parse(byte[] source, int offset = 0) {
                if(offset + RECORD_SIZE > source.Length) throw new ArgumentOutOfRangeException("offset");

                DateTime? dateTime = DecodeDateTimeSafe(source, offset);
                if(dateTime == null) return null;
                offset += RECORD_SIZE - EVENT_CODE_SIZE;

                // Operands are evaluated left to right, so the low byte is read at the current
                // offset before the increment moves to the high byte. Bytes 0x34 and 0x12 give
                // code 0x1234.
                ushort code = (ushort)(source[offset] | (source[offset+=1] << 8));

                return new JournalRecord(dateTime.Value, code); 
            }

            public override string ToString() {
                // Event code in lowercase hex, followed by the date in general format; code 0x1234
                // prints as 1234.
                return string.Format("{0:x} {1:G}", EventCode, DateTime);
            }
        }

        [FunctionCode(READ_JOURNAL_FUNCTION_CODE)]
        public sealed class ReadJournalOutgoingPacket : OutgoingPacket {

			public int Offset { get; private set; }
			public int Count { get; private set; }

			public ReadJournalOutgoingPacket(int offset, int count) {
				if(offset < 0) throw new ArgumentOutOfRangeException("offset");
				// Count must be from 1 to JOURNAL_RECORDS_PER_PACKET, the most records one request
				// may ask for.
				if(count < 1 || count > JOURNAL_RECORDS_PER_PACKET) throw new ArgumentOutOfRangeException("count");
				Count = count;
				Offset = offset;
            }

			public override void Encode(List<byte> dest) {
				base.Encode(dest);
				// After the header written by base.Encode, offset and then count are each appended
				// as 2 bytes in the host's byte order.
				dest.AddRange(BitConverter.GetBytes((ushort)Offset));
				dest.AddRange(BitConverter.GetBytes((ushort)Count));
			}
        }

		/// <summary>
		/// Upper bound on the count checked by the outgoing packet's constructor.
		/// </summary>
		public const int JOURNAL_RECORDS_PER_PACKET = 30;

		[FunctionCode(READ_JOURNAL_FUNCTION_CODE)]
		public sealed class ReadJournalIncomingPacket : IncomingPacket {

			public JournalRecord[] Records { get; private set; }

			protected override void Decode(byte[] data, ref int offset) {
				base.Decode(data, ref offset);

				// Every byte after the base header belongs to records. 24 bytes give three
				// records, while 20 bytes fail the size check.
				int recordsBytes = data.Length - offset;
				if(recordsBytes % JournalRecord.RECORD_SIZE != 0) throw new BadContentException();

                List<JournalRecord> records = new List<JournalRecord>();

                for(int i = 0; i < recordsBytes / JournalRecord.RECORD_SIZE; i++) {
                    JournalRecord record = JournalRecord.Parse(data, offset);
                    // Offset advances even when a record is skipped, so the next record stays on
                    // its 8-byte boundary.
                    offset += JournalRecord.RECORD_SIZE;
                    if(record != null) records.Add(record);
                }

                Records = records.ToArray();
			}
		}
		#endregion

	}

    /// <summary>
    /// Same request, record layout and function code as HeatMeterAdapter, but its journal decoding
    /// fails instead of skipping records whose date cannot be decoded.
    /// </summary>
    public class HeatMeterCalcAdapter : PulsarAdapter {

        const int READ_JOURNAL_FUNCTION_CODE = 12;

        private static readonly Type[] RegisteredPacketTypes = new[] {
            /* Чтение архива событий */ typeof (ReadJournalIncomingPacket)
        };

        protected override Type ResolveIncomingPacketType(int function) {
            return base.ResolveIncomingPacketType(function) ?? FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }

		#region Чтение архива событий

        public sealed class JournalRecord {
            const int EVENT_CODE_SIZE = 2;
            internal const int RECORD_SIZE = 8;

            public DateTime DateTime { get; private set; }
            public ushort EventCode { get; private set; }

            JournalRecord(DateTime dateTime, ushort eventCode) {
                DateTime = dateTime;
                EventCode = eventCode;
            }

            public static JournalRecord Parse(byte[] source, int offset = 0) {
                if(offset + RECORD_SIZE > source.Length) throw new ArgumentOutOfRangeException("offset");

                DateTime? dateTime = DecodeDateTimeSafe(source, offset);
                if(dateTime == null) return null;
                offset += RECORD_SIZE - EVENT_CODE_SIZE;

                ushort code = (ushort)(source[offset] | (source[offset+=1] << 8));

                return new JournalRecord(dateTime.Value, code); 
            }

            public override string ToString() {
                return string.Format("{0:x} {1:G}", EventCode, DateTime);
            }
        }

        [FunctionCode(READ_JOURNAL_FUNCTION_CODE)]
        public sealed class ReadJournalOutgoingPacket : OutgoingPacket {

			public int Offset { get; private set; }
			public int Count { get; private set; }

			public ReadJournalOutgoingPacket(int offset, int count) {
				if(offset < 0) throw new ArgumentOutOfRangeException("offset");
				if(count < 1 || count > JOURNAL_RECORDS_PER_PACKET) throw new ArgumentOutOfRangeException("count");
				Count = count;
				Offset = offset;
            }

			public override void Encode(List<byte> dest) {
				base.Encode(dest);
				dest.AddRange(BitConverter.GetBytes((ushort)Offset));
				dest.AddRange(BitConverter.GetBytes((ushort)Count));
			}
        }

		public const int JOURNAL_RECORDS_PER_PACKET = 30;

		[FunctionCode(READ_JOURNAL_FUNCTION_CODE)]
		public sealed class ReadJournalIncomingPacket : IncomingPacket {

			public JournalRecord[] Records { get; private set; }

			protected override void Decode(byte[] data, ref int offset) {
				base.Decode(data, ref offset);

				int recordsBytes = data.Length - offset;
				if(recordsBytes % JournalRecord.RECORD_SIZE != 0) throw new BadContentException();

                // The array is sized from the byte count up front, so every slot must be filled.
                // One undecodable record throws BadContentException and rejects the whole reply.
                Records = new JournalRecord[recordsBytes / JournalRecord.RECORD_SIZE];
                for(int i = 0; i < Records.Length; i++) {
                    JournalRecord record = JournalRecord.Parse(data, offset);
                    Records[i] = record ?? throw new BadContentException();
                    offset += JournalRecord.RECORD_SIZE;
                }
			}
		}
		#endregion

	}
}
