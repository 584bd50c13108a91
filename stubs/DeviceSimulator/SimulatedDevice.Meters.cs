// Stand-in for real hardware: this file stands in for what only some devices answer — the
// electricity meter (legacy and DLMS tariff schedules, its journal, month archive and power
// profile) and the gas meter (its archive read) — as ElectroMeterAdapter and GasMeterAdapter of
// 007 send and expect it.

using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Stubs.DeviceSimulator
{
    partial class SimulatedDevice
    {
        /// <summary>Electricity meter: the tariff copy command (legacy) or schedule switch (DLMS).</summary>
        public const int PARAMETER_TARIFF_SWITCH = 496;

        private const int LEGACY_SEASONS = 12;
        private const int LEGACY_SEASON_BLOCK_SIZE = 48;
        private const int JOURNAL_RECORD_SIZE = 16;

        /// <summary>
        /// A legacy tariff schedule: 12 season end dates, 32 special dates and 12 season blocks.
        /// </summary>
        public sealed class LegacyTariffArea
        {
            public byte[] SeasonDates = new byte[2 * LEGACY_SEASONS];
            public byte[] SpecialDates = new byte[2 * 32];
            public byte[][] SeasonBlocks = Enumerable.Range(0, LEGACY_SEASONS).Select(i => new byte[LEGACY_SEASON_BLOCK_SIZE]).ToArray();

            public LegacyTariffArea Clone()
            {
                return new LegacyTariffArea
                {
                    SeasonDates = SeasonDates.ToArray(),
                    SpecialDates = SpecialDates.ToArray(),
                    SeasonBlocks = SeasonBlocks.Select(b => b.ToArray()).ToArray(),
                };
            }
        }

        /// <summary>The schedule the legacy tariff functions read and write.</summary>
        public LegacyTariffArea LegacyTemp { get; private set; } = new LegacyTariffArea();
        public LegacyTariffArea LegacyCurrent { get; private set; } = new LegacyTariffArea();
        public LegacyTariffArea LegacyNext { get; private set; } = new LegacyTariffArea();

        /// <summary>
        /// DLMS schedules, primary (0) and next (1): the data of each write function by its code;
        /// the time zones by code and day id.
        /// </summary>
        public Dictionary<int, byte[]>[] DlmsSchedules { get; } = { new Dictionary<int, byte[]>(), new Dictionary<int, byte[]>() };

        /// <summary>DLMS special days, one list for both schedules.</summary>
        public byte[] DlmsSpecialDays { get; set; } = new byte[0];

        public int DlmsSelected { get; private set; }

        /// <summary>Electricity meter journals (16-byte records) by journal type.</summary>
        public Dictionary<int, List<byte[]>> MeterJournals { get; } = new Dictionary<int, List<byte[]>>();

        private void OnParameterWritten(int index, byte[] value)
        {
            if (Kind != DeviceKind.ElectroMeter || index != PARAMETER_TARIFF_SWITCH)
                return;

            // The same parameter serves the legacy copy command and the DLMS switch; each
            // schedule kind keeps its own state, so both readings are applied.
            switch (value[0])
            {
                case 0:
                    LegacyTemp = LegacyCurrent.Clone();
                    DlmsSelected = 0;
                    break;
                case 1:
                    LegacyTemp = LegacyNext.Clone();
                    DlmsSelected = 1;
                    break;
                case 2:
                    LegacyCurrent = LegacyTemp.Clone();
                    DlmsSchedules[0] = new Dictionary<int, byte[]>(DlmsSchedules[1]);
                    DlmsSelected = 1;
                    break;
                case 3:
                    LegacyNext = LegacyTemp.Clone();
                    break;
            }
        }

        /// <summary>
        /// Functions of one kind of device; error 1 for the rest.
        /// </summary>
        private int HandleDevice(int function, byte[] data, out byte[] answer)
        {
            answer = new byte[0];

            if (Kind == DeviceKind.GasMeter && function == 0xF4)
                return ReadArchive(data, 3, out answer);

            if (Kind != DeviceKind.ElectroMeter)
                return ERROR_UNSUPPORTED_FUNCTION;

            switch (function)
            {
                case 0xF4:
                    return ReadArchive(data, 1, out answer);
                case 0xF5:
                    return ReadArchive(data, 0, out answer);
                case 0x88:
                    return ReadMeterJournal(data, out answer);
                case 0x82:
                case 0x83:
                    return SeasonBlocks(function == 0x83, data, out answer);
                case 0x84:
                case 0x85:
                    return Exchange(ref LegacyTemp.SeasonDates, function, data, out answer);
                case 0x86:
                case 0x87:
                    return Exchange(ref LegacyTemp.SpecialDates, function, data, out answer);
            }

            if (function >= 0x90 && function <= 0x9F)
                return Dlms(function, data, out answer);

            return ERROR_UNSUPPORTED_FUNCTION;
        }

        /// <summary>
        /// Even code: read the whole block; odd code: write it (the same size).
        /// </summary>
        private static int Exchange(ref byte[] block, int function, byte[] data, out byte[] answer)
        {
            answer = new byte[0];

            if (function % 2 == 0)
            {
                if (data.Length != 0)
                    return ERROR_BAD_LENGTH;
                answer = block.ToArray();
                return 0;
            }

            if (data.Length != block.Length)
                return ERROR_BAD_LENGTH;
            block = data;
            return 0;
        }

        /// <summary>
        /// 0x82: mask u16 → mask + 48 bytes per set bit; 0x83: mask + blocks → mask.
        /// </summary>
        private int SeasonBlocks(bool write, byte[] data, out byte[] answer)
        {
            answer = new byte[0];

            if (data.Length < 2)
                return ERROR_BAD_LENGTH;

            var mask = BitConverter.ToUInt16(data, 0);
            if (mask >> LEGACY_SEASONS != 0)
                return ERROR_BAD_MASK;

            var seasons = Enumerable.Range(0, LEGACY_SEASONS).Where(i => (mask & (1 << i)) != 0).ToArray();
            var result = new List<byte>(data.Take(2));

            if (write)
            {
                if (data.Length != 2 + seasons.Length * LEGACY_SEASON_BLOCK_SIZE)
                    return ERROR_BAD_LENGTH;
                for (var i = 0; i < seasons.Length; i++)
                    LegacyTemp.SeasonBlocks[seasons[i]] = data.Skip(2 + i * LEGACY_SEASON_BLOCK_SIZE).Take(LEGACY_SEASON_BLOCK_SIZE).ToArray();
            }
            else
            {
                if (data.Length != 2)
                    return ERROR_BAD_LENGTH;
                if (2 + seasons.Length * LEGACY_SEASON_BLOCK_SIZE > Obbelix.Protocols.Adapters.Generic.Pulsar.PulsarAdapter.DATA_SIZE_MAXIMUM)
                    return ERROR_DATA_LIMIT;
                foreach (var season in seasons)
                    result.AddRange(LegacyTemp.SeasonBlocks[season]);
            }

            answer = result.ToArray();
            return 0;
        }

        /// <summary>
        /// 0x90–0x9F: even = read, odd = write; the read answers what the write sent. 0x90/0x91
        /// carry the day id first; 0x94/0x95 (special days) are shared by both schedules.
        /// </summary>
        private int Dlms(int function, byte[] data, out byte[] answer)
        {
            answer = new byte[0];
            var write = function % 2 == 1;
            var key = write ? function : function + 1;

            if (key == 0x91)
            {
                if (data.Length < 1)
                    return ERROR_BAD_LENGTH;
                key = key << 8 | data[0];
                data = data.Skip(1).ToArray();
            }
            else if (!write && data.Length != 0)
                return ERROR_BAD_LENGTH;

            if (key == 0x95)
            {
                if (write)
                    DlmsSpecialDays = data;
                else
                    answer = DlmsSpecialDays.ToArray();
                return 0;
            }

            var schedule = DlmsSchedules[DlmsSelected];
            byte[] stored;

            if (write)
                schedule[key] = data;
            else if (schedule.TryGetValue(key, out stored))
                answer = stored.ToArray();

            return 0;
        }

        /// <summary>
        /// 0x88: type u16, offset u16, count u16 → 16-byte records.
        /// </summary>
        private int ReadMeterJournal(byte[] data, out byte[] answer)
        {
            answer = new byte[0];

            if (data.Length != 6)
                return ERROR_BAD_LENGTH;

            var count = BitConverter.ToUInt16(data, 4);
            if (count < 1 || count * JOURNAL_RECORD_SIZE > Obbelix.Protocols.Adapters.Generic.Pulsar.PulsarAdapter.DATA_SIZE_MAXIMUM)
                return ERROR_DATA_LIMIT;

            List<byte[]> journal;
            if (MeterJournals.TryGetValue(BitConverter.ToUInt16(data, 0), out journal))
                answer = journal.Skip(BitConverter.ToUInt16(data, 2)).Take(count).SelectMany(r => r).ToArray();

            return 0;
        }
    }
}
