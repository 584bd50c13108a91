/*
 * Builds request frames and checks reply frames for a device protocol, and maps the data field of
 * each reply to a typed packet. EncodePacket has an outgoing packet write its data, then wraps it
 * with the device address, the function code, the total length, a fresh request id and a CRC16.
 * TransactionCheckup is given the bytes received so far and answers wait, fail or accept. Only an
 * accepted frame reaches DecodePacket, which picks the reply type from the function code and the
 * request, strips the header and trailer, and lets that type parse the data. The static helpers
 * hold the shared encodings for dates, channel masks, archive types and unset values.
 */
using System;
using System.Collections.Generic;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;
using Obbelix.Helpers.Hash;

namespace Obbelix.Protocols.Adapters.Generic.Pulsar
{
    /// <summary>
    /// Адаптер протокола устройств «Пульсар» (новый протокол).
    /// </summary>
    /// <remarks>
    /// Frame: ADDR(4, BCD big-endian) FN(1) LEN(1, whole frame) DATA(0..245) ID(2, LE) CRC(2, LE).
    /// The reply echoes FN and ID and comes from the device address (any address when the request
    /// went to 0 or to an address above ADDRESS_MAXIMUM); an error reply has FN 0 and one code
    /// byte. The frame order, the request id and the base function codes below are this
    /// adapter's choice and are kept only here.
    /// </remarks>
    public class PulsarAdapter : BasePulsarAdapter
    {
        public const int FIELD_SIZE_FUNCTION = 1;
        public const int FIELD_SIZE_LENGTH = 1;
        public const int FIELD_SIZE_ID = 2;

        /// <summary>Address, function, length, id and checksum around the data.</summary>
        public const int FRAME_OVERHEAD = FIELD_SIZE_ADDRESS + FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH + FIELD_SIZE_ID + FIELD_SIZE_CS;

        /// <summary>
        /// With the 4-byte address and 2-byte checksum of the frame layout, FRAME_OVERHEAD is 10.
        /// 245 + 10 = 255 is the largest total that fits the one-byte length field.
        /// </summary>
        public const int DATA_SIZE_MAXIMUM = 245;

        /// <summary>Year, month, day, hour, minute, second; the year counts from YEAR_OFFSET.</summary>
        public const int DATE_TIME_SIZE = 6;
        /// <summary>
        /// A year is sent as one byte counted from here. YEAR_MAXIMUM keeps that byte in the range
        /// 0..99.
        /// </summary>
        public const int YEAR_OFFSET = 2000;
        public const int YEAR_MAXIMUM = YEAR_OFFSET + 99;

        /// <summary>
        /// A parameter value is always 8 bytes in a frame: replies must carry exactly 8, and writes
        /// are zero-padded to 8.
        /// </summary>
        public const int PARAMETER_SIZE = 8;
        /// <summary>The channel mask of the base requests: 64 bits, bit N for channel N (the driver's mask).</summary>
        public const int CHANNEL_MASK_SIZE = 8;

        /// <summary>
        /// Function codes of the base requests; the subclass adapters keep their own codes.
        /// </summary>
        public static class FunctionCodes
        {
            /// <summary>
            /// Code 0 marks an error reply to any request. NonStandartFunctionOutgoingPacket
            /// refuses this code, so a reply with code 0 is never taken for a non-standard answer.
            /// </summary>
            public const int ERROR = 0x00;
            public const int READ_CURRENTS = 0x01;
            public const int WRITE_CURRENT = 0x03;
            public const int READ_DATE_TIME = 0x04;
            public const int WRITE_DATE_TIME = 0x05;
            public const int READ_ARCHIVE = 0x06;
            public const int READ_PARAMETER = 0x0A;
            public const int WRITE_PARAMETER = 0x0B;
            public const int SEARCH_ADDRESSES = 0x0E;
        }

        /// <summary>
        /// Reply types are found by their FunctionCode attribute. A reply code with no entry here,
        /// or in a subclass override, resolves to null, and DecodePacket then returns null.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = new Type[]
        {
            typeof(ErrorIncomingPacket),
            typeof(ReadCurrentsIncomingPacket),
            typeof(WriteCurrentIncomingPacket),
            typeof(ReadDateTimeIncomingPacket),
            typeof(WriteDateTimeIncomingPacket),
            typeof(ReadArchiveIncomingPacket),
            typeof(ReadParameterIncomingPacket),
            typeof(WriteParameterIncomingPacket),
            typeof(SearchAddressesIncomingPacket),
        };

        /// <summary>
        /// Kept per adapter instance and incremented before each frame, so the first frame carries
        /// id 1.
        /// </summary>
        private ushort requestId;

        /// <summary>
        /// The value is sent as the first data byte of a search request.
        /// </summary>
        public enum SearchAddressesCommand
        {
            Start = 0,
            Next = 1,
            Retry = 2,
        }

        #region Frame

        protected override byte[] EncodePacket(BaseOutgoingPacket request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Only this adapter's OutgoingPacket types can be sent; any other BaseOutgoingPacket
            // fails this cast.
            var packet = (OutgoingPacket)request;

            // The data is built first so that its size is known for the length byte and can be
            // checked against the 245-byte limit before any frame is made.
            var data = new List<byte>();
            packet.Encode(data);

            if (data.Count > DATA_SIZE_MAXIMUM)
                throw new ArgumentOutOfRangeException("request", "data too long");

            var frame = new List<byte>(data.Count + FRAME_OVERHEAD);
            frame.AddRange(rawAddress);
            frame.Add((byte)packet.Function);
            // The length byte counts the whole frame, not just the data: 8 data bytes give 18.
            frame.Add((byte)(data.Count + FRAME_OVERHEAD));
            frame.AddRange(data);
            // The id is added before the checksum so that the CRC covers it. TransactionCheckup
            // later finds the id just ahead of the checksum in both frames.
            frame.AddRange(BitConverter.GetBytes(++requestId));
            // The CRC is taken over every byte so far, from the address through the id, and
            // appended as BitConverter bytes.
            frame.AddRange(BitConverter.GetBytes(Crc16.Pulsar(frame, frame.Count)));

            return frame.ToArray();
        }

        /// <summary>
        /// Runs only on a frame that TransactionCheckup accepted, so its length is at least
        /// FRAME_OVERHEAD and equals its length byte. Shorter input would make the body size below
        /// negative.
        /// </summary>
        protected override BaseIncomingPacket DecodePacket(BaseOutgoingPacket request, byte[] data)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (data == null)
                throw new ArgumentNullException("data");

            // The byte right after the address is the reply's function code.
            var type = ResolveIncomingPacketType(request, data[FIELD_SIZE_ADDRESS]);

            if (type == null)
                return null;

            // The packets decode only the data field, so their own length checks see its end.
            var body = new byte[data.Length - FRAME_OVERHEAD];
            // Trace with the 4-byte address: an 18-byte frame gives an 8-byte body copied from
            // offset 6, which leaves out the id and checksum at the end.
            Array.Copy(data, FIELD_SIZE_ADDRESS + FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH, body, 0, body.Length);

            // The reply type needs a parameterless constructor. A negative result from Decode
            // counts as a failed parse and yields null instead of a packet.
            var packet = (IncomingPacket)Activator.CreateInstance(type);
            return packet.Decode(request, body, 0) < 0 ? null : packet;
        }

        /// <summary>
        /// Called with the bytes received so far. More asks for more bytes, Error rejects the reply
        /// and Success accepts it. The length checks must come before the id and function reads,
        /// which index into the frame.
        /// </summary>
        protected override PacketTransferStatus TransactionCheckup(byte[] send, byte[] recv)
        {
            const int HEADER_SIZE = FIELD_SIZE_ADDRESS + FIELD_SIZE_FUNCTION + FIELD_SIZE_LENGTH;

            if (recv.Length < HEADER_SIZE)
                return PacketTransferStatus.More;

            // The last header byte is the declared total frame length.
            int length = recv[HEADER_SIZE - 1];

            // A length below the overhead cannot be a valid frame and would place the id offset
            // inside the header.
            if (length < FRAME_OVERHEAD)
                return PacketTransferStatus.Error;

            if (recv.Length < length)
                return PacketTransferStatus.More;

            // Bytes past the declared length are neither trimmed nor waited out; the whole reply
            // fails.
            if (recv.Length > length)
                return PacketTransferStatus.Error;

            // A request to address 0 or to the search address may be answered by any device.
            if (IsAddressNormal(Address)
                && !DataHelper.ComapreLists(send, 0, recv, 0, FIELD_SIZE_ADDRESS))
                return PacketTransferStatus.Error;

            // ChecksumValidate is given the declared length, which by now equals the whole buffer.
            if (!ChecksumValidate(recv, length))
                return PacketTransferStatus.Error;

            // The id sits just before the checksum in both frames, so its offset is counted from
            // each frame's end. A reply carrying an earlier request's id fails here.
            var idOffset = length - FIELD_SIZE_CS - FIELD_SIZE_ID;
            if (!DataHelper.ComapreLists(send, send.Length - FIELD_SIZE_CS - FIELD_SIZE_ID, recv, idOffset, FIELD_SIZE_ID))
                return PacketTransferStatus.Error;

            // An error reply is accepted for any request; DecodePacket then maps code 0 to
            // ErrorIncomingPacket.
            var function = recv[FIELD_SIZE_ADDRESS];
            if (function != send[FIELD_SIZE_ADDRESS] && function != FunctionCodes.ERROR)
                return PacketTransferStatus.Error;

            return PacketTransferStatus.Success;
        }

        /// <summary>
        /// Reply type by function code; null for a code this adapter does not know.
        /// </summary>
        protected virtual Type ResolveIncomingPacketType(int function)
        {
            // Subclasses override this to add their own reply types.
            return FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }

        /// <summary>
        /// Reply type for the request; a non-standard request is answered by a non-standard reply.
        /// </summary>
        protected virtual Type ResolveIncomingPacketType(BaseOutgoingPacket request, int function)
        {
            // The raw reply type is chosen only when the reply repeats the non-standard code. An
            // error reply to such a request falls through to the normal lookup and becomes
            // ErrorIncomingPacket, since that request's code is never 0.
            var nonStandart = request as NonStandartFunctionOutgoingPacket;

            if (nonStandart != null && nonStandart.Function == function)
                return typeof(NonStandartFunctionIncomingPacket);

            return ResolveIncomingPacketType(function);
        }

        #endregion

        #region Helpers

        public static bool IsAddressNormal(uint address)
        {
            // Address 0 and addresses above ADDRESS_MAXIMUM are the ones any device may answer, so
            // TransactionCheckup skips its address match for them.
            return address > 0 && address <= ADDRESS_MAXIMUM;
        }

        /// <summary>
        /// An unset value is sent as all 0xFF bytes.
        /// </summary>
        public static bool IsEmptyValue(IList<byte> data, int size, int offset)
        {
            // Checks size bytes starting at offset. The size argument comes before the offset.
            return DataHelper.All(data, (byte)0xFF, size, offset);
        }

        /// <summary>
        /// Index of the lowest set bit; an empty mask is bad content.
        /// </summary>
        public static int GetFirstSetBitIndex(ulong mask)
        {
            // Without this check the loop below would never end on 0. Trace: 0x28 has bits 3 and 5
            // set and gives 3.
            if (mask == 0)
                throw new BadContentException();

            var index = 0;
            while ((mask & 1) == 0)
            {
                mask >>= 1;
                index++;
            }

            return index;
        }

        /// <summary>
        /// The raw archive type is the ArchiveType value itself.
        /// </summary>
        public static byte ArchiveTypeToRaw(ArchiveType type)
        {
            // Unknown enum values are refused, so no undefined archive code is encoded.
            if (!Enum.IsDefined(typeof(ArchiveType), type))
                throw new ArgumentOutOfRangeException("type");

            return (byte)type;
        }

        public static ArchiveType? ArchiveTypeFromRaw(byte raw)
        {
            // A byte with no ArchiveType member gives null rather than an undefined enum value.
            if (!Enum.IsDefined(typeof(ArchiveType), (int)raw))
                return null;

            return (ArchiveType)raw;
        }

        public static bool IsValidDateTime(DateTime dateTime)
        {
            // The year must fit the one-byte offset from YEAR_OFFSET, so only 2000 to 2099 pass.
            return dateTime.Year >= YEAR_OFFSET && dateTime.Year <= YEAR_MAXIMUM;
        }

        public static void ValidateDateTime(DateTime dateTime)
        {
            if (!IsValidDateTime(dateTime))
                throw new ArgumentOutOfRangeException("dateTime");
        }

        public static void EncodeDateTime(DateTime dateTime, List<byte> dest)
        {
            // Validation comes first, so a bad year adds no bytes to dest. Year 2000 becomes 0 and
            // 2099 becomes 99; milliseconds are not sent.
            ValidateDateTime(dateTime);

            dest.Add((byte)(dateTime.Year - YEAR_OFFSET));
            dest.Add((byte)dateTime.Month);
            dest.Add((byte)dateTime.Day);
            dest.Add((byte)dateTime.Hour);
            dest.Add((byte)dateTime.Minute);
            dest.Add((byte)dateTime.Second);
        }

        /// <summary>
        /// Null when the bytes are missing, unset (all 0xFF) or no valid date and time.
        /// </summary>
        public static DateTime? DecodeDateTimeSafe(IList<byte> source, int offset)
        {
            // The bounds are checked first so that the six reads below stay inside source.
            if (source == null || offset < 0 || offset + DATE_TIME_SIZE > source.Count)
                return null;

            var year = YEAR_OFFSET + source[offset];
            int month = source[offset + 1];
            int day = source[offset + 2];
            int hour = source[offset + 3];
            int minute = source[offset + 4];
            int second = source[offset + 5];

            // Month is checked before DaysInMonth, which would throw for a month out of range; the
            // || chain stops before that call. An unset field of all 0xFF fails at once, because
            // its year comes out as 2255.
            if (year > YEAR_MAXIMUM || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)
                || hour > 23 || minute > 59 || second > 59)
                return null;

            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// A missing or bad date becomes a BadContentException, which makes the reply parse fail.
        /// </summary>
        public static DateTime DecodeDateTime(IList<byte> source, int offset)
        {
            var result = DecodeDateTimeSafe(source, offset);

            if (result == null)
                throw new BadContentException();

            return result.Value;
        }

        private static void EncodeChannelMask(int channelIndex, List<byte> dest)
        {
            // Writes eight mask bytes for the single channel. Callers check the index with
            // CheckChannelIndex first.
            dest.AddRange(BitConverter.GetBytes(Bitmask.MakeSingle64(channelIndex)));
        }

        private static void CheckChannelIndex(int channelIndex)
        {
            // The 8-byte mask has 64 bits, so the index must be 0 to 63.
            if (channelIndex < 0 || channelIndex >= CHANNEL_MASK_SIZE * 8)
                throw new ArgumentOutOfRangeException("channelIndex");
        }

        #endregion

        #region IncomingPacket classes

        /// <summary>
        /// The common root of the reply types. DecodePacket casts to it, so every type the lookup
        /// returns must derive from it.
        /// </summary>
        public abstract class IncomingPacket : BaseIncomingPacket
        {
        }

        [FunctionCode(FunctionCodes.ERROR)]
        public sealed class ErrorIncomingPacket : IncomingPacket
        {
            public int Code { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // After the base fields, exactly one code byte must remain; any other size is bad
                // content.
                if (data.Length - offset != 1)
                    throw new BadContentException();

                Code = data[offset++];
            }

            public override string ToString()
            {
                return string.Format("Protocol error: 0x{0:X2}", Code);
            }
        }

        public sealed class NonStandartFunctionIncomingPacket : IncomingPacket
        {
            public byte[] Data { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Takes whatever follows the base fields, which may be nothing.
                Data = new byte[data.Length - offset];
                Array.Copy(data, offset, Data, 0, Data.Length);
                offset += Data.Length;
            }
        }

        [FunctionCode(FunctionCodes.READ_PARAMETER)]
        public sealed class ReadParameterIncomingPacket : IncomingPacket
        {
            public byte[] Data { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Exactly 8 bytes, the same size a write is padded to.
                if (data.Length - offset != PARAMETER_SIZE)
                    throw new BadContentException();

                Data = new byte[PARAMETER_SIZE];
                Array.Copy(data, offset, Data, 0, Data.Length);
                offset += Data.Length;
            }
        }

        [FunctionCode(FunctionCodes.WRITE_PARAMETER)]
        public sealed class WriteParameterIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// 0 when the device took the value.
            /// </summary>
            public int Result { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Exactly two bytes, read as an unsigned 16-bit value in BitConverter order.
                if (data.Length - offset != sizeof(ushort))
                    throw new BadContentException();

                Result = BitConverter.ToUInt16(data, offset);
                offset += sizeof(ushort);
            }
        }

        [FunctionCode(FunctionCodes.READ_DATE_TIME)]
        public sealed class ReadDateTimeIncomingPacket : IncomingPacket
        {
            public DateTime DateTime { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Exactly six bytes; DecodeDateTime rejects unset or impossible dates with
                // BadContentException.
                if (data.Length - offset != DATE_TIME_SIZE)
                    throw new BadContentException();

                DateTime = DecodeDateTime(data, offset);
                offset += DATE_TIME_SIZE;
            }
        }

        [FunctionCode(FunctionCodes.WRITE_DATE_TIME)]
        public sealed class WriteDateTimeIncomingPacket : IncomingPacket
        {
            public bool Success { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                if (data.Length - offset != 1)
                    throw new BadContentException();

                // Any non-zero byte counts as success.
                Success = data[offset++] != 0;
            }
        }

        [FunctionCode(FunctionCodes.READ_CURRENTS)]
        public sealed class ReadCurrentsIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// Values of the requested channels in ascending channel order.
            /// </summary>
            public byte[] Data { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Takes the rest of the data field as is, with no size check and no split per
                // channel.
                Data = new byte[data.Length - offset];
                Array.Copy(data, offset, Data, 0, Data.Length);
                offset += Data.Length;
            }
        }

        /// <summary>
        /// Adds no parsing beyond the base Decode.
        /// </summary>
        [FunctionCode(FunctionCodes.WRITE_CURRENT)]
        public sealed class WriteCurrentIncomingPacket : IncomingPacket
        {
        }

        /// <summary>
        /// Unlike the other replies this class is not sealed, so it can be derived from.
        /// </summary>
        [FunctionCode(FunctionCodes.READ_ARCHIVE)]
        public class ReadArchiveIncomingPacket : IncomingPacket
        {
            public int ChannelIndex { get; private set; }

            public DateTime StartDateTime { get; private set; }

            /// <summary>
            /// Records of the channel from StartDateTime on, one channel size each.
            /// </summary>
            public byte[] Values { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Needs at least the 8-byte mask and the 6-byte start date; an empty record list
                // after them is allowed.
                if (data.Length - offset < CHANNEL_MASK_SIZE + DATE_TIME_SIZE)
                    throw new BadContentException();

                // Only the lowest set bit is kept, and a zero mask is bad content. Trace: mask
                // bytes 04 00 00 00 00 00 00 00 read as 4 and give channel 2.
                ChannelIndex = GetFirstSetBitIndex(BitConverter.ToUInt64(data, offset));
                offset += CHANNEL_MASK_SIZE;

                StartDateTime = DecodeDateTime(data, offset);
                offset += DATE_TIME_SIZE;

                Values = new byte[data.Length - offset];
                Array.Copy(data, offset, Values, 0, Values.Length);
                offset += Values.Length;
            }
        }

        [FunctionCode(FunctionCodes.SEARCH_ADDRESSES)]
        public sealed class SearchAddressesIncomingPacket : IncomingPacket
        {
            public uint Address { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                if (data.Length - offset != sizeof(uint))
                    throw new BadContentException();

                // Read as a plain 32-bit integer in BitConverter order, not in the BCD form of the
                // frame's address field.
                Address = BitConverter.ToUInt32(data, offset);
                offset += sizeof(uint);
            }
        }

        #endregion

        #region OutgoingPacket classes

        public abstract class OutgoingPacket : BaseOutgoingPacket
        {
            /// <summary>
            /// Function code sent in the frame.
            /// </summary>
            internal virtual int Function
            {
                // The code is read from the FunctionCode attribute of the runtime type, so every
                // sendable subclass needs that attribute unless it overrides this property.
                get { return FunctionCodeAttribute.Get(GetType()); }
            }
        }

        public sealed class NonStandartFunctionOutgoingPacket : OutgoingPacket
        {
            private readonly int function;

            public byte[] Data { get; private set; }

            public NonStandartFunctionOutgoingPacket(int function, byte[] data)
            {
                // Code 0 is refused because it is the error code. The code must also fit the
                // single function byte of the frame.
                if (function <= FunctionCodes.ERROR || function > byte.MaxValue)
                    throw new ArgumentOutOfRangeException("function");

                this.function = function;
                // The data length is not checked here; EncodePacket refuses more than 245 data
                // bytes.
                Data = data ?? throw new ArgumentNullException("data");
            }

            internal override int Function
            {
                get { return function; }
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                dest.AddRange(Data);
            }
        }

        [FunctionCode(FunctionCodes.READ_PARAMETER)]
        public sealed class ReadParameterOutgoingPacket : OutgoingPacket
        {
            public int Index { get; private set; }

            public ReadParameterOutgoingPacket(int index)
            {
                // The index must fit the two bytes it is sent as.
                if (index < 0 || index > ushort.MaxValue)
                    throw new ArgumentOutOfRangeException("index");

                Index = index;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                dest.AddRange(BitConverter.GetBytes((ushort)Index));
            }
        }

        [FunctionCode(FunctionCodes.WRITE_PARAMETER)]
        public sealed class WriteParameterOutgoingPacket : OutgoingPacket
        {
            public int Index { get; private set; }

            public byte[] Data { get; private set; }

            /// <param name="data">Up to 8 bytes; the value is sent zero-padded to 8 bytes.</param>
            public WriteParameterOutgoingPacket(int index, byte[] data)
            {
                if (index < 0 || index > ushort.MaxValue)
                    throw new ArgumentOutOfRangeException("index");
                if (data == null)
                    throw new ArgumentNullException("data");
                if (data.Length > PARAMETER_SIZE)
                    throw new ArgumentOutOfRangeException("data");

                Index = index;
                Data = data;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                dest.AddRange(BitConverter.GetBytes((ushort)Index));
                dest.AddRange(Data);

                // Trace: index 5 with data {1, 2} adds 05 00 01 02 00 00 00 00 00 00, ten bytes
                // after the base part.
                for (var count = PARAMETER_SIZE - Data.Length; count > 0; count--)
                    dest.Add(0);
            }
        }

        /// <summary>
        /// Sends nothing beyond the base encoding.
        /// </summary>
        [FunctionCode(FunctionCodes.READ_DATE_TIME)]
        public sealed class ReadDateTimeOutgoingPacket : OutgoingPacket
        {
        }

        [FunctionCode(FunctionCodes.WRITE_DATE_TIME)]
        public sealed class WriteDateTimeOutgoingPacket : OutgoingPacket
        {
            public DateTime DateTime { get; private set; }

            public WriteDateTimeOutgoingPacket(DateTime dateTime)
            {
                // Checked here so that Encode cannot fail later on the year range.
                ValidateDateTime(dateTime);
                DateTime = dateTime;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                EncodeDateTime(DateTime, dest);
            }
        }

        [FunctionCode(FunctionCodes.READ_CURRENTS)]
        public sealed class ReadCurrentsOutgoingPacket : OutgoingPacket
        {
            public ulong Mask { get; private set; }

            /// <param name="mask">Channels 0..63, bit N for channel N.</param>
            public ReadCurrentsOutgoingPacket(ulong mask)
            {
                // A mask with no channel set is refused.
                if (mask == 0)
                    throw new ArgumentOutOfRangeException("mask");

                Mask = mask;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                // Eight mask bytes in BitConverter order.
                dest.AddRange(BitConverter.GetBytes(Mask));
            }
        }

        [FunctionCode(FunctionCodes.WRITE_CURRENT)]
        public sealed class WriteCurrentOutgoingPacket : OutgoingPacket
        {
            public int ChannelIndex { get; private set; }

            public byte[] Data { get; private set; }

            public WriteCurrentOutgoingPacket(int channelIndex, byte[] data)
            {
                CheckChannelIndex(channelIndex);

                ChannelIndex = channelIndex;
                // The data length is checked only by the 245-byte limit in EncodePacket.
                Data = data ?? throw new ArgumentNullException("data");
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                EncodeChannelMask(ChannelIndex, dest);
                dest.AddRange(Data);
            }
        }

        [FunctionCode(FunctionCodes.READ_ARCHIVE)]
        public class ReadArchiveOutgoingPacket : OutgoingPacket
        {
            public int ChannelIndex { get; private set; }

            public ArchiveType ArchiveType { get; private set; }

            public DateTime StartDateTime { get; private set; }

            public DateTime EndDateTime { get; private set; }

            public ReadArchiveOutgoingPacket(int channelIndex, ArchiveType archiveType, DateTime startDateTime, DateTime endDateTime)
            {
                CheckChannelIndex(channelIndex);
                // Called only for its range check; Encode computes the raw value again.
                ArchiveTypeToRaw(archiveType);
                ValidateDateTime(startDateTime);
                ValidateDateTime(endDateTime);

                // Equal start and end times pass; only a start after the end is refused.
                if (startDateTime > endDateTime)
                    throw new ArgumentException("invalid datetimes");

                ChannelIndex = channelIndex;
                ArchiveType = archiveType;
                StartDateTime = startDateTime;
                EndDateTime = endDateTime;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // Same layout as the device archive requests: mask, type, a zero byte, the dates.
                EncodeChannelMask(ChannelIndex, dest);
                dest.Add(ArchiveTypeToRaw(ArchiveType));
                dest.Add(0);
                EncodeDateTime(StartDateTime, dest);
                // The data field after the base part is always 22 bytes: 8 mask, 1 type, 1 zero, 6
                // start and 6 end.
                EncodeDateTime(EndDateTime, dest);
            }
        }

        [FunctionCode(FunctionCodes.SEARCH_ADDRESSES)]
        public sealed class SearchAddressesOutgoingPacket : OutgoingPacket
        {
            public SearchAddressesCommand Command { get; private set; }

            /// <summary>
            /// The address found last; null before the first one.
            /// </summary>
            public uint? Address { get; private set; }

            /// <summary>
            /// Command and address are not checked against each other.
            /// </summary>
            public SearchAddressesOutgoingPacket(SearchAddressesCommand command, uint? address)
            {
                Command = command;
                Address = address;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                dest.Add((byte)Command);
                // A null address goes out as four zero bytes, so Start with no address adds 00 00
                // 00 00 00 after the base part.
                dest.AddRange(BitConverter.GetBytes(Address ?? 0));
            }
        }

        #endregion
    }
}
