/*
 * Builds and parses the device-specific request and response packets that an electricity-meter
 * adapter exchanges on top of its base adapter: legacy tariff calendars, Dlms-style tariff tables,
 * event journals, month archives and power profiles. Each exchange is a pair of nested classes
 * that share a function code through the FunctionCode attribute. The outgoing class appends its
 * payload to a byte list after base.Encode writes the common part. The matching incoming class
 * checks and parses the payload after base.Decode has moved the offset past the common part. The
 * adapter's type resolver lets the base class claim a function code first and then looks in the
 * local list of incoming types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obbelix.Protocols;
using Obbelix.Helpers;

namespace Obbelix.Protocols.Adapters.Devices
{
    //===================================================================

    public sealed class ElectroMeterAdapter : Generic.Pulsar.PulsarAdapter
    {
        /// <summary>
        /// Incoming packet types that this adapter adds to those of its base class. A response
        /// whose function code maps to none of these, and to nothing the base resolves, gets no
        /// packet type from ResolveIncomingPacketType. Only incoming types are listed, because
        /// outgoing packets are built directly by callers.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = new[]
        {
            typeof(LegacyReadTariffSeasonDatesIncomingPacket),
            typeof(LegacyWriteTariffSeasonDatesIncomingPacket),

            typeof(LegacyReadTariffSpecialDatesIncomingPacket),
            typeof(LegacyWriteTariffSpecialDatesIncomingPacket),

            typeof(LegacyReadTariffSeasonBlockIncomingPacket),
            typeof(LegacyWriteTariffSeasonBlockIncomingPacket),

            typeof(DlmsReadTariffSpecialDaysIncomingPacket),
            typeof(DlmsWriteTariffSpecialDaysIncomingPacket),

            typeof(DlmsReadTariffSeasonsIncomingPacket),
            typeof(DlmsWriteTariffSeasonsIncomingPacket),

            typeof(DlmsReadTariffDayIdIncomingPacket),
            typeof(DlmsWriteTariffDayIdIncomingPacket),

            typeof(DlmsReadTariffTimeZonesIncomingPacket),
            typeof(DlmsWriteTariffTimeZonesIncomingPacket),

            typeof(DlmsReadTariffWeeksIncomingPacket),
            typeof(DlmsWriteTariffWeeksIncomingPacket),

            typeof(DlmsReadTariffSeasonWeeksIncomingPacket),
            typeof(DlmsWriteTariffSeasonWeeksIncomingPacket),

            typeof(DlmsReadTariffDayIdWeeksIncomingPacket),
            typeof(DlmsWriteTariffDayIdWeeksIncomingPacket),

            typeof(DlmsReadTariffNameIncomingPacket),
            typeof(DlmsWriteTariffNameIncomingPacket),

            typeof(ReadJournalIncomingPacket),

            typeof(ReadMonthArchiveIncomingPacket),

            typeof(ReadPowerProfileIncomingPacket)
        };


        /// <summary>
        /// Maps a function code from a received frame to the incoming packet class that decodes it.
        /// </summary>
        protected override Type ResolveIncomingPacketType(int function)
        {
            // The base adapter is asked first, and the local table is consulted only when the base
            // returns null, so a code known to both resolves to the base class's type.
            return base.ResolveIncomingPacketType(function)
                   ?? FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }

        /// <summary>
        /// Function codes shared by each outgoing packet and its matching incoming packet. In each
        /// tariff pair the write code is the read code plus one.
        /// </summary>
        private static class FunctionCodes
        {
            // ===============================================================
            public const int LEGACY_READ_TARIFF_SEASON_BLOCK = 130;
            /// <summary>
            /// Season-block writes use 131, one above the season-block read code 130.
            /// </summary>
            public const int LEGACY_WRITE_TARIFF_SEASON_BLOCK = 131;

            /// <summary>
            /// Reads the table of twelve (day, month) season start dates.
            /// </summary>
            public const int LEGACY_READ_TARIFF_SEASON_DATES = 132;
            /// <summary>
            /// Writes the twelve-entry season date table and is answered by an empty
            /// acknowledgment.
            /// </summary>
            public const int LEGACY_WRITE_TARIFF_SEASON_DATES = 133;

            /// <summary>
            /// Reads the 32-entry table of special dates, each carrying a kind in its month byte.
            /// </summary>
            public const int LEGACY_READ_TARIFF_SPECIAL_DATES = 134;
            /// <summary>
            /// Writes the special date table. The device answers with an empty acknowledgment.
            /// </summary>
            public const int LEGACY_WRITE_TARIFF_SPECIAL_DATES = 135;
            // ===============================================================

            public const int DLMS_READ_TARIFF_TIME_ZONES = 144;
            /// <summary>
            /// The write carries the same leading DayId byte as the read, followed by the time
            /// zones.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_TIME_ZONES = 145;

            /// <summary>
            /// Each season in the response is a 4-byte date followed by a 16-byte name.
            /// </summary>
            public const int DLMS_READ_TARIFF_SEASONS = 146;
            /// <summary>
            /// Writes at most twelve seasons.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_SEASONS = 147;

            /// <summary>
            /// Each special day in the response is a day id byte followed by a 4-byte date.
            /// </summary>
            public const int DLMS_READ_TARIFF_SPECIAL_DAYS = 148;
            /// <summary>
            /// Writes at most 32 special days.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_SPECIAL_DAYS = 149;

            /// <summary>
            /// Reads a bare list of day id bytes, at most 32 of them.
            /// </summary>
            public const int DLMS_READ_TARIFF_DAY_ID = 150;
            /// <summary>
            /// Writes up to 32 day id bytes.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_DAY_ID = 151;

            /// <summary>
            /// Reads week names as 16-byte text fields.
            /// </summary>
            public const int DLMS_READ_TARIFF_WEEKS = 152;
            /// <summary>
            /// Writes up to twelve week names.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_WEEKS = 153;

            /// <summary>
            /// Uses the same 16-byte name layout as the week names.
            /// </summary>
            public const int DLMS_READ_TARIFF_SEASON_WEEKS = 154;
            /// <summary>
            /// Writes up to twelve 16-byte names.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_SEASON_WEEKS = 155;

            /// <summary>
            /// Reads weeks as groups of seven day id bytes.
            /// </summary>
            public const int DLMS_READ_TARIFF_DAY_ID_WEEKS = 156;
            /// <summary>
            /// Writes up to twelve seven-byte weeks.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_DAY_ID_WEEKS = 157;

            /// <summary>
            /// The response holds exactly one 16-byte name.
            /// </summary>
            public const int DLMS_READ_TARIFF_NAME = 158;
            /// <summary>
            /// Writes one name truncated or zero-padded to 16 bytes.
            /// </summary>
            public const int DLMS_WRITE_TARIFF_NAME = 159;

            // ===============================================================

            public const int READ_JOURNAL = 136;

            /// <summary>
            /// Month archive requests name channels by a 32-bit mask.
            /// </summary>
            public const int READ_MONTH_ARCHIVE = 244;

            /// <summary>
            /// Power profile packets reuse the base class's archive request and response layout
            /// with only this code changed.
            /// </summary>
            public const int READ_POWER_PROFILE = 245;
        }

        // =====================================================================

        public const int ERROR_BAD_TARIFF_BLOCK = 128;

        /// <summary>
        /// Accepts (0, 0) as the marker of an unused entry. Otherwise the month must lie in 1..12
        /// and the day in 1..days of that month, taken in the year YEAR_OFFSET. For example, (4,
        /// 31) fails because DateTime.DaysInMonth returns 30 for April. February's limit depends on
        /// whether YEAR_OFFSET is a leap year.
        /// </summary>
        private static bool TariffDateValidate(int month, int day)
        {
            // Checked before the range test, because month 0 would otherwise be rejected.
            if (month == 0 && day == 0)
                return true;

            // The month limit reuses the season count constant, whose value 12 matches the number
            // of months.
            if (month < 1 || month > LEGACY_TARIFF_SEASON_DATES_COUNT)
                return false;

            // DateTime.DaysInMonth throws for months outside 1..12, so the range check above must
            // come first.
            var daysInMonth = DateTime.DaysInMonth(YEAR_OFFSET, month);
            return day > 0 && day <= daysInMonth;
        }

        // =====================================================================

        private const int LEGACY_TARIFF_SEASON_DATES_COUNT = 12;

        /// <summary>
        /// Public limit on legacy season blocks per packet for callers that split writes.
        /// </summary>
        public const int LEGACY_SEASON_BLOCKS_PER_PACKET = 5;

        /// <summary>
        /// A read request with no payload beyond what base.Encode writes.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_READ_TARIFF_SEASON_DATES)]
        public sealed class LegacyReadTariffSeasonDatesOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// A (day, month) pair in the legacy season table. A pair with both values zero marks an
        /// unused slot.
        /// </summary>
        public struct LegacySeasonDate
        {
            public int Day;
            public int Month;

            /// <summary>
            /// Delegates to TariffDateValidate, so empty slots count as valid.
            /// </summary>
            public bool Validate()
            {
                return TariffDateValidate(Month, Day);
            }

            /// <summary>
            /// True only when both day and month are zero. A half-empty pair is neither empty nor
            /// valid.
            /// </summary>
            public bool Empty
            {
                get { return Day == 0 && Month == 0; }
            }
        }

        /// <summary>
        /// Parses the season date table, which has exactly twelve two-byte entries with the day
        /// first.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_READ_TARIFF_SEASON_DATES)]
        public sealed class LegacyReadTariffSeasonDatesIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// Always twelve entries after a successful decode, including empty slots.
            /// </summary>
            public LegacySeasonDate[] Dates { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Allocated before the length check because the expected length is derived from
                // it: 2 × 12 = 24 bytes.
                Dates = new LegacySeasonDate[LEGACY_TARIFF_SEASON_DATES_COUNT];

                // Any payload shorter or longer than 24 bytes is rejected, with no partial parse.
                if (data.Length - offset != (2 * Dates.Length))
                    throw new BadContentException();

                for (var z = 0; z < Dates.Length; z++)
                {
                    // Each entry is read day first, then month, matching the encoder's byte order.
                    Dates[z].Day = data[offset++];
                    Dates[z].Month = data[offset++];

                    // A single invalid pair rejects the whole response, so Dates holds a partly
                    // filled array when the exception propagates.
                    if (!Dates[z].Validate())
                        throw new BadContentException();
                }
            }
        }

        /// <summary>
        /// Sends up to twelve season dates and pads with empty (0, 0) slots, so the device always
        /// receives 24 bytes.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_WRITE_TARIFF_SEASON_DATES)]
        public sealed class LegacyWriteTariffSeasonDatesOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// May hold fewer than twelve entries. The missing ones are sent as empty slots.
            /// </summary>
            public LegacySeasonDate[] Dates { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // An array of more than twelve entries is refused before anything is appended past
                // the base header.
                if (Dates == null || Dates.Length > LEGACY_TARIFF_SEASON_DATES_COUNT)
                    throw new ArgumentException("Dates");

                // Dates are written in array order. An empty (0, 0) entry in the middle is sent as
                // is and reads back as an empty slot.
                foreach (var date in Dates)
                {
                    // Validation happens per entry while appending, so dest can already hold
                    // earlier entries when a later one fails.
                    if (!date.Validate())
                        throw new ArgumentNullException();

                    // Day and month are cast to bytes. Validation has already limited them to
                    // 0..31 and 0..12.
                    dest.Add((byte)date.Day);
                    dest.Add((byte)date.Month);
                }

                // Pads the rest of the table. For example, 3 dates give 6 data bytes plus 9 zero
                // pairs, 24 bytes in all.
                for (var count = LEGACY_TARIFF_SEASON_DATES_COUNT - Dates.Length; count > 0; count--)
                {
                    dest.Add(0);
                    dest.Add(0);
                }
            }
        }

        /// <summary>
        /// Acknowledgment of a season date write. It must carry nothing after the common part.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_WRITE_TARIFF_SEASON_DATES)]
        public sealed class LegacyWriteTariffSeasonDatesIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// Any byte left after base.Decode makes the acknowledgment invalid.
            /// </summary>
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // ====================================================================

        private const int LEGACY_TARIFF_SPECIAL_DATES_COUNT = 32;

        /// <summary>
        /// A legacy special date: day, month and a kind in 0..3. Kind fits the two bits it occupies
        /// on the wire.
        /// </summary>
        public struct LegacySpecialDate
        {
            public int Day;
            public int Month;
            public int Kind;

            /// <summary>
            /// Requires kind 0..3 and a valid date. An empty date with kind 0 is therefore valid.
            /// </summary>
            public bool Validate()
            {
                // Kind is limited to two bits because the encoder shifts it into bits 6..7 of the
                // month byte.
                return Kind > -1 && Kind < 4 && TariffDateValidate(Month, Day);
            }

            /// <summary>
            /// Only day and month decide emptiness, so an entry with zero date and a non-zero kind
            /// counts as empty.
            /// </summary>
            public bool Empty
            {
                get { return Day == 0 && Month == 0; }
            }
        }

        /// <summary>
        /// Read request with no payload of its own.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_READ_TARIFF_SPECIAL_DATES)]
        public sealed class LegacyReadTariffSpecialDatesOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Parses the 32 special dates, two bytes each with day first. The second byte packs month
        /// and kind.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_READ_TARIFF_SPECIAL_DATES)]
        public sealed class LegacyReadTariffSpecialDatesIncomingPacket : IncomingPacket
        {
            public LegacySpecialDate[] Dates { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // The expected payload is 2 × 32 = 64 bytes.
                Dates = new LegacySpecialDate[LEGACY_TARIFF_SPECIAL_DATES_COUNT];

                // Lengths other than 64 are rejected before any entry is read.
                if (data.Length - offset != (2 * Dates.Length))
                    throw new BadContentException();

                for (var z = 0; z < Dates.Length; z++)
                {
                    // Both bytes are read before the fields are filled, because the second byte
                    // feeds two fields.
                    var day = data[offset++];
                    var x = data[offset++];
                    Dates[z].Day = day;
                    // Month comes from the low four bits. For example, byte 0x85 (133) gives month
                    // 133 & 15 = 5.
                    Dates[z].Month = x & 15;
                    // Kind comes from the top two bits. For the same byte 133, 133 >> 6 = 2. Bits
                    // 4 and 5 are not read.
                    Dates[z].Kind = x >> 6;

                    if (!Dates[z].Validate())
                        throw new BadContentException();
                }
            }
        }

        /// <summary>
        /// Sends up to 32 special dates and pads with zero pairs, so the device receives 64 bytes.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_WRITE_TARIFF_SPECIAL_DATES)]
        public sealed class LegacyWriteTariffSpecialDatesOutgoingPacket : OutgoingPacket
        {
            public LegacySpecialDate[] Dates { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // More than 32 entries is refused. Fewer entries are completed with empty pairs.
                if (Dates == null || Dates.Length > LEGACY_TARIFF_SPECIAL_DATES_COUNT)
                    throw new ArgumentException("Dates");

                foreach (var date in Dates)
                {
                    if (!date.Validate())
                        throw new ArgumentNullException();

                    // The day goes out unchanged in the first byte.
                    var val1 = date.Day;
                    // Month and kind share one byte. For example, month 5 with kind 2 gives 5 | (2
                    // << 6) = 133, which the decoder splits back into 5 and 2.
                    var val2 = date.Month | (date.Kind << 6);

                    dest.Add((byte)val1);
                    dest.Add((byte)val2);
                }

                // Pads the table to 32 entries. For example, 30 dates leave 2 zero pairs.
                for (var count = LEGACY_TARIFF_SPECIAL_DATES_COUNT - Dates.Length; count > 0; count--)
                {
                    dest.Add(0);
                    dest.Add(0);
                }
            }
        }

        /// <summary>
        /// Acknowledgment of a special date write with an empty payload.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_WRITE_TARIFF_SPECIAL_DATES)]
        public sealed class LegacyWriteTariffSpecialDatesIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // ========================================================

        public sealed class LegacySeasonBlock
        {
            /// <summary>
            /// Four day profiles per block, created in the constructor. The array can't be
            /// replaced, but its elements can.
            /// </summary>
            public readonly Day[] Days;
            /// <summary>
            /// Position of this block in the 16-bit block mask. It decides which mask bit the
            /// writer sets and which slot the reader fills.
            /// </summary>
            public readonly int Index;

            /// <summary>
            /// Indexes beyond the twelve seasons are refused. This also applies while decoding,
            /// where a mask bit above bit 11 makes the constructor throw
            /// ArgumentOutOfRangeException.
            /// </summary>
            public LegacySeasonBlock(int index)
            {
                if (index < 0 || index >= LEGACY_TARIFF_SEASON_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("index");

                Index = index;
                // Each block holds four days of 48 two-bit tariff values, which the packet code
                // packs into 4 × 12 = 48 bytes.
                Days = new Day[4];

                for (var z = 0; z < Days.Length; z++)
                    Days[z] = new Day();
            }

            // -----------------

            public bool Validate()
            {
                // Flattens all four days into one sequence of 192 values.
                var values = Days.SelectMany(day => day.Times);
                return values.All(z => z >= 0 && z <= 3);
            }

            // ------------------------------------------

            public sealed class Day
            {
                /// <summary>
                /// Values 0..3, packed four to a byte on the wire, so 48 values take 12 bytes.
                /// </summary>
                public readonly int[] Times = new int[48];
            }
        }

        // ----------------------------

        [FunctionCode(FunctionCodes.LEGACY_READ_TARIFF_SEASON_BLOCK)]
        public sealed class LegacyReadTariffSeasonBlockOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// Bit n requests the season block with index n, using the same layout as the mask in
            /// the response.
            /// </summary>
            public ushort Mask { get; private set; }

            public LegacyReadTariffSeasonBlockOutgoingPacket(ushort mask)
            {
                Mask = mask;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                // Written with BitConverter.GetBytes, so the byte order is the host's. The
                // response mask is read back with BitConverter.ToUInt16.
                dest.AddRange(BitConverter.GetBytes(Mask));
            }
        }

        /// <summary>
        /// Parses a 2-byte block mask followed by one 48-byte block for each set bit, in ascending
        /// bit order.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_READ_TARIFF_SEASON_BLOCK)]
        public sealed class LegacyReadTariffSeasonBlockIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// Blocks in wire order, each carrying the index taken from its mask bit.
            /// </summary>
            public LegacySeasonBlock[] Seasons { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Collected in a list because the block count follows from the payload length, not
                // from the mask.
                var blocks = new List<LegacySeasonBlock>();

                // At least the two mask bytes are required. An empty payload after them yields no
                // blocks, which needs a zero mask.
                if (data.Length - offset < 2)
                    throw new BadContentException();

                // The mask is consumed bit by bit below, so its value at the end shows whether
                // every announced block arrived.
                var mask = BitConverter.ToUInt16(data, offset);
                offset += 2;

                // Tracks the bit position and therefore the block index. It moves on after each
                // block so the next search starts past the consumed bit.
                var z = 0;
                // Reads one block per pass until the payload is used up.
                while (data.Length - offset > 0)
                {
                    // A trailing fragment shorter than a full 48-byte block is rejected.
                    if (data.Length - offset < 48)
                        throw new BadContentException();

                    // More blocks than set bits would leave no bit for this block, which is an
                    // error.
                    if (mask <= 0)
                        throw new BadContentException();

                    // Skips clear bits until the lowest set bit, shifting the mask so that bit 0
                    // is always the current position z. For example, mask 0b101 gives index 0 for
                    // the first block. For the second block the mask is 0b10: one clear bit is
                    // skipped, so it gets index 2.
                    while (true)
                    {
                        // Found a set bit: it is dropped from the mask and z stays at its index.
                        if ((mask & 1) > 0)
                        {
                            mask >>= 1;
                            break;
                        }

                        // The bit was clear: move to the next index.
                        z++;
                        mask >>= 1;
                    }

                    // The post-increment moves z past the consumed bit so the next search starts
                    // at the following index.
                    var season = new LegacySeasonBlock(z++);

                    // Each of the four days takes 12 bytes, each byte holding four two-bit values.
                    foreach (var day in season.Days)
                        for (var count = 0; count < 12; count++)
                        {
                            // Advances the shared offset one byte per group of four values.
                            var val1 = data[offset++];

                            // The first value index for this byte. Byte 5 of a day fills
                            // Times[20..23].
                            var start = count * 4;
                            // The lowest bit pair goes to the lowest index. For example, byte 57
                            // (0b00111001) unpacks to 1, 2, 3, 0.
                            for (var z1 = 0; z1 < 4; z1++)
                                day.Times[start + z1] = (val1 >> (z1 * 2)) & 3;
                        }

                    // Blocks are stored in the order they arrived, which is ascending index order.
                    blocks.Add(season);
                }

                // Bits left set mean the mask announced blocks the payload didn't carry.
                if (mask > 0)
                    throw new BadContentException();

                // Set only after every check has passed.
                Seasons = blocks.ToArray();
            }
        }

        // -------------------------------------

        [FunctionCode(FunctionCodes.LEGACY_WRITE_TARIFF_SEASON_BLOCK)]
        public sealed class LegacyWriteTariffSeasonBlockOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// Blocks to write in any order and at any distinct indexes. Encode sorts this array in
            /// place.
            /// </summary>
            public LegacySeasonBlock[] Seasons { get; set; }

            /// <summary>
            /// Writes a 16-bit mask of the block indexes, then each block's 48 packed bytes in
            /// ascending index order, as the reader expects.
            /// </summary>
            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (Seasons == null)
                    throw new ArgumentNullException("Seasons");

                // Built first because the mask precedes all block data on the wire.
                var mask = 0;

                foreach (var block in Seasons)
                {
                    // For example, blocks with indexes 0 and 2 give mask 1 | 4 = 5.
                    var value = 1 << block.Index;

                    // Two blocks with the same index are refused, since the reader could map only
                    // one block to each bit.
                    if ((mask & value) > 0)
                        throw new ArgumentException("Seasons");

                    mask |= value;
                }

                // The mask is cast to 16 bits. Block indexes are limited to 0..11 by the
                // LegacySeasonBlock constructor.
                dest.AddRange(BitConverter.GetBytes((ushort)mask));

                // The sort is required because the reader gives the first block the lowest set
                // bit. Unsorted blocks would be read back under the wrong indexes. The caller's
                // array is reordered.
                Array.Sort(Seasons, (a, b) => a.Index.CompareTo(b.Index));

                // Blocks are validated while writing, so a failing block leaves the mask and
                // earlier blocks already in dest.
                foreach (var season in Seasons)
                {
                    // Rejects any value outside 0..3, which would not fit its two-bit slot.
                    if (!season.Validate())
                        throw new ArgumentNullException();

                    // Each day is written as 12 bytes of four two-bit values.
                    foreach (var day in season.Days)
                        for (var count = 0; count < 12; count++)
                        {
                            // Accumulates four values into one byte.
                            var val1 = 0;

                            var start = count * 4;
                            // Walks from the highest index down so that after the shifts
                            // Times[start] lands in the lowest bit pair. For example, values 1, 2,
                            // 3, 0 give 0, then 3, then 14, then 57.
                            for (var z = 3; z >= 0; z--)
                            {
                                // Makes room for the next value below the ones already packed.
                                val1 <<= 2;
                                val1 |= day.Times[start + z];
                            }

                            // Each value is at most 3, so the four packed values fill exactly 8
                            // bits.
                            dest.Add((byte)val1);
                        }
                }
            }
        }

        /// <summary>
        /// Write acknowledgment that carries back a 16-bit block mask.
        /// </summary>
        [FunctionCode(FunctionCodes.LEGACY_WRITE_TARIFF_SEASON_BLOCK)]
        public sealed class LegacyWriteTariffSeasonBlockIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// The mask returned by the device, read with BitConverter in the host's byte order.
            /// </summary>
            public ushort Mask { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                // The acknowledgment must carry exactly the two mask bytes.
                if (data.Length - offset != 2)
                    throw new BadContentException();

                Mask = BitConverter.ToUInt16(data, offset);
                offset += 2;
            }
        }

        // =============================================================

        // TIME SEASONS

        public struct DlmsDate
        {
            /// <summary>
            /// Held as an int but sent as one byte, so values above 255 keep only their low 8 bits.
            /// For example, 2024 is sent as 232.
            /// </summary>
            public int Year;
            public int Month;
            public int DayOfWeek;
            /// <summary>
            /// Sent third, after the month, although it is declared last.
            /// </summary>
            public int DayOfMonth;

            /// <summary>
            /// Four one-byte fields: year, month, day of month, day of week.
            /// </summary>
            internal const int RAW_SIZE = 4;

            /// <summary>
            /// Reads four bytes in wire order and advances the caller's offset by RAW_SIZE. The
            /// caller must ensure four bytes remain.
            /// </summary>
            public static DlmsDate Decode(byte[] data, ref int offset)
            {
                // Object initializers run in written order, so the offset increments follow the
                // wire order of the fields.
                return new DlmsDate
                {
                    Year = data[offset++],
                    Month = data[offset++],
                    DayOfMonth = data[offset++],
                    DayOfWeek = data[offset++]
                };
            }

            /// <summary>
            /// Appends the fields in the same order Decode reads them. Each one is cast to a byte
            /// without range checks.
            /// </summary>
            public static void Encode(DlmsDate date, List<byte> data)
            {
                data.Add((byte)(date.Year));
                data.Add((byte)(date.Month));
                data.Add((byte)(date.DayOfMonth));
                data.Add((byte)(date.DayOfWeek));
            }
        }

        /// <summary>
        /// A special day: a one-byte day id followed by a DlmsDate.
        /// </summary>
        public struct DlmsSpecialDay
        {
            public int DayId;
            public DlmsDate Date;

            /// <summary>
            /// One day id byte plus DlmsDate.RAW_SIZE (4) = 5.
            /// </summary>
            internal const int RAW_SIZE = 5;

            /// <summary>
            /// Reads the day id first, then hands the shared offset to DlmsDate.Decode for the next
            /// four bytes.
            /// </summary>
            public static DlmsSpecialDay Decode(byte[] data, ref int offset)
            {
                return new DlmsSpecialDay
                {
                    DayId = data[offset++],
                    Date = DlmsDate.Decode(data, ref offset)
                };
            }

            /// <summary>
            /// Writes the day id before the date, the reverse of the struct's field order but the
            /// same as Decode.
            /// </summary>
            public static void Encode(DlmsSpecialDay day, List<byte> data)
            {
                data.Add((byte)day.DayId);
                DlmsDate.Encode(day.Date, data);
            }
        }

        /// <summary>
        /// A season: a 4-byte start date and a fixed 16-byte name.
        /// </summary>
        public struct DlmsSeason
        {
            public string Name;
            public DlmsDate Date;

            /// <summary>
            /// DlmsDate.RAW_SIZE (4) + DlmsTextName.RAW_SIZE (16) = 20.
            /// </summary>
            internal const int RAW_SIZE = 20;
        }

        /// <summary>
        /// A time zone entry: start hour, minute and tariff number, one byte each.
        /// </summary>
        public struct DlmsTimeZone
        {
            public int Hour;
            public int Minute;
            public int Tariff;

            /// <summary>
            /// Three single-byte fields.
            /// </summary>
            internal const int RAW_SIZE = 3;
        }
        // -------------------------------------------------------------

        // Для кодирования используется кодировка 1251,
        // но декодирование требует индивидуального подхода по указанном тексте

        public static class DlmsTextName
        {
            /// <summary>
            /// Windows code page 1251, used in both directions.
            /// </summary>
            private static readonly Encoding Encoding = Encoding.GetEncoding(1251);

            /// <summary>
            /// Fixed width of a name field on the wire.
            /// </summary>
            internal const int RAW_SIZE = 16;
            /// <summary>
            /// Longer names are cut to this many bytes when encoded. Shorter ones are zero-padded.
            /// </summary>
            public const int MaxLength = 16;

            /// <summary>
            /// Decodes one 16-byte field and advances offset by 16 whatever the text length.
            /// </summary>
            internal static string Decode(byte[] data, ref int offset)
            {
                // Counts the non-zero bytes anywhere in the field. This count is then used as the
                // length from the field's start.
                var textsize = 0;
                // Needs 16 bytes from offset. Each caller checks the payload length against
                // RAW_SIZE before calling.
                for (var z = offset; z < offset + RAW_SIZE; z++)
                {
                    if (data[z] != 0)
                        textsize++;
                }

                // For a field holding 'ABC' followed by 13 zero bytes, textsize is 3 and the
                // result is 'ABC'.
                var name = Encoding.GetString(data, offset, textsize);
                // Skips the whole field, including the zero padding.
                offset += RAW_SIZE;
                return name;
            }

            /// <summary>
            /// Appends exactly MaxLength bytes: the encoded text, cut or padded with zeros.
            /// </summary>
            internal static void Encode(string text, List<byte> data)
            {
                // Encoding.GetBytes throws ArgumentNullException for a null string, so a null name
                // stops encoding at this point.
                var textData = Encoding.GetBytes(text);

                // In code page 1251 each character is one byte, so the cut is at 16 characters.
                var length = Math.Min(MaxLength, textData.Length);

                for (var z = 0; z < length; z++)
                    data.Add(textData[z]);

                // Pads to 16 bytes. For example, a 10-byte name gets 6 zero bytes.
                for (var count = MaxLength - length; count > 0; count--)
                    data.Add(0);
            }
        }

        /// <summary>
        /// A week as seven day id values, one byte each on the wire.
        /// </summary>
        public struct DlmsWeek
        {
            public int[] DayId; // Массив из 7 элементов

            /// <summary>
            /// One byte per DayId entry. This holds only while the array has seven entries.
            /// </summary>
            internal const int RAW_SIZE = 7;

            /// <summary>
            /// A default DlmsWeek has a null DayId, so Create is used to get the seven-entry array
            /// the decoder fills.
            /// </summary>
            public static DlmsWeek Create()
            {
                return new DlmsWeek
                {
                    DayId = new int[7]
                };
            }
        }
        // =============================

        public abstract class DlmsTariffTimeZonesOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// Sent as the first payload byte of both the read and the write time zone requests,
            /// and cast to one byte.
            /// </summary>
            public int DayId { get; set; }

            /// <summary>
            /// Appends the DayId byte after the common part. The write subclass then adds its time
            /// zones.
            /// </summary>
            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                // Subclasses call this through base.Encode, so DayId precedes any time zone data.
                dest.Add((byte)DayId);
            }
        }

        /// <summary>
        /// A read request whose whole payload is the inherited DayId byte.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_TIME_ZONES)]
        public sealed class DlmsReadTariffTimeZonesOutgoingPacket : DlmsTariffTimeZonesOutgoingPacket
        {
        }

        /// <summary>
        /// Parses any number of three-byte time zone entries, including none.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_TIME_ZONES)]
        public sealed class DlmsReadTariffTimeZonesIncomingPacket : IncomingPacket
        {
            public DlmsTimeZone[] TimeZones { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Remaining payload length. For example, 12 bytes give 4 time zones.
                var count = data.Length - offset;
                // A trailing partial entry rejects the response.
                if (count % DlmsTimeZone.RAW_SIZE != 0)
                    throw new BadContentException();

                // An empty payload yields an empty array, not null.
                TimeZones = new DlmsTimeZone[count / DlmsTimeZone.RAW_SIZE];

                for (var z = 0; z < TimeZones.Length; z++)
                {
                    TimeZones[z].Hour = data[offset++];
                    TimeZones[z].Minute = data[offset++];
                    TimeZones[z].Tariff = data[offset++];
                }
            }
        }

        /// <summary>
        /// Writes the DayId byte, then up to 48 three-byte time zones.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_TIME_ZONES)]
        public sealed class DlmsWriteTariffTimeZonesOutgoingPacket : DlmsTariffTimeZonesOutgoingPacket
        {
            /// <summary>
            /// Must not be null. Hour, minute and tariff are each cast to one byte without range
            /// checks.
            /// </summary>
            public DlmsTimeZone[] TimeZones { get; set; }

            public override void Encode(List<byte> dest)
            {
                // Writes DayId first through the shared base class.
                base.Encode(dest);

                if (TimeZones == null)
                    throw new ArgumentNullException("TimeZones");

                // At most 48 entries, so the payload is at most 1 + 48 × 3 = 145 bytes.
                if (TimeZones.Length > 48)
                    throw new ArgumentOutOfRangeException("TimeZones");

                // Entries go out in array order with the same field order the reader uses.
                foreach (var z in TimeZones)
                {
                    dest.Add((byte)z.Hour);
                    dest.Add((byte)z.Minute);
                    dest.Add((byte)z.Tariff);
                }
            }
        }

        /// <summary>
        /// Empty acknowledgment of a time zone write.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_TIME_ZONES)]
        public sealed class DlmsWriteTariffTimeZonesIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // ------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_SEASONS)]
        public sealed class DlmsReadTariffSeasonsOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Parses twenty-byte season entries: date, then name.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_SEASONS)]
        public sealed class DlmsReadTariffSeasonsIncomingPacket : IncomingPacket
        {
            public DlmsSeason[] Seasons { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Payload after the common part. For example, 60 bytes give 3 seasons.
                var count = data.Length - offset;

                // Lengths that are not a multiple of 20 are rejected.
                if (count % DlmsSeason.RAW_SIZE != 0)
                    throw new BadContentException();

                Seasons = new DlmsSeason[count / DlmsSeason.RAW_SIZE];

                // Each pass consumes 4 + 16 bytes through the shared offset.
                for (var z = 0; z < Seasons.Length; z++)
                {
                    // The date comes first, matching the write order in
                    // DlmsWriteTariffSeasonsOutgoingPacket.
                    Seasons[z].Date = DlmsDate.Decode(data, ref offset);
                    Seasons[z].Name = DlmsTextName.Decode(data, ref offset);
                }
            }
        }

        /// <summary>
        /// Writes up to twelve seasons of 20 bytes each.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_SEASONS)]
        public sealed class DlmsWriteTariffSeasonsOutgoingPacket : OutgoingPacket
        {
            public DlmsSeason[] Seasons { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (Seasons == null)
                    throw new ArgumentNullException("Seasons");

                // The limit reuses the twelve-entry legacy season count.
                if (Seasons.Length > LEGACY_TARIFF_SEASON_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("Seasons");

                // A null Name inside any season makes DlmsTextName.Encode throw after earlier
                // seasons were appended.
                foreach (var z in Seasons)
                {
                    DlmsDate.Encode(z.Date, dest);
                    DlmsTextName.Encode(z.Name, dest);
                }
            }
        }

        /// <summary>
        /// Empty acknowledgment of a season write.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_SEASONS)]
        public sealed class DlmsWriteTariffSeasonsIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // --------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_SPECIAL_DAYS)]
        public sealed class DlmsReadTariffSpecialDaysOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Parses five-byte special day entries.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_SPECIAL_DAYS)]
        public sealed class DlmsReadTariffSpecialDaysIncomingPacket : IncomingPacket
        {
            public DlmsSpecialDay[] Days { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var count = data.Length - offset;

                // A payload that isn't a multiple of 5 bytes is rejected.
                if (count % DlmsSpecialDay.RAW_SIZE != 0)
                    throw new BadContentException();

                Days = new DlmsSpecialDay[count / DlmsSpecialDay.RAW_SIZE];

                // DlmsSpecialDay.Decode advances the shared offset by five each time.
                for (var z = 0; z < Days.Length; z++)
                    Days[z] = DlmsSpecialDay.Decode(data, ref offset);
            }
        }

        /// <summary>
        /// Writes up to 32 special days of 5 bytes each.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_SPECIAL_DAYS)]
        public sealed class DlmsWriteTariffSpecialDaysOutgoingPacket : OutgoingPacket
        {
            public DlmsSpecialDay[] Days { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (Days == null)
                    throw new ArgumentNullException("Days");

                // The cap reuses the 32-entry legacy special date count.
                if (Days.Length > LEGACY_TARIFF_SPECIAL_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("Days");

                // Entries go out in array order with no padding, unlike the legacy tables.
                foreach (var z in Days)
                    DlmsSpecialDay.Encode(z, dest);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_SPECIAL_DAYS)]
        public sealed class DlmsWriteTariffSpecialDaysIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // --------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_DAY_ID)]
        public sealed class DlmsReadTariffDayIdOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Returns the raw payload bytes as day ids, one per byte.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_DAY_ID)]
        public sealed class DlmsReadTariffDayIdIncomingPacket : IncomingPacket
        {
            public int[] DayId { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Any length from 0 to 32 is accepted, since each entry is a single byte.
                var count = data.Length - offset;

                // More than 32 bytes is rejected.
                if (count > LEGACY_TARIFF_SPECIAL_DATES_COUNT)
                    throw new BadContentException();

                DayId = new int[count];

                for (var z = 0; z < DayId.Length; z++)
                    DayId[z] = data[offset++];
            }
        }

        /// <summary>
        /// Writes each day id as one byte, at most 32 of them.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_DAY_ID)]
        public sealed class DlmsWriteTariffDayIdOutgoingPacket : OutgoingPacket
        {
            public int[] DayId { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (DayId == null)
                    throw new ArgumentNullException("DayId");

                // The cap matches the read side's 32-byte limit.
                if (DayId.Length > LEGACY_TARIFF_SPECIAL_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("DayId");

                // Each value is cast to a byte, so values above 255 keep only their low 8 bits.
                foreach (var z in DayId)
                    dest.Add((byte)z);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_DAY_ID)]
        public sealed class DlmsWriteTariffDayIdIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // ------------------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_WEEKS)]
        public sealed class DlmsReadTariffWeeksOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Parses a list of 16-byte names.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_WEEKS)]
        public sealed class DlmsReadTariffWeeksIncomingPacket : IncomingPacket
        {
            public string[] Weeks { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var count = data.Length - offset;

                // The payload must split evenly into 16-byte fields. For example, 48 bytes give 3
                // names.
                if (count % DlmsTextName.RAW_SIZE != 0)
                    throw new BadContentException();

                Weeks = new string[count / DlmsTextName.RAW_SIZE];

                // Each call advances offset by 16.
                for (var z = 0; z < Weeks.Length; z++)
                    Weeks[z] = DlmsTextName.Decode(data, ref offset);
            }
        }

        /// <summary>
        /// Writes up to twelve names of 16 bytes each.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_WEEKS)]
        public sealed class DlmsWriteTariffWeeksOutgoingPacket : OutgoingPacket
        {
            public string[] Weeks { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (Weeks == null)
                    throw new ArgumentNullException("Weeks");

                // The cap reuses the twelve-entry season count.
                if (Weeks.Length > LEGACY_TARIFF_SEASON_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("Weeks");

                // A null entry makes DlmsTextName.Encode throw after earlier names were written.
                foreach (var z in Weeks)
                    DlmsTextName.Encode(z, dest);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_WEEKS)]
        public sealed class DlmsWriteTariffWeeksIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // -----------------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_SEASON_WEEKS)]
        public sealed class DlmsReadTariffSeasonWeeksOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Same layout as the week names: a sequence of 16-byte text fields.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_SEASON_WEEKS)]
        public sealed class DlmsReadTariffSeasonWeeksIncomingPacket : IncomingPacket
        {
            public string[] Weeks { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var count = data.Length - offset;

                if (count % DlmsTextName.RAW_SIZE != 0)
                    throw new BadContentException();

                Weeks = new string[count / DlmsTextName.RAW_SIZE];

                for (var z = 0; z < Weeks.Length; z++)
                    Weeks[z] = DlmsTextName.Decode(data, ref offset);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_SEASON_WEEKS)]
        public sealed class DlmsWriteTariffSeasonWeeksOutgoingPacket : OutgoingPacket
        {
            public string[] Weeks { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (Weeks == null)
                    throw new ArgumentNullException("Weeks");

                if (Weeks.Length > LEGACY_TARIFF_SEASON_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("Weeks");

                foreach (var z in Weeks)
                    DlmsTextName.Encode(z, dest);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_SEASON_WEEKS)]
        public sealed class DlmsWriteTariffSeasonWeeksIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // -------------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_DAY_ID_WEEKS)]
        public sealed class DlmsReadTariffDayIdWeeksOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// Parses groups of seven day id bytes, one group per week.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_DAY_ID_WEEKS)]
        public sealed class DlmsReadTariffDayIdWeeksIncomingPacket : IncomingPacket
        {
            public DlmsWeek[] Weeks { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var count = data.Length - offset;

                // For example, 21 bytes give 3 weeks. 20 bytes are rejected.
                if (count % DlmsWeek.RAW_SIZE != 0)
                    throw new BadContentException();

                Weeks = new DlmsWeek[count / DlmsWeek.RAW_SIZE];

                for (var z = 0; z < Weeks.Length; z++)
                {
                    // Create is needed because a default DlmsWeek has no array to fill.
                    var week = DlmsWeek.Create();

                    // Reads seven bytes, in the order they will be written back.
                    for (var z1 = 0; z1 < week.DayId.Length; z1++)
                        week.DayId[z1] = data[offset++];

                    Weeks[z] = week;
                }
            }
        }

        /// <summary>
        /// Writes up to twelve weeks, each as its DayId values in one byte apiece.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_DAY_ID_WEEKS)]
        public sealed class DlmsWriteTariffDayIdWeeksOutgoingPacket : OutgoingPacket
        {
            public DlmsWeek[] Weeks { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                if (Weeks == null)
                    throw new ArgumentNullException("Weeks");

                // The cap reuses the twelve-entry season count.
                if (Weeks.Length > LEGACY_TARIFF_SEASON_DATES_COUNT)
                    throw new ArgumentOutOfRangeException("Weeks");

                // Writes every entry of each week's DayId as it stands. The reader's seven-byte
                // grouping lines up only when each week holds seven entries.
                foreach (var z in Weeks)
                    foreach (var z1 in z.DayId)
                        dest.Add((byte)z1);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_DAY_ID_WEEKS)]
        public sealed class DlmsWriteTariffDayIdWeeksIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // -------------------------------------------

        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_NAME)]
        public sealed class DlmsReadTariffNameOutgoingPacket : OutgoingPacket
        {
        }

        /// <summary>
        /// The payload must be exactly one 16-byte name.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_READ_TARIFF_NAME)]
        public sealed class DlmsReadTariffNameIncomingPacket : IncomingPacket
        {
            public string Name { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // Any other length is rejected before decoding.
                if (data.Length - offset != DlmsTextName.RAW_SIZE)
                    throw new BadContentException();

                Name = DlmsTextName.Decode(data, ref offset);
            }
        }

        /// <summary>
        /// Writes one name, cut or zero-padded to 16 bytes.
        /// </summary>
        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_NAME)]
        public sealed class DlmsWriteTariffNameOutgoingPacket : OutgoingPacket
        {
            public string Name { get; set; }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // Checked here so a missing name raises an exception naming the property.
                if (Name == null)
                    throw new ArgumentNullException("Name");

                // Appends exactly 16 bytes whatever the name length.
                DlmsTextName.Encode(Name, dest);
            }
        }

        [FunctionCode(FunctionCodes.DLMS_WRITE_TARIFF_NAME)]
        public sealed class DlmsWriteTariffNameIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                if (data.Length != offset)
                    throw new BadContentException();
            }
        }

        // ------------------

        public const int JOURNAL_RECORDS_PER_PACKET = 15;

        /// <summary>
        /// One 16-byte journal entry: a 6-byte start time, a 6-byte end time and 4 extension bytes.
        /// An unused part is marked by all bytes being 255.
        /// </summary>
        public sealed class JournalRecord
        {
            /// <summary>
            /// The four bytes that follow the two timestamps.
            /// </summary>
            private const int EXTENSION_SIZE = 4;

            /// <summary>
            /// 6 + 6 + 4 = 16 bytes per record.
            /// </summary>
            internal const int RECORD_SIZE = 16;

            public DateTime StartDateTime { get; private set; }

            /// <summary>
            /// Null when the end time bytes are all 255.
            /// </summary>
            public DateTime? EndDateTime { get; private set; }

            /// <summary>
            /// Null when all four extension bytes are 255. Otherwise a copy of them.
            /// </summary>
            public byte[] Extension { get; private set; }

            /// <summary>
            /// Private, so records come only from Parse.
            /// </summary>
            private JournalRecord(DateTime startTime, DateTime? endTime = null, byte[] extension = null)
            {
                StartDateTime = startTime;
                EndDateTime = endTime;
                Extension = extension;
            }

            /// <summary>
            /// Returns null instead of throwing when a present timestamp can't be decoded. The
            /// caller steps over the record either way.
            /// </summary>
            public static JournalRecord Parse(byte[] source, int offset = 0)
            {
                // The whole 16-byte record must fit in source before any field is read.
                if (offset + RECORD_SIZE > source.Length)
                    throw new ArgumentOutOfRangeException("offset");

                // A null from DecodeDateTimeSafe means the start time is unusable, and the whole
                // record is dropped.
                var startTime = DecodeDateTimeSafe(source, offset);
                if (startTime == null)
                    return null;

                // Moves to the end time field.
                offset += 6;

                DateTime? endTime = null;
                // Asks DataHelper.All whether the six end-time bytes are all 255. In that case the
                // end time is left null and not decoded.
                var notSet = DataHelper.All(source, (byte)255, 6, offset);

                if (!notSet)
                {
                    endTime = DecodeDateTimeSafe(source, offset);
                    if (endTime == null)
                        return null;
                }

                // Moves past the end time whether or not it was decoded.
                offset += 6;

                byte[] extension = null;
                // The same 255 check applies to the four extension bytes.
                var extensionNotSet = DataHelper.All(source, (byte)255, EXTENSION_SIZE, offset);

                if (!extensionNotSet)
                {
                    extension = new byte[EXTENSION_SIZE];
                    // Copied out so the record does not depend on the receive buffer.
                    Array.Copy(source, offset, extension, 0, EXTENSION_SIZE);
                }

                // startTime is non-null here because the null case returned earlier.
                return new JournalRecord(startTime.Value, endTime, extension);
            }
        }

        // ======================================

        [FunctionCode(FunctionCodes.READ_JOURNAL)]
        public sealed class ReadJournalOutgoingPacket : OutgoingPacket
        {
            public int Type { get; private set; }
            public int Offset { get; private set; }
            public int Count { get; private set; }

            /// <summary>
            /// Type and offset must not be negative, and count must lie in 1..15 records.
            /// </summary>
            public ReadJournalOutgoingPacket(int type, int offset, int count)
            {
                if (type < 0)
                    throw new ArgumentOutOfRangeException("type");

                if (offset < 0)
                    throw new ArgumentOutOfRangeException("offset");

                // 15 records is the most one response can carry.
                if (count < 1 || count > JOURNAL_RECORDS_PER_PACKET)
                    throw new ArgumentOutOfRangeException("count");

                Type = type;
                Count = count;
                Offset = offset;
            }

            /// <summary>
            /// Appends type, offset and count as three 16-bit values in BitConverter's host byte
            /// order.
            /// </summary>
            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // Values above 65535 wrap in the ushort cast. For example, an offset of 70000 is
                // sent as 4464.
                dest.AddRange(BitConverter.GetBytes((ushort)Type));
                dest.AddRange(BitConverter.GetBytes((ushort)Offset));
                dest.AddRange(BitConverter.GetBytes((ushort)Count));
            }
        }

        /// <summary>
        /// Parses a whole number of 16-byte journal records and keeps only those that decode.
        /// </summary>
        [FunctionCode(FunctionCodes.READ_JOURNAL)]
        public sealed class ReadJournalIncomingPacket : IncomingPacket
        {
            public JournalRecord[] Records { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var count = data.Length - offset;

                // A trailing partial record rejects the whole response.
                if (count % JournalRecord.RECORD_SIZE != 0)
                    throw new BadContentException();

                var records = new List<JournalRecord>();

                // Iterates over the full record count computed from the payload, whatever Parse
                // returns.
                for (var z = 0; z < count / JournalRecord.RECORD_SIZE; z++)
                {
                    // Parse works on a fixed position and does not move offset.
                    var record = JournalRecord.Parse(data, offset);
                    // Advances whether or not the record decoded, so a dropped record doesn't
                    // shift the ones after it.
                    offset += JournalRecord.RECORD_SIZE;

                    // Undecodable records are left out, so Records can be shorter than the record
                    // count in the payload.
                    if (null != record)
                        records.Add(record);
                }

                Records = records.ToArray();
            }
        }


        /// <summary>
        /// Parses a 4-byte channel mask, a 6-byte start time and then 5-byte values.
        /// </summary>
        [FunctionCode(FunctionCodes.READ_MONTH_ARCHIVE)]
        public sealed class ReadMonthArchiveIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// Read with BitConverter.ToUInt32 in the host's byte order, the same as the request
            /// encodes it.
            /// </summary>
            public uint ChannelMask { get; private set; }

            public DateTime StartDateTime { get; private set; }

            /// <summary>
            /// Each value is 4 raw bytes plus a day byte.
            /// </summary>
            public Value[] Values { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                var source = data;

                // 10 bytes are the minimum: 4 for the mask and 6 for the start time.
                if (source.Length - offset < 10)
                    throw new BadContentException();

                // The mask is read before the offset advances, so the start time follows at offset
                // + 4.
                ChannelMask = BitConverter.ToUInt32(source, offset);

                GetFirstSetBitIndex(ChannelMask);
                offset += 4;

                // DecodeDateTime reads the six bytes at offset. offset is then moved past them by
                // hand.
                StartDateTime = DecodeDateTime(source, offset);
                offset += 6;

                // Whole 5-byte values only. For example, 17 remaining bytes give 3 values and the
                // last 2 bytes are not read.
                Values = new Value[(source.Length - offset) / 5];

                // Each pass consumes 4 data bytes and then 1 day byte.
                for (var z = 0; z < Values.Length; z++)
                {
                    var raw = new byte[4];
                    Array.Copy(source, offset, raw, 0, raw.Length);
                    offset += raw.Length;

                    // The day byte is read after the offset has passed the data bytes.
                    Values[z] = new Value(raw, source[offset++]);
                }
            }

            /// <summary>
            /// One archive value kept as raw bytes with the day number that follows it on the wire.
            /// </summary>
            public sealed class Value
            {
                public Value(byte[] data, int day)
                {
                    Data = data;
                    Day = day;
                }

                public byte[] Data { get; }

                public int Day { get; }
            }
        }

        // =======================================================================================

        [FunctionCode(FunctionCodes.READ_MONTH_ARCHIVE)]
        public sealed class ReadMonthArchiveOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// Sent as 32 bits. Zero is refused in the constructor.
            /// </summary>
            public readonly uint ChannelMask;
            public readonly DateTime StartDateTime;
            public readonly DateTime EndDateTime;

            /// <summary>
            /// Checks the mask and both dates before storing anything. The end may equal the start
            /// but not precede it.
            /// </summary>
            public ReadMonthArchiveOutgoingPacket(uint channelMask, DateTime startDateTime, DateTime endDateTime)
            {
                // A request with no channel selected is refused.
                if (channelMask == 0)
                    throw new ArgumentOutOfRangeException("channelMask");

                GetFirstSetBitIndex(channelMask);
                ValidateDateTime(startDateTime);
                ValidateDateTime(endDateTime);

                // Equal start and end times are allowed.
                if (startDateTime > endDateTime)
                    throw new ArgumentException("invalid datetimes");

                EndDateTime = endDateTime;
                StartDateTime = startDateTime;
                ChannelMask = channelMask;
            }

            /// <summary>
            /// Payload: 4-byte mask, archive type byte, a zero byte, then the start and end times
            /// in EncodeDateTime's format.
            /// </summary>
            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);

                // Host byte order, the same way the response mask is read.
                dest.AddRange(BitConverter.GetBytes(ChannelMask));
                // The archive type is fixed to the month archive for this packet.
                dest.Add(ArchiveTypeToRaw(ArchiveType.Month));
                // A constant zero byte between the archive type and the dates.
                dest.Add(0);

                // The start time is written before the end time.
                EncodeDateTime(StartDateTime, dest);
                EncodeDateTime(EndDateTime, dest);
            }
        }

        /// <summary>
        /// The base archive response packet, bound to the power profile function code.
        /// </summary>
        [FunctionCode(FunctionCodes.READ_POWER_PROFILE)]
        public sealed class ReadPowerProfileIncomingPacket : ReadArchiveIncomingPacket
        {
        }

        /// <summary>
        /// The base archive request packet, bound to the power profile function code.
        /// </summary>
        [FunctionCode(FunctionCodes.READ_POWER_PROFILE)]
        public sealed class ReadPowerProfileOutgoingPacket : ReadArchiveOutgoingPacket
        {
            /// <summary>
            /// All arguments go unchanged to ReadArchiveOutgoingPacket, which handles their checks
            /// and encoding.
            /// </summary>
            public ReadPowerProfileOutgoingPacket(int channelIndex, ArchiveType archive, DateTime startDateTime, DateTime endDateTime)
                : base(channelIndex, archive, startDateTime, endDateTime)
            {
            }
        }
    }
}
