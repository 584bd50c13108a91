// Stand-in for real hardware: this file stands in for one metering device (its parameters, clock,
// channel values, archives, journals and modem settings) as the protocol adapters of 007 see it.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Stubs.DeviceSimulator
{
    public enum DeviceKind
    {
        /// <summary>A device of the current protocol.</summary>
        Iot,
        /// <summary>An old device: only the legacy register read tells its type.</summary>
        Legacy,
        /// <summary>An electricity meter: tariff schedules, its journal, month archive, power profile.</summary>
        ElectroMeter,
        /// <summary>A gas meter: its own archive read.</summary>
        GasMeter,
    }

    /// <summary>
    /// One device: answers each request from its in-memory state and keeps what is written.
    /// </summary>
    public partial class SimulatedDevice
    {
        public const int ERROR_UNSUPPORTED_FUNCTION = 1;
        public const int ERROR_BAD_MASK = 2;
        public const int ERROR_BAD_LENGTH = 3;
        public const int ERROR_UNSUPPORTED_PARAMETER = 4;
        public const int ERROR_LOCKED = 5;
        public const int ERROR_OUT_OF_RANGE = 6;
        public const int ERROR_UNSUPPORTED_ARCHIVE = 7;
        public const int ERROR_DATA_LIMIT = 8;

        public const int PARAMETER_TYPE = 0;
        public const int PARAMETER_ADDRESS = 1;
        public const int PARAMETER_VERSION = 2;
        public const int PARAMETER_SERIAL = 3;
        public const int PARAMETER_PASSWORD = 0xE000;
        /// <summary>Electricity meter: the modification code the one- and three-phase drivers decode.</summary>
        public const int PARAMETER_MODIFICATION = 364;
        /// <summary>Gas meter: the day of the month record.</summary>
        public const int PARAMETER_MONTH_RECORD_DAY = 131;
        public const int LEGACY_REGISTER_TYPE = 0x246;

        private const int GSM_SETTINGS_SIZE = 132;
        private const int GSM_SETTINGS_EXTENDED_SIZE = 142;
        private const int SIM_INFO_SIZE = 32;
        /// <summary>Width of a channel value and of an archive record's value.</summary>
        private const int CHANNEL_SIZE = 4;

        private static readonly int[] JournalRecordSizes = { 8, 18, 162 };

        private TimeSpan clockOffset;
        private readonly Dictionary<Tuple<int, ArchiveType>, SortedDictionary<DateTime, byte[]>> archives
            = new Dictionary<Tuple<int, ArchiveType>, SortedDictionary<DateTime, byte[]>>();

        public SimulatedDevice(uint address, ushort type, VersionInfo version = null, DeviceKind kind = DeviceKind.Iot)
        {
            if (!PulsarAdapter.IsAddressNormal(address))
                throw new ArgumentOutOfRangeException("address");

            Address = address;
            Type = type;
            Kind = kind;
            Version = version ?? new VersionInfo(type >= 1 && type <= 999 ? type : 1, 1, 1);

            if (kind == DeviceKind.Legacy)
            {
                Registers[LEGACY_REGISTER_TYPE] = type;
                return;
            }

            SetParameter(PARAMETER_TYPE, type);
            SetParameter(PARAMETER_ADDRESS, address);
            Parameters[PARAMETER_VERSION] = EncodeVersion(Version);
            SetParameter(PARAMETER_SERIAL, address);

            // Meter type 1, accuracy 0, currents 0, RS-485, display 2, no relay, DIN.
            if (kind == DeviceKind.ElectroMeter)
                SetParameter(PARAMETER_MODIFICATION, 0x0201000001UL);
            // A gas meter makes its month record on a day 1..28; a new one on the first.
            if (kind == DeviceKind.GasMeter)
                SetParameter(PARAMETER_MONTH_RECORD_DAY, (byte)1);
        }

        public uint Address { get; private set; }
        public ushort Type { get; private set; }
        public VersionInfo Version { get; private set; }
        public DeviceKind Kind { get; private set; }

        /// <summary>Whether the device reports the enhanced address search.</summary>
        public bool EnhancedSearch { get; set; } = true;

        /// <summary>Parameter values by index, 8 bytes each.</summary>
        public Dictionary<int, byte[]> Parameters { get; } = new Dictionary<int, byte[]>();

        /// <summary>Legacy registers by address.</summary>
        public Dictionary<int, ushort> Registers { get; } = new Dictionary<int, ushort>();

        /// <summary>Current channel values (raw bytes) by channel index.</summary>
        public Dictionary<int, byte[]> Currents { get; } = new Dictionary<int, byte[]>();

        public uint Password { get; set; }

        /// <summary>Journal records by kind: 0 events, 1 parameter history, 2 radio settings history.</summary>
        public List<byte[]>[] Journals { get; } = { new List<byte[]>(), new List<byte[]>(), new List<byte[]>() };

        /// <summary>GSM modem settings block (132 or 142 bytes).</summary>
        public byte[] GsmSettings { get; set; } = new byte[GSM_SETTINGS_SIZE];

        /// <summary>SIM card information by type: 0 ICCID, 1 IMEI, 2 modem firmware, 3 IMSI.</summary>
        public Dictionary<int, string> SimCardInfo { get; } = new Dictionary<int, string>
        {
            { 0, "89701010000000000001" },
            { 1, "350000000000001" },
            { 2, "SIM800C R14.18" },
            { 3, "250010000000001" },
        };

        /// <summary>The device clock; setting it keeps the offset to the machine clock.</summary>
        public DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
            set { clockOffset = value - DateTime.Now; }
        }

        public void SetParameter<T>(int index, T value)
        {
            Parameters[index] = Pad(DataHelper.ConvertTo(value), PulsarAdapter.PARAMETER_SIZE);
        }

        public T GetParameter<T>(int index)
        {
            return DataHelper.ConvertFrom<T>(Parameters[index]);
        }

        /// <summary>
        /// Records of a channel's archive by the time they were made.
        /// </summary>
        public SortedDictionary<DateTime, byte[]> Archive(int channel, ArchiveType type)
        {
            var key = Tuple.Create(channel, type);
            SortedDictionary<DateTime, byte[]> archive;
            if (!archives.TryGetValue(key, out archive))
                archives[key] = archive = new SortedDictionary<DateTime, byte[]>();
            return archive;
        }

        public void AddEvent(DateTime time, ushort code)
        {
            var record = new List<byte>();
            PulsarAdapter.EncodeDateTime(time, record);
            record.AddRange(BitConverter.GetBytes(code));
            Journals[0].Add(record.ToArray());
        }

        public void AddParameterChange(DateTime time, ushort source, ushort parameter, byte[] data)
        {
            var record = new List<byte>();
            PulsarAdapter.EncodeDateTime(time, record);
            record.AddRange(BitConverter.GetBytes(source));
            record.AddRange(BitConverter.GetBytes(parameter));
            record.AddRange(Pad(data, PulsarAdapter.PARAMETER_SIZE));
            Journals[1].Add(record.ToArray());
        }

        public struct Reply
        {
            public Reply(int function, byte[] data)
            {
                Function = function;
                Data = data;
            }

            public int Function { get; }
            public byte[] Data { get; }

            public static Reply Error(int code)
            {
                return new Reply(PulsarAdapter.FunctionCodes.ERROR, new[] { (byte)code });
            }
        }

        /// <summary>
        /// Answer to a request of the current protocol; an unknown function gets error 1.
        /// </summary>
        public Reply Handle(int function, byte[] data)
        {
            byte[] answer;
            int error = HandleBase(function, data, out answer);

            if (error < 0)
                error = HandleDevice(function, data, out answer);

            return error > 0 ? Reply.Error(error) : new Reply(function, answer);
        }

        /// <summary>
        /// Returns 0 with the answer, an error code, or -1 when the function is not a base one.
        /// </summary>
        private int HandleBase(int function, byte[] data, out byte[] answer)
        {
            answer = new byte[0];

            switch (function)
            {
                case PulsarAdapter.FunctionCodes.READ_PARAMETER:
                    if (data.Length != sizeof(ushort))
                        return ERROR_BAD_LENGTH;
                    byte[] value;
                    // A parameter nothing has written reads as zero, as a blank device's memory
                    // would; an old device refuses it, so the driver falls back to its register.
                    if (!Parameters.TryGetValue(BitConverter.ToUInt16(data, 0), out value))
                    {
                        if (Kind == DeviceKind.Legacy)
                            return ERROR_UNSUPPORTED_PARAMETER;
                        value = new byte[PulsarAdapter.PARAMETER_SIZE];
                    }
                    answer = value.ToArray();
                    return 0;

                case PulsarAdapter.FunctionCodes.WRITE_PARAMETER:
                    if (data.Length != sizeof(ushort) + PulsarAdapter.PARAMETER_SIZE)
                        return ERROR_BAD_LENGTH;
                    var error = WriteParameter(BitConverter.ToUInt16(data, 0), data.Skip(sizeof(ushort)).ToArray());
                    if (error == 0)
                        answer = BitConverter.GetBytes((ushort)0);
                    return error;

                case PulsarAdapter.FunctionCodes.READ_DATE_TIME:
                    if (data.Length != 0)
                        return ERROR_BAD_LENGTH;
                    var now = new List<byte>();
                    PulsarAdapter.EncodeDateTime(Clock, now);
                    answer = now.ToArray();
                    return 0;

                case PulsarAdapter.FunctionCodes.WRITE_DATE_TIME:
                    if (data.Length != PulsarAdapter.DATE_TIME_SIZE)
                        return ERROR_BAD_LENGTH;
                    var time = PulsarAdapter.DecodeDateTimeSafe(data, 0);
                    if (time == null)
                        return ERROR_OUT_OF_RANGE;
                    Clock = time.Value;
                    answer = new byte[] { 1 };
                    return 0;

                case PulsarAdapter.FunctionCodes.READ_CURRENTS:
                    if (data.Length != PulsarAdapter.CHANNEL_MASK_SIZE)
                        return ERROR_BAD_LENGTH;
                    var mask = BitConverter.ToUInt64(data, 0);
                    var values = new List<byte>();
                    for (var channel = 0; channel < 64; channel++)
                    {
                        if ((mask & (1UL << channel)) == 0)
                            continue;
                        byte[] current;
                        // A channel nothing has put in reads as zero (4 bytes, the width of every
                        // channel the drivers read); an old device refuses it.
                        if (!Currents.TryGetValue(channel, out current))
                        {
                            if (Kind == DeviceKind.Legacy)
                                return ERROR_BAD_MASK;
                            current = new byte[CHANNEL_SIZE];
                        }
                        values.AddRange(current);
                    }
                    if (mask == 0)
                        return ERROR_BAD_MASK;
                    if (values.Count > PulsarAdapter.DATA_SIZE_MAXIMUM)
                        return ERROR_DATA_LIMIT;
                    answer = values.ToArray();
                    return 0;

                case PulsarAdapter.FunctionCodes.WRITE_CURRENT:
                    if (data.Length <= PulsarAdapter.CHANNEL_MASK_SIZE)
                        return ERROR_BAD_LENGTH;
                    var index = SingleChannel(data, PulsarAdapter.CHANNEL_MASK_SIZE);
                    if (index < 0 || (Kind == DeviceKind.Legacy && !Currents.ContainsKey(index)))
                        return ERROR_BAD_MASK;
                    if ((Currents.ContainsKey(index) ? Currents[index].Length : CHANNEL_SIZE) != data.Length - PulsarAdapter.CHANNEL_MASK_SIZE)
                        return ERROR_BAD_LENGTH;
                    Currents[index] = data.Skip(PulsarAdapter.CHANNEL_MASK_SIZE).ToArray();
                    answer = data.Take(PulsarAdapter.CHANNEL_MASK_SIZE).ToArray();
                    return 0;

                case PulsarAdapter.FunctionCodes.READ_ARCHIVE:
                    return ReadArchive(data, 0, out answer);

                case 12:
                    // GenericEventJournalPulsarAdapter: offset u16, count u16 → event records.
                    if (data.Length != 4)
                        return ERROR_BAD_LENGTH;
                    return ReadJournal(0, BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), out answer);

                case 13:
                    // GenericEventJournalPulsarAdapter: kind, 4, offset u16, count u16.
                    if (data.Length != 6 || data[1] != 4)
                        return ERROR_BAD_LENGTH;
                    if (data[0] >= Journals.Length)
                        return ERROR_OUT_OF_RANGE;
                    return ReadJournal(data[0], BitConverter.ToUInt16(data, 2), BitConverter.ToUInt16(data, 4), out answer);

                case 0x20:
                    // PulsarIotDeviceDriver: GSM modem settings read.
                    if (data.Length != 0)
                        return ERROR_BAD_LENGTH;
                    answer = GsmSettings.Length == GSM_SETTINGS_SIZE ? GsmSettings.ToArray() : Pad(GsmSettings, GSM_SETTINGS_EXTENDED_SIZE);
                    return 0;

                case 0x21:
                    // GSM modem settings write: 132, 136, 138 or 142 bytes.
                    if (data.Length != GSM_SETTINGS_SIZE && data.Length != 136 && data.Length != 138 && data.Length != GSM_SETTINGS_EXTENDED_SIZE)
                        return ERROR_BAD_LENGTH;
                    GsmSettings = data;
                    return 0;

                case 0x22:
                    // SIM card information: type → 32 ASCII bytes.
                    if (data.Length != 1)
                        return ERROR_BAD_LENGTH;
                    string info;
                    if (!SimCardInfo.TryGetValue(data[0], out info))
                        return ERROR_OUT_OF_RANGE;
                    answer = Pad(Encoding.ASCII.GetBytes(info), SIM_INFO_SIZE);
                    return 0;
            }

            return -1;
        }

        private int WriteParameter(int index, byte[] value)
        {
            if (index == PARAMETER_PASSWORD)
            {
                var codes = BitConverter.ToUInt64(value, 0);
                if ((uint)(codes >> 32) != Password)
                    return ERROR_OUT_OF_RANGE;
                Password = (uint)codes;
                return 0;
            }

            if (index == PARAMETER_ADDRESS)
            {
                // The device answers this write from its old address, then moves to the new one.
                var address = BitConverter.ToUInt32(value, 0);
                if (!PulsarAdapter.IsAddressNormal(address))
                    return ERROR_OUT_OF_RANGE;
                Address = address;
            }

            Parameters[index] = value;
            OnParameterWritten(index, value);
            return 0;
        }

        private int ReadJournal(int kind, int offset, int count, out byte[] answer)
        {
            answer = null;
            var size = JournalRecordSizes[kind];

            if (count < 1 || count * size > PulsarAdapter.DATA_SIZE_MAXIMUM)
                return ERROR_DATA_LIMIT;

            answer = Journals[kind].Skip(offset).Take(count).SelectMany(r => r).ToArray();
            return 0;
        }

        /// <summary>
        /// Archive read: mask, type, 0, start DT6, end DT6 → mask, start DT6, records. The mask is the
        /// base one (8 bytes) for the base read and the power profile, 4 bytes for the electricity
        /// meter's month archive and the gas meter's archive. Each record
        /// is the value (all 0xFF where none was made) followed by extra bytes: none for the base
        /// read and the power profile, the day for the electricity meter's month archive, the
        /// day, hour and minute offsets for the gas meter's archive.
        /// </summary>
        private int ReadArchive(byte[] data, int extra, out byte[] answer)
        {
            answer = null;

            var maskSize = extra == 0 ? PulsarAdapter.CHANNEL_MASK_SIZE : sizeof(uint);
            if (data.Length != maskSize + 2 + 2 * PulsarAdapter.DATE_TIME_SIZE)
                return ERROR_BAD_LENGTH;

            var channel = SingleChannel(data, maskSize);
            if (channel < 0)
                return ERROR_BAD_MASK;

            // A code that is no archive of periods is refused; an archive nothing has put in answers
            // its periods with no record (an old device refuses it).
            var type = PulsarAdapter.ArchiveTypeFromRaw(data[maskSize]);
            SortedDictionary<DateTime, byte[]> archive;
            if (type == null || !HasPeriods(type.Value))
                return ERROR_UNSUPPORTED_ARCHIVE;
            if (!archives.TryGetValue(Tuple.Create(channel, type.Value), out archive))
            {
                if (Kind == DeviceKind.Legacy)
                    return ERROR_UNSUPPORTED_ARCHIVE;
                archive = new SortedDictionary<DateTime, byte[]>();
            }

            var start = PulsarAdapter.DecodeDateTimeSafe(data, maskSize + 2);
            var end = PulsarAdapter.DecodeDateTimeSafe(data, maskSize + 2 + PulsarAdapter.DATE_TIME_SIZE);
            if (start == null || end == null || start > end)
                return ERROR_OUT_OF_RANGE;

            var size = archive.Count > 0 ? archive.Values.First().Length : CHANNEL_SIZE;
            var first = type.Value.Celling(start.Value);
            if (first > end)
                return ERROR_OUT_OF_RANGE;

            var result = new List<byte>(data.Take(maskSize));
            PulsarAdapter.EncodeDateTime(first, result);

            for (var period = first; period <= end && result.Count + size + extra <= PulsarAdapter.DATA_SIZE_MAXIMUM; period = type.Value.Increment(period))
            {
                // A month archive record made after a month mark belongs to the next mark.
                var from = extra == 1 ? type.Value.Decrement(period) : period;
                var next = extra == 1 ? period : type.Value.Increment(period);
                var record = archive.Where(r => r.Key == period || (r.Key > from && r.Key < next)).OrderBy(r => r.Key != period).Select(r => (KeyValuePair<DateTime, byte[]>?)r).FirstOrDefault();

                if (record == null)
                {
                    result.AddRange(Enumerable.Repeat((byte)0xFF, size + extra));
                    continue;
                }

                result.AddRange(record.Value.Value);
                var offset = record.Value.Key - period;

                if (extra == 1)
                    result.Add((byte)(record.Value.Key == period ? 0 : record.Value.Key.Day));
                else if (extra == 3)
                    result.AddRange(new[] { (byte)(offset.Days + 1), (byte)offset.Hours, (byte)offset.Minutes });
            }

            answer = result.ToArray();
            return 0;
        }

        /// <summary>
        /// Whether the type has periods: current values and the steps ArchiveTypeHelper has no
        /// rule for have none.
        /// </summary>
        private static bool HasPeriods(ArchiveType type)
        {
            try
            {
                type.GetParts();
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// Index of the one channel of the mask (4 or 8 bytes) at the start of the data, or -1.
        /// </summary>
        private static int SingleChannel(byte[] data, int maskSize)
        {
            var mask = maskSize == sizeof(uint) ? BitConverter.ToUInt32(data, 0) : BitConverter.ToUInt64(data, 0);
            if (mask == 0 || (mask & (mask - 1)) != 0)
                return -1;
            return PulsarAdapter.GetFirstSetBitIndex(mask);
        }

        private static byte[] EncodeVersion(VersionInfo version)
        {
            var raw = new byte[VersionInfo.BINARY_SIZE];
            BitConverter.GetBytes((ushort)version.Product).CopyTo(raw, 0);
            raw[2] = (byte)version.Hardware;
            raw[3] = (byte)(version.Modification >> 8);
            BitConverter.GetBytes((ushort)version.Software).CopyTo(raw, 4);
            raw[6] = (byte)version.Revision;
            raw[7] = (byte)version.Modification;
            return raw;
        }

        internal static byte[] Pad(byte[] data, int size)
        {
            var result = new byte[Math.Max(size, data.Length)];
            data.CopyTo(result, 0);
            return result;
        }
    }
}
