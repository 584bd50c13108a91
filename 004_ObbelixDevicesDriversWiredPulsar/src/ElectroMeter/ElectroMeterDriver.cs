/*
 * Электросчетчики "Пульсар"
*/

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Obbelix.Helpers;
using Obbelix.Connections;
using Obbelix.Devices;
using Obbelix.Protocols.Adapters;
using Obbelix.Protocols.Adapters.Generic.Pulsar;
using Obbelix.Protocols.Adapters.Devices;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter
{
	/// <summary>
	/// Driver for the Pulsar electricity meter built on PulsarIotDeviceDriver. Each Net* member
	/// maps either to one device parameter index or to a sequence of request and response
	/// transactions, so every getter and setter does device I/O when it is called. Two tariff
	/// schedule formats are handled: a legacy one staged through a temporary block by copy
	/// commands, and a DLMS one selected by switch commands. Both formats use the same parameters,
	/// 496 and 497.
	/// </summary>
	public class ElectroMeterDriver : PulsarIotDeviceDriver
	{
	    /// <summary>
	    /// Static channel descriptors whose indices are the archive channel numbers.
	    /// NetReadMonthArchive turns an index into a one-bit mask with 1u &lt;&lt; Index, so
	    /// indices must stay below 32. The layout is tariffs 0–11, totals 12–14, status 15, reverse
	    /// totals 16–18 and reverse per tariff 19–30.
	    /// </summary>
	    public static class Channels
	    {
	        /// <summary>
	        /// Energy channel whose raw unsigned 32-bit value holds hundredths of a unit.
	        /// </summary>
	        public sealed class TariffChannel : ChannelInfo<uint, double>
	        {
	            internal TariffChannel(int index) : base(index) { }
	            protected override double ConvertToValue(uint value)
	            {
	                // Example: raw 12345 reads as 123.45.
	                return value / 100d;
	            }
	            protected override uint ConvertFromValue(double value)
	            {
	                // The product is truncated toward zero, not rounded, so 1.999 is stored as
	                // 199. Negative values have no valid encoding.
	                return (uint)(value * 100);
	            }
	        }

	        /// <summary>
	        /// Three consecutive channels for one tariff: active energy at the base index, then
	        /// reactive Q1 at base + 1 and Q4 at base + 2.
	        /// </summary>
	        public sealed class TariffBlock
	        {
	            public readonly TariffChannel Active;
	            public readonly TariffChannel ReactiveQ1;
	            public readonly TariffChannel ReactiveQ4;

	            internal TariffBlock(int channelBase)
	            {
	                Active = new TariffChannel(channelBase);
	                ReactiveQ1 = new TariffChannel(channelBase + 1);
	                ReactiveQ4 = new TariffChannel(channelBase + 2);
	            }
	        }

            /// <summary>
            /// Per-tariff blocks where Tariff[i] starts at channel 3 * i. For example, Tariff[2]
            /// covers channels 6, 7 and 8.
            /// </summary>
            public readonly static TariffBlock[] Tariff = new TariffBlock[]
	        {
	            new TariffBlock(0),
	            new TariffBlock(3),
	            new TariffBlock(6),
	            new TariffBlock(9),
	        };
	       
            /// <summary>
            /// Totals over all tariffs take channels 12–14, right after the fourth tariff block,
            /// and channel 15 is left for Status.
            /// </summary>
            public readonly static TariffBlock TariffSumm = new TariffBlock(12);

            /// <summary>
            /// Three consecutive channels for reverse-direction energy. The constructor gives
            /// ReactiveQ2 the base + 1 index and ReactiveQ3 the base + 2 index, the opposite of the
            /// field declaration order.
            /// </summary>
            public sealed class ReverseBlock
	        {
	            public readonly TariffChannel Active;
	            public readonly TariffChannel ReactiveQ3;
	            public readonly TariffChannel ReactiveQ2;

                internal ReverseBlock(int channelBase)
	            {
	                Active = new TariffChannel(channelBase);
	                ReactiveQ2 = new TariffChannel(channelBase + 1);
	                ReactiveQ3 = new TariffChannel(channelBase + 2);
	            }
	        }

	        /// <summary>
	        /// Reverse totals take channels 16–18.
	        /// </summary>
	        public static ReverseBlock Reverse = new ReverseBlock(16);

            /// <summary>
            /// Per-tariff reverse blocks start at 19 and step by three, so the fourth block ends at
            /// channel 30, the highest index in use.
            /// </summary>
            public readonly static ReverseBlock[] TariffReverse = new ReverseBlock[]
	        {
	            new ReverseBlock(19),
                new ReverseBlock(22),
                new ReverseBlock(25),
                new ReverseBlock(28),
	        };

	        /// <summary>
	        /// Status channel at index 15; its raw value is passed through without scaling.
	        /// </summary>
	        public static readonly ChannelInfo<uint, uint> Status = new ChannelInfo<uint, uint>(15);
	    }

	    /// <summary>
	    /// Parameter index of the clock correction value, which NetTimeCorrection limits to
	    /// ±DATE_CORR_SECS_MAX.
	    /// </summary>
	    private const int DATE_CORR_PARAM_INDEX = 367;
	    private const int MENU_MASK_PARAM_INDEX = 512;
	    private const int MENU_DELAY_PARAM_INDEX = 516;

        /// <summary>
        /// Largest absolute correction, in either direction, that the NetTimeCorrection setter
        /// accepts.
        /// </summary>
        public const int DATE_CORR_SECS_MAX = 120;

        /// <summary>
        /// Parameter index shared by the legacy schedule copy commands and the DLMS schedule switch
        /// commands.
        /// </summary>
        private const int LEGACY_SWITCH_BLOCK_PARAM_INDEX = 496;
	    /// <summary>
	    /// Parameter index of the schedule transition date. NetLegacyTariffScheduleDateNext reads
	    /// and writes it in the legacy encoding, and NetDlmsScheduleDateNext in the DlmsDate
	    /// encoding.
	    /// </summary>
	    private const int LEGACY_DATE_NEXT_PARAM_INDEX = 497;
	    /// <summary>
	    /// Sentinel written to the legacy transition-date parameter to mean that no transition is
	    /// scheduled; the legacy getter maps it back to null.
	    /// </summary>
	    private readonly static DateTime LEGACY_NEXT_DATE_NULL_TIME = new DateTime(2099, 12, 31, 23, 0, 0);

	    /// <summary>
	    /// Legacy schedules are edited through a temporary block. Before a read, the current or
	    /// next schedule is copied into it; after a write, it is copied back. Each command is sent
	    /// to the device as its byte value.
	    /// </summary>
	    private enum LegacyTariffScheduleCopyCommand
	    {
	        CurrentToTemp = 0,
            NextToTemp = 1,
            TempToCurrent = 2,
            TempToNext = 3,
        }

	    /// <summary>
	    /// The public constructor supplies a fresh ElectroMeterAdapter; the protected internal one
	    /// lets derived drivers pass their own adapter.
	    /// </summary>
	    public ElectroMeterDriver() : this(new ElectroMeterAdapter()) { }
        
        protected internal ElectroMeterDriver(ElectroMeterAdapter adapter) : base(adapter) { }

	    /// <summary>
	    /// Messages from the base class take precedence. Only code 128 gets an extra message here,
	    /// and any other code the base does not know yields null.
	    /// </summary>
	    protected override string ErrorCodeToString(int code)
		{
			string result = base.ErrorCodeToString(code);
            if (result != null)
                return result;

            switch (code)
            {
                case 128: return "Блок тарифного расписания не заполнен";
            }
            return null;
        }

        /// <summary>
        /// An all-0xFF value, as checked by DataHelper.All, means no reset date and yields null.
        /// Any other value that DecodeDateTimeSafe cannot decode raises
        /// NetworkDeviceBadContentException instead of returning null.
        /// </summary>
        private static DateTime? TariffResetDateParse(byte[] data)
        {
            if (DataHelper.All(data, (byte)0xFF, 6, 0))
                return null;

            DateTime? result = PulsarAdapter.DecodeDateTimeSafe(data, 0);
            if (result == null)
                throw new NetworkDeviceBadContentException("Не корректное значение даты обнуления тарифа");

            return result;
        }

        public uint NetSerialNumber { get { return NetReadParameter<uint>(363); } }

		/// <summary>
		/// The raw value is a signed byte, so the result is a whole number from -128 to 127.
		/// </summary>
		public float NetMcuTemperature { get { return NetReadParameter<sbyte>(462); } }

		/// <summary>
		/// The raw unsigned 16-bit value is divided by 1000; for example, 3600 reads as 3.6.
		/// </summary>
		public float NetBatteryVoltage { get { return NetReadParameter<ushort>(468) / 1000f; } }

		public uint NetCurrentErrors { get { return NetReadParameter<uint>(365); } }

		public uint NetAccumulatedErrors
		{
			set { NetWriteParameter(366, value); }
			get { return NetReadParameter<uint>(366); }
		}

		/// <summary>
		/// The value travels as a signed byte. The setter rejects anything beyond ±120 before
		/// casting, so the cast never wraps.
		/// </summary>
		public int NetTimeCorrection
		{
            set
            {
                if (Math.Abs(value) > DATE_CORR_SECS_MAX)
                    throw new ArgumentOutOfRangeException("value");

                NetWriteParameter(DATE_CORR_PARAM_INDEX, (sbyte)value);
            }
			get { return NetReadParameter<sbyte>(DATE_CORR_PARAM_INDEX); }
		}

        /// <summary>
        /// Each tariff has its own parameter counted from 498, so tariffIndex 2 reads parameter
        /// 500. The index is not range checked here.
        /// </summary>
        public DateTime? NetTariffResetDate(int tariffIndex)
        {
            return TariffResetDateParse(NetReadParameter(498 + tariffIndex));
        }

		/// <summary>
		/// Modes 0–3 are written to parameter 460, while Frequency512 is stored separately as a
		/// flag in parameter 461.
		/// </summary>
		public enum OptoOutputMode
		{
			TelemetryActivePower = 0,
			VerifiactionActivePower,
			TelemetryReactivePower ,
			VerifiactionReactivePower,
			Frequency512
		}

		/// <summary>
		/// The flag in 461 overrides 460. The setter therefore clears the flag before writing a
		/// mode, and the getter reports Frequency512 whenever the flag is non-zero, whatever 460
		/// holds.
		/// </summary>
		public OptoOutputMode NetOptoOutputMode
		{
			set
			{
				if (value == OptoOutputMode.Frequency512)
				{
					// Only the flag is set, so parameter 460 keeps the previous mode.
					NetWriteParameter<byte>(461, 1);
				}
				else
				{
					NetWriteParameter<byte>(461, 0);
					NetWriteParameter<byte>(460, (byte)value);
				}
			}
			get
			{
				if (NetReadParameter<byte>(461) != 0) return OptoOutputMode.Frequency512;
				else return (OptoOutputMode)NetReadParameter<byte>(460);
			}
		}

		public short NetTempCorrectionCoef { get { return NetReadParameter<short>(463); } }

		public enum EepromCapacity
		{
			[Description("512k")]
            Kilobyte512 = 0,
            [Description("1m")]
            Megabyte1,
            [Description("4m")]
            Megabyte4,
		}

		/// <summary>
		/// The enum is written as its byte value and read back through
		/// NetworkDeviceDriver.ParseEnum.
		/// </summary>
		public EepromCapacity NetEepromCapacity
		{
			set { NetWriteParameter(372, (byte)value); }
			get { return NetworkDeviceDriver.ParseEnum<EepromCapacity>(NetReadParameter<byte>(372)); }
		}

		public byte NetMonthArchiveDay
		{
			set { NetWriteParameter(378, value); }
			get { return NetReadParameter<byte>(378); }
		}

        public ushort NetAccumTimeAveragePower
        {
            set { NetWriteParameter(474, value); }
            get { return NetReadParameter<ushort>(474); }
        }

        /// <summary>
        /// Stored as a raw archive type byte. A raw value that PulsarAdapter.ArchiveTypeFromRaw
        /// cannot map gives null and raises NetworkDeviceBadContentException.
        /// </summary>
        public ArchiveType NetIntervalArchiveType
        {
            set { NetWriteParameter(373, PulsarAdapter.ArchiveTypeToRaw(value)); }
            get
            {
                ArchiveType? result = PulsarAdapter.ArchiveTypeFromRaw(NetReadParameter<byte>(373));
                if (result == null)
                    throw new NetworkDeviceBadContentException("Не корректный тип архива");
                return result.Value;
            }
        }

		/// <summary>
		/// Write-only: the getter always throws NotSupportedException. The string is converted by
		/// ParameterDataFromString before it is written; NetDlmsHlsPassword works the same way at
		/// its own parameter.
		/// </summary>
		public string NetDlmsLlsPassword
		{
			set { NetWriteParameter(0x3001, ParameterDataFromString(value)); }
			get { throw new NotSupportedException(); }
		}

		public string NetDlmsHlsPassword
		{
			set { NetWriteParameter(0x3000, ParameterDataFromString(value)); }
			get { throw new NotSupportedException(); }
		}

		public ulong NetMenuAllowItemMask
		{
			set { NetWriteParameter(MENU_MASK_PARAM_INDEX, value); }
			get { return NetReadParameter<ulong>(MENU_MASK_PARAM_INDEX); }
		}

		public byte NetEditedMenuNumber
		{
			set { NetWriteParameter(513, value); }
			get { return NetReadParameter<byte>(513); }
		}

		/// <summary>
		/// Only 0–255 are accepted, so the value fits the byte stored on the device. Anything else
		/// throws before any I/O.
		/// </summary>
		public int NetMenuSwitchDelay
		{
			set
			{
				if ((0 > value) || (value > 255))
                    throw new ArgumentOutOfRangeException("value");

                NetWriteParameter(MENU_DELAY_PARAM_INDEX, (byte)value);
			}
			get { return NetReadParameter<byte>(MENU_DELAY_PARAM_INDEX); }
		}

		/// <summary>
		/// The device holds 16 bits here, widened to ulong on read.
		/// </summary>
		public ulong NetRelayCurrentState { get { return NetReadParameter<ushort>(396); } }

		public ulong NetRelayUnlockState { get { return NetReadParameter<ushort>(409); } }

		public double NetRelayCriteriaMaximumCurrent
		{
			// Amperes are stored in thousandths as an unsigned integer; fractions below one
			// thousandth are rounded and negative values have no valid encoding.
			set { NetWriteParameter<uint>(395, (uint)Math.Round(value * 1000)); }
			get { return NetReadParameter<uint>(395) / 1000.0; }
		}

		public byte NetRelayCriteriaMaximumDifferencedCurrent
		{
			set { NetWriteParameter(394, value); }
			get { return NetReadParameter<byte>(394); }
		}

		public ulong NetRelayEnabledState
		{
			set { NetWriteParameter<ulong>(397, value); }
			get { return NetReadParameter<ushort>(397); }
		}

		public double NetRelayCriteriaVoltage
		{
			// Volts are stored in hundredths within 16 bits, rounded, so values up to 655.35 fit.
			// Example: 230.5 is stored as 23050.
			set { NetWriteParameter<ushort>(398, (ushort)Math.Round(value * 100)); }
			get { return NetReadParameter<ushort>(398) / 100.0; }
		}

		/// <summary>
		/// Energy threshold stored in hundredths and rounded; for example, 150.25 is stored as
		/// 15025. The other three tariffs use the same encoding at parameters 405–407.
		/// </summary>
		public double NetRelayCriteriaActiveEnergyTariff1
		{
			set { NetWriteParameter<uint>(404, (uint)Math.Round(value * 100)); }
			get { return NetReadParameter<uint>(404) / 100.0; }
		}

		public double NetRelayCriteriaActiveEnergyTariff2
		{
			set { NetWriteParameter<uint>(405, (uint)Math.Round(value * 100)); }
            get { return NetReadParameter<uint>(405) / 100.0; }
		}

		public double NetRelayCriteriaActiveEnergyTariff3
		{
			set { NetWriteParameter<uint>(406, (uint)Math.Round(value * 100)); }
			get { return NetReadParameter<uint>(406) / 100.0; }
		}

		public double NetRelayCriteriaActiveEnergyTariff4
		{
			set { NetWriteParameter<uint>(407, (uint)Math.Round(value * 100)); }
			get { return NetReadParameter<uint>(407) / 100.0; }
		}

	    /// <summary>
	    /// Minimum and maximum ranges for normal and alert levels, packed on the device as four
	    /// unsigned 16-bit hundredths.
	    /// </summary>
	    public sealed class JournalSettingLimit
	    {
	        public sealed class Range
	        {
	            internal Range() { }
	            public float Minimum { get; set; }
	            public float Maximum { get; set; }
	        }

	        /// <summary>
	        /// Reads eight bytes in host byte order: Normal.Maximum, Normal.Minimum, Alert.Maximum,
	        /// then Alert.Minimum. For example, raw 23000 gives 230.0. A shorter array makes
	        /// BitConverter throw. The nested initializers fill the Range objects made by the
	        /// private constructor rather than replacing them.
	        /// </summary>
	        internal static JournalSettingLimit Deserialize(byte[] raw)
	        {
	            return new JournalSettingLimit
	            {
	                Normal =
	                {
	                    Maximum = BitConverter.ToUInt16(raw, 0) / 100f,
	                    Minimum = BitConverter.ToUInt16(raw, 2) / 100f,
	                },

	                Alert =
	                {
	                    Maximum = BitConverter.ToUInt16(raw, 4) / 100f,
	                    Minimum = BitConverter.ToUInt16(raw, 6) / 100f,
	                }
	            };
	        }

	        /// <summary>
	        /// Writes the fields in the same order Deserialize reads them. Multiplying by 100 and
	        /// casting truncates, so 229.999 becomes 22999, and values above 655.35 or below zero
	        /// do not fit in 16 unsigned bits.
	        /// </summary>
	        internal static byte[] Serialize(JournalSettingLimit limit)
	        {
	            List<byte> buffer = new List<byte>();
	            buffer.AddRange(BitConverter.GetBytes((ushort)(limit.Normal.Maximum * 100f)));
	            buffer.AddRange(BitConverter.GetBytes((ushort)(limit.Normal.Minimum * 100f)));
	            buffer.AddRange(BitConverter.GetBytes((ushort)(limit.Alert.Maximum * 100f)));
	            buffer.AddRange(BitConverter.GetBytes((ushort)(limit.Alert.Minimum * 100f)));
	            return buffer.ToArray();
	        }

	        /// <summary>
	        /// Both ranges must exist before Deserialize's nested object initializers assign into
	        /// them.
	        /// </summary>
	        private JournalSettingLimit()
	        {
	            Normal = new Range();
	            Alert = new Range();
	        }

	        public Range Normal { get; private set; }

	        public Range Alert { get; private set; }
	    }

	    /// <summary>
	    /// Voltage limits live at parameter 480 and frequency limits at 481, both in the
	    /// JournalSettingLimit byte layout.
	    /// </summary>
	    public JournalSettingLimit NetVoltageJournalLimit
	    {
	        get
	        {
	            return JournalSettingLimit.Deserialize(NetReadParameter(480));
	        }

	        set
	        {
	            NetWriteParameter(480, JournalSettingLimit.Serialize(value));
	        }
	    }

	    public JournalSettingLimit NetFrequencyJournalLimit
	    {
            get
            {
                return JournalSettingLimit.Deserialize(NetReadParameter(481));
            }

            set
            {
                NetWriteParameter(481, JournalSettingLimit.Serialize(value));
            }
	    }

	    /// <summary>
	    /// Stored as a signed 16-bit count of thousandths and truncated on write. For example, 0.5
	    /// is stored as 500 and -0.25 as -250.
	    /// </summary>
	    public double NetJournalPowerCoefficientLimit
	    {
	        get
	        {
	            return NetReadParameter<short>(484) / 1000d;
	        }

	        set
	        {
	            NetWriteParameter<short>(484, (short)(value * 1000d));
	        }
	    }

		/// <summary>
		/// The getter maps the raw byte back to the enum and rejects anything outside 0–3.
		/// NetLegacySchedule writes this command before reading each block and again after writing
		/// each block.
		/// </summary>
		private LegacyTariffScheduleCopyCommand NetLegacyTariffScheduleCopy
		{
			get
			{
			    switch (NetReadParameter<byte>(LEGACY_SWITCH_BLOCK_PARAM_INDEX))
			    {
			        case 0: return LegacyTariffScheduleCopyCommand.CurrentToTemp;
			        case 1: return LegacyTariffScheduleCopyCommand.NextToTemp;
			        case 2: return LegacyTariffScheduleCopyCommand.TempToCurrent;
			        case 3: return LegacyTariffScheduleCopyCommand.TempToNext;
			        default: throw new NetworkDeviceBadContentException("Получено не корректное значение команды копирования ТР");
			    }
			}
			set { NetWriteParameter(LEGACY_SWITCH_BLOCK_PARAM_INDEX, (byte)value); }
		}

		/// <summary>
		/// A date that cannot be decoded throws, and the 2099-12-31 23:00 sentinel maps to null. On
		/// write, null becomes the sentinel, and the date is checked by
		/// PulsarAdapter.ValidateDateTime before it is encoded.
		/// </summary>
		private DateTime? NetLegacyTariffScheduleDateNext
		{
			get
			{
			    DateTime? result = PulsarAdapter.DecodeDateTimeSafe(NetReadParameter(LEGACY_DATE_NEXT_PARAM_INDEX), 0);
			    if (result == null)
			        throw new NetworkDeviceBadContentException("Не корректная дата перехода");
			    if (result == LEGACY_NEXT_DATE_NULL_TIME)
			        result = null;
				return result;
			}
			set
			{
                DateTime dateTime = LEGACY_NEXT_DATE_NULL_TIME;
				if (value != null)
				    dateTime = value.Value;

                PulsarAdapter.ValidateDateTime(dateTime);
				List<byte> data = new List<byte>();
				PulsarAdapter.EncodeDateTime(dateTime, data);
				NetWriteParameter(LEGACY_DATE_NEXT_PARAM_INDEX, data.ToArray());
			}
		}

		/// <summary>
		/// Reads or writes the full legacy schedule one TariffBlockModel at a time, then handles
		/// the transition date shared by the whole schedule.
		/// </summary>
		public TariffScheduleModel NetLegacySchedule
        {
            get
            {
                TariffScheduleModel result = new TariffScheduleModel();
                
                // For each block the copy command is sent first, ahead of the special-date and
                // season reads for that block kind. Moving the reads before it would change which
                // schedule they see.
                foreach (TariffBlockModel block in result.Blocks)
                {
                    switch(block.Kind)
		            {
		                case TariffBlockKind.Active: NetLegacyTariffScheduleCopy = LegacyTariffScheduleCopyCommand.CurrentToTemp; break;
                        case TariffBlockKind.Passive: NetLegacyTariffScheduleCopy = LegacyTariffScheduleCopyCommand.NextToTemp; break;
                        default: throw new ArgumentOutOfRangeException();
		            }

                    // Only non-empty entries are applied. Month and Day are 1-based and become
                    // array indices by subtracting one.
                    IEnumerable<ElectroMeterAdapter.LegacySpecialDate> specialYear = Transaction<ElectroMeterAdapter.LegacyReadTariffSpecialDatesIncomingPacket>(new ElectroMeterAdapter.LegacyReadTariffSpecialDatesOutgoingPacket()).Dates.Where(d => !d.Empty);
                    foreach (ElectroMeterAdapter.LegacySpecialDate sDate in specialYear)
                        block.SpecialYear.Months[sDate.Month - 1].Days[sDate.Day - 1].Kind = (Model.Legacy.DayKind)sDate.Kind;

                    // Season end dates are read first because they decide which season blocks are
                    // requested.
                    ElectroMeterAdapter.LegacySeasonDate[] dates = Transaction<ElectroMeterAdapter.LegacyReadTariffSeasonDatesIncomingPacket>(new ElectroMeterAdapter.LegacyReadTariffSeasonDatesOutgoingPacket()).Dates;
                    List<ElectroMeterAdapter.LegacySeasonBlock> seasonBlocks = new List<ElectroMeterAdapter.LegacySeasonBlock>();
                    int i = 0;
                    // Season blocks are requested in batches covering up to five non-empty dates,
                    // with bit i of the mask set for non-empty date i; empty dates are skipped but
                    // still advance i. Example: dates 0, 1, 3, 4, 6 and 7 non-empty, with 2 and 5
                    // empty, give a first mask of 0x5B (dates 0–6) and a second of 0x80.
                    while(i < dates.Length)
                    {
                        int mask = 0;
                        int j = 0; for (; j < 5 && i < dates.Length; i++)
                        {
                            if (!dates[i].Empty)
                            {
                                mask |= 1 << i;
                                j++;
                            }
                        }

                        // An empty mask means no non-empty dates remain, which ends the requests.
                        if (mask == 0)
                            break;

                        seasonBlocks.AddRange(Transaction<ElectroMeterAdapter.LegacyReadTariffSeasonBlockIncomingPacket>(new ElectroMeterAdapter.LegacyReadTariffSeasonBlockOutgoingPacket((ushort)mask)).Seasons);
                    }

                    
                    // Each non-empty date becomes a season ending on that day. Its tariffs come
                    // from the season block whose Index equals the date's position; a season with
                    // no returned block keeps the model's default tariffs.
                    for (i = 0; i < dates.Length; i++)
                    {
                        ElectroMeterAdapter.LegacySeasonDate date = dates[i];
                        if (date.Empty)
                            continue;
                        SeasonDaysModel seasonDays = new SeasonDaysModel()
                        {
                            DayEnd = date.Day,
                            MonthEnd = date.Month,
                        };
                        block.Seasons.Add(seasonDays);

                        ElectroMeterAdapter.LegacySeasonBlock seasonBlock;
                        if ((seasonBlock = seasonBlocks.FirstOrDefault(s => s.Index == i)) != null)
                        {
                            for (int j = 0; j < seasonBlock.Days.Length; j++ )
                            {
                                SeasonDayModel dayModel = seasonDays.Days[j];
                                ElectroMeterAdapter.LegacySeasonBlock.Day day = seasonBlock.Days[j];
                                for (int k = 0; k < day.Times.Length; k++)
                                    dayModel.Times[k].Tariff = day.Times[k];
                            }
                        }
                    }
                    // SortSeasons reorders the block's seasons only after all of its dates have
                    // been added.
                    block.SortSeasons();
                }

                // The transition date is read once for the whole schedule, after both blocks.
                result.DateNext = NetLegacyTariffScheduleDateNext;

                return result;
            }
            // For each block the order is: special dates, season end dates, season tariff blocks
            // in batches, then the copy from the temporary block to current or next. The
            // transition date is written last. A null schedule throws before any I/O.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                foreach(TariffBlockModel block in value.Blocks)
                {
                    // Month comes from the parent month's Kind cast to int. d.Kind.Value throws
                    // InvalidOperationException if a used day has no kind.
                    Transaction<ElectroMeterAdapter.LegacyWriteTariffSpecialDatesIncomingPacket>(new ElectroMeterAdapter.LegacyWriteTariffSpecialDatesOutgoingPacket()
                    {
                        Dates = block.SpecialYear.UsedDays.Select(d => new ElectroMeterAdapter.LegacySpecialDate()
                        {
                            Day = d.Number,
                            Kind = (int)d.Kind.Value,
                            Month = (int)d.Parent.Kind,
                        }).ToArray(),
                    });
                    Transaction<ElectroMeterAdapter.LegacyWriteTariffSeasonDatesIncomingPacket>(new ElectroMeterAdapter.LegacyWriteTariffSeasonDatesOutgoingPacket()
                    {
                        Dates = block.Seasons.Select(s => new ElectroMeterAdapter.LegacySeasonDate()
                        {
                            Day = s.DayEnd,
                            Month = s.MonthEnd,
                        }).ToArray(),
                    });

                    // Seasons are sent in batches of up to five. Each LegacySeasonBlock is tagged
                    // with the season's position i in block.Seasons, so the reply mask can be
                    // matched against it.
                    for(int i = 0; i < block.Seasons.Count; )
                    {
                        List<ElectroMeterAdapter.LegacySeasonBlock> seasons = new List<ElectroMeterAdapter.LegacySeasonBlock>();

                        for (int j = 0; j < 5 && i < block.Seasons.Count; i++, j++)
                        {
                            SeasonDaysModel seasonDaysLocal = block.Seasons[i];
                            ElectroMeterAdapter.LegacySeasonBlock sBlock = new ElectroMeterAdapter.LegacySeasonBlock(i);

                            for (int k = 0; k < seasonDaysLocal.Days.Length; k++)
                            {
                                SeasonDayModel dayModel = seasonDaysLocal.Days[k];
                                ElectroMeterAdapter.LegacySeasonBlock.Day sDay = sBlock.Days[k];
                                for (int l = 0; l < sDay.Times.Length; l++)
                                    sDay.Times[l] = dayModel.Times[l].Tariff;
                            }

                            seasons.Add(sBlock);
                        }

                        if (seasons.Count <= 0) break;
                        uint mask = Transaction<ElectroMeterAdapter.LegacyWriteTariffSeasonBlockIncomingPacket>(new ElectroMeterAdapter.LegacyWriteTariffSeasonBlockOutgoingPacket()
                        {
                            Seasons = seasons.ToArray(),
                        }).Mask;

                        // The reply mask must contain exactly the bits of the seasons just sent:
                        // each bit is checked and cleared, and any bit left over is rejected too.
                        // For example, sending seasons 5–9 requires a mask of 0x3E0.
                        foreach (ElectroMeterAdapter.LegacySeasonBlock sBlock in seasons)
                        {
                            int mm = 1 << sBlock.Index;
                            if ((mask & mm) <= 0)
                                throw new NetworkDeviceBadContentException("Ответная маска при записи сезона не корректна");
                            mask &= ~((uint)mm);
                        }

                        if (mask > 0)
                            throw new NetworkDeviceBadContentException("Ответная маска при записи сезона не корректна");
                    }

		            // Only after all of the block's data has been sent is the temporary block
		            // copied into the current or next schedule.
		            switch(block.Kind)
		            {
		                case TariffBlockKind.Active: NetLegacyTariffScheduleCopy = LegacyTariffScheduleCopyCommand.TempToCurrent; break;
                        case TariffBlockKind.Passive: NetLegacyTariffScheduleCopy = LegacyTariffScheduleCopyCommand.TempToNext; break;
                        default: throw new ArgumentOutOfRangeException();
		            }
                }

                // A null DateNext is written as the legacy sentinel meaning no transition.
                NetLegacyTariffScheduleDateNext = value.DateNext;
            }
        }
        
        /// <summary>
        /// Commands written to the shared parameter 496. Primary and Next are written before the
        /// per-block DLMS reads, Next before the DLMS writes, and ActivateNext after an Active
        /// block is written.
        /// </summary>
        private enum DlmsScheduleSwitch
        {
            Primary = 0,
            Next = 1,
            ActivateNext = 2,
        }

        private void NetDlmsScheduleSwitch(DlmsScheduleSwitch command)
        {
            NetWriteParameter<byte>(LEGACY_SWITCH_BLOCK_PARAM_INDEX, (byte)command);
        }

        /// <summary>
        /// Reads and writes the transition date in DlmsDate encoding through parameter 497,
        /// starting at offset 0.
        /// </summary>
        private ElectroMeterAdapter.DlmsDate NetDlmsScheduleDateNext
        {
            get
            {
                int offset = 0;
                return ElectroMeterAdapter.DlmsDate.Decode(NetReadParameter(LEGACY_DATE_NEXT_PARAM_INDEX), ref offset);
            }
            set
            {
                List<byte> buff = new List<byte>();
                ElectroMeterAdapter.DlmsDate.Encode(value, buff);
                NetWriteParameter(LEGACY_DATE_NEXT_PARAM_INDEX, buff.ToArray());
            }
        }

        /// <summary>
        /// Field-by-field copy using plain enum casts with no range check; ToDlmsDate does the
        /// inverse conversion.
        /// </summary>
        internal static TariffDate ToTariffDate(ElectroMeterAdapter.DlmsDate date)
        {
            return new TariffDate()
            {
                Year = date.Year,
                Month = (TariffMonth)date.Month,
                DayOfWeek = (TariffDayOfWeek)date.DayOfWeek,
                DayOfMonth = (TariffDayOfMonth)date.DayOfMonth,
            };
        }
        
        internal static ElectroMeterAdapter.DlmsDate ToDlmsDate(TariffDate date)
        {
             return new ElectroMeterAdapter.DlmsDate()
            {
                Year = date.Year,
                Month = (int)date.Month,
                DayOfWeek = (int)date.DayOfWeek,
                DayOfMonth = (int)date.DayOfMonth,
            };
        }

	    /// <summary>
	    /// Special days belong to the whole schedule, while names, weeks, seasons, day profiles and
	    /// time zones are handled per block.
	    /// </summary>
	    public TariffSchedule NetDlmsSchedule
        {
            get
            {
                TariffSchedule scheduleModel = new TariffSchedule();

                // Special days are read once, before any block switch.
                ElectroMeterAdapter.DlmsReadTariffSpecialDaysIncomingPacket spFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffSpecialDaysIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffSpecialDaysOutgoingPacket());
                scheduleModel.SpecialDays.AddRange(spFrame.Days.Select(d => new TariffSepcialDay()
                {
                    DayId = d.DayId,
                    Date = ToTariffDate(d.Date),
                }));

                // The switch command must come before the block's reads, because it selects the
                // schedule those reads are taken from.
                foreach (TariffBlock block in scheduleModel.Blocks)
                {
                    switch (block.Kind)
                    {
                        case TariffBlockKind.Active: NetDlmsScheduleSwitch(DlmsScheduleSwitch.Primary); break;
                        case TariffBlockKind.Passive: NetDlmsScheduleSwitch(DlmsScheduleSwitch.Next); break;
                        default: throw new ArgumentOutOfRangeException();
                    }

                    ElectroMeterAdapter.DlmsReadTariffNameIncomingPacket nameFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffNameIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffNameOutgoingPacket());
                    block.Name = nameFrame.Name;

                    ElectroMeterAdapter.DlmsReadTariffWeeksIncomingPacket weekFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffWeeksIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffWeeksOutgoingPacket());
                    // The order of the week names sets the order in which the next packet's day-ID
                    // entries are matched to weeks.
                    block.Weeks.AddRange(weekFrame.Weeks.Select(name => new TariffWeek()
                    {
                        Name = name,
                    }));

                    // The day-ID table must have one entry per week read above. Each entry is
                    // copied into the week's existing DayId array, whose length must match
                    // exactly.
                    ElectroMeterAdapter.DlmsReadTariffDayIdWeeksIncomingPacket dwFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffDayIdWeeksIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffDayIdWeeksOutgoingPacket());
                    if (block.Weeks.Count != dwFrame.Weeks.Length)
                        throw new NetworkDeviceBadContentException("Количество недель не соответствует количеству недель в днях недели");
                    for (int i = 0; i < block.Weeks.Count; i++)
                    {
                        int[] src = dwFrame.Weeks[i].DayId;
                        int[] dst = block.Weeks[i].DayId;
                        int len = src.Length;
                        if (len != dst.Length)
                            throw new InvalidOperationException();

                        Array.Copy(src, dst, len);
                    }

                    // Seasons are created with their names and start dates only; their week names
                    // are filled in from the next packet.
                    ElectroMeterAdapter.DlmsReadTariffSeasonsIncomingPacket sFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffSeasonsIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffSeasonsOutgoingPacket());
                    block.Seasons.AddRange(sFrame.Seasons.Select(season => new TariffSeason()
                    {
                        Name = season.Name,
                        StartDate = ToTariffDate(season.Date),
                    }));

                    // Week names are matched to seasons by position; for example, the third week
                    // name goes to block.Seasons[2].
                    ElectroMeterAdapter.DlmsReadTariffSeasonWeeksIncomingPacket swFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffSeasonWeeksIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffSeasonWeeksOutgoingPacket());
                    if (block.Seasons.Count != swFrame.Weeks.Length)
                        throw new NetworkDeviceBadContentException("Количество недель сезонов не соответствует количеству сезонов");
                    for (int i = 0; i < block.Seasons.Count; i++)
                    {
                        block.Seasons[i].WeekName = swFrame.Weeks[i];
                    }

                    // A separate time-zone request is sent for every day ID. AddRange runs the
                    // Select at once, so these requests happen while this block is still selected.
                    // Tariffs arrive 1-based and are stored 0-based, so device tariff 1 becomes 0.
                    ElectroMeterAdapter.DlmsReadTariffDayIdIncomingPacket diFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffDayIdIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffDayIdOutgoingPacket());
                    block.Days.AddRange(diFrame.DayId.Select(id =>
                        {
                            TariffProfileDay pDay = new TariffProfileDay() { DayId = id };
                            ElectroMeterAdapter.DlmsReadTariffTimeZonesIncomingPacket tzFrame = Transaction<ElectroMeterAdapter.DlmsReadTariffTimeZonesIncomingPacket>(new ElectroMeterAdapter.DlmsReadTariffTimeZonesOutgoingPacket() { DayId = id });
                            pDay.TimeZones.AddRange(tzFrame.TimeZones.Select(z => new TariffProfileDay.TimeZone()
                            {
                                Hour = z.Hour,
                                Minute = z.Minute,
                                Tariff = z.Tariff - 1,
                            }));
                            return pDay;
                        }));

                }

                // A year of 0xFF or more leaves DateNext null. Years are offsets from 2000, so 25
                // gives 2025. A date that DateTime rejects is ignored and also leaves DateNext
                // null.
                ElectroMeterAdapter.DlmsDate dt = NetDlmsScheduleDateNext;
                if (dt.Year < 0xFF)
                {
                    try
                    {
                        scheduleModel.DateNext = new DateTime(dt.Year + 2000, dt.Month, dt.DayOfMonth);
                    }
                    catch { }
                }

                // The assembled schedule is validated as a whole; a corrupt result throws instead
                // of being returned.
                if (TariffScheduleHelper.CheckCorruption(scheduleModel))
                    throw new NetworkDeviceBadContentException("Тарифное расписание имеет не корректную структуру");

                return scheduleModel;
            }
            set
            {
                // Устанавливаем список специальных дней.
                ElectroMeterAdapter.DlmsWriteTariffSpecialDaysOutgoingPacket wsdFrame = new ElectroMeterAdapter.DlmsWriteTariffSpecialDaysOutgoingPacket()
                {
                    Days = value.SpecialDays.Select(day => new ElectroMeterAdapter.DlmsSpecialDay()
                    {
                        DayId = day.DayId,
                        Date = ToDlmsDate(day.Date),
                    }).ToArray(),
                };
                Transaction<ElectroMeterAdapter.DlmsWriteTariffSpecialDaysIncomingPacket>(wsdFrame);

                // Устанавливаем тариф но действующим на текущий момент.
                // Чтобы можно было составлять тарифы с датами отличными от текущих. В следующем цикле переключаемся обратно.
                NetDlmsScheduleSwitch(DlmsScheduleSwitch.Next);

                foreach (TariffBlock block in value.Blocks)
                {
                    // Записываем имя тарифа
                    Transaction<ElectroMeterAdapter.DlmsWriteTariffNameIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffNameOutgoingPacket()
                    {
                        Name = block.Name,
                    });

                    // Записываем именя недель
                    Transaction<ElectroMeterAdapter.DlmsWriteTariffWeeksIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffWeeksOutgoingPacket()
                    {
                        Weeks = block.Weeks.Select(week => week.Name).ToArray(),
                    });

                    // Записываем список Id дней каждой недели
                    Transaction<ElectroMeterAdapter.DlmsWriteTariffDayIdWeeksIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffDayIdWeeksOutgoingPacket()
                    {
                        Weeks = block.Weeks.Select(week => new ElectroMeterAdapter.DlmsWeek()
                        {
                            DayId = week.DayId,
                        }).ToArray(),
                    });

                    // Записываем список сезонов
                    Transaction<ElectroMeterAdapter.DlmsWriteTariffSeasonsIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffSeasonsOutgoingPacket()
                    {
                        Seasons = block.Seasons.Select(season => new ElectroMeterAdapter.DlmsSeason()
                        {
                            Name = season.Name,
                            Date = ToDlmsDate(season.StartDate),
                        }).ToArray(),
                    });

                    // Записываем список недель сезонов
                    Transaction<ElectroMeterAdapter.DlmsWriteTariffSeasonWeeksIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffSeasonWeeksOutgoingPacket()
                    {
                        Weeks = block.Seasons.Select(season => season.WeekName).ToArray(),
                    });

                    // Записываем список Id каждого дня
                    Transaction<ElectroMeterAdapter.DlmsWriteTariffDayIdIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffDayIdOutgoingPacket()
                    {
                        DayId = block.Days.Select(day => day.DayId).ToArray(),
                    });

                    // Записываем время переключения тарифа на каждый день
                    foreach (TariffProfileDay day in block.Days)
                    {
                        // One transaction is sent per profile day. Tariffs go back to 1-based, so
                        // model tariff 0 is sent as 1, mirroring the getter's subtraction.
                        Transaction<ElectroMeterAdapter.DlmsWriteTariffTimeZonesIncomingPacket>(new ElectroMeterAdapter.DlmsWriteTariffTimeZonesOutgoingPacket()
                        {
                            DayId = day.DayId,
                            TimeZones = day.TimeZones.Select(zone => new ElectroMeterAdapter.DlmsTimeZone()
                            {
                                Hour = zone.Hour,
                                Minute = zone.Minute,
                                Tariff = zone.Tariff + 1,
                            }).ToArray(),
                        });
                    }

                    // Устанавливаем новый тариф как текущий
                    switch (block.Kind)
                    {
                        // Only an Active block sends ActivateNext; a Passive block adds no command
                        // after its data.
                        case TariffBlockKind.Active: NetDlmsScheduleSwitch(DlmsScheduleSwitch.ActivateNext); break;
                        case TariffBlockKind.Passive: break;
                        default: throw new ArgumentOutOfRangeException();
                    }
                }

                // Устанавливаем дату перехода тарифа
                {
                    // The all-0xFF date written for null is the same value the getter treats as no
                    // transition.
                    ElectroMeterAdapter.DlmsDate dt = new ElectroMeterAdapter.DlmsDate();
                    if (value.DateNext == null)
                    {
                        dt.Year = 0xFF;
                        dt.Month = 0xFF;
                        dt.DayOfWeek = 0xFF;
                        dt.DayOfMonth = 0xFF;
                    }
                    else
                    {
                        DateTime vdt = value.DateNext.Value;
                        // Example: a transition date of 15 March 2025, a Saturday, is written as
                        // year 25, month 3, day of month 15 and day of week 6, because the day of
                        // week counts as TariffDayOfWeek does, Monday 1 to Sunday 7.
                        dt.Year = vdt.Year - 2000;
                        dt.Month = vdt.Month;
                        dt.DayOfWeek = ((int)vdt.DayOfWeek + 6) % 7 + 1;
                        dt.DayOfMonth = vdt.Day;
                    }

                    NetDlmsScheduleDateNext = dt;
                }
            }
        }

	    /// <summary>
	    /// A single request returns up to count records of the given event type, starting at
	    /// offset.
	    /// </summary>
	    public ElectroMeterAdapter.JournalRecord[] NetReadEventJournal(int eventType, int offset = 0, int count = 1)
		{
            return Transaction<ElectroMeterAdapter.ReadJournalIncomingPacket>(new ElectroMeterAdapter.ReadJournalOutgoingPacket(eventType, offset, count)).Records;
		}

		/// <summary>
		/// Negative types throw. The type is then cast to a byte, so only 0–255 are distinct.
		/// </summary>
		public void NetClearEventJournal(int eventType)
		{
			if (eventType < 0)
                throw new ArgumentOutOfRangeException("eventType");
			NetWriteParameter(523, (byte)eventType);
		}

	    /// <summary>
	    /// Returns one (date, value) pair per month: null padding for months before the device's
	    /// first record, then one pair per returned record, with null for empty records.
	    /// </summary>
	    public IList<Tuple<DateTime, object>> NetReadMonthArchive(ChannelInfo channelInfo, DateTime startDateTime, DateTime endDateTime)
        {
            // Both bounds are rounded up by ArchiveTypeHelper.Celling, so the range check and the
            // padding loop below work in whole month steps.
            startDateTime = ArchiveTypeHelper.Celling(ArchiveType.Month, startDateTime);
            endDateTime = ArchiveTypeHelper.Celling(ArchiveType.Month, endDateTime);
            // Mask with one bit per channel; for example, channel index 3 gives 0x8. The reply
            // must echo it exactly.
            uint channelMask = 1u << channelInfo.Index;

            ElectroMeterAdapter.ReadMonthArchiveIncomingPacket frame = Transaction<ElectroMeterAdapter.ReadMonthArchiveIncomingPacket>(new ElectroMeterAdapter.ReadMonthArchiveOutgoingPacket(channelMask, startDateTime, endDateTime));
            if (channelMask != frame.ChannelMask)
                throw new NetworkDeviceBadContentException("Полученная маска каналов не соответствует запрашиваемой!");
            // The device may start later than requested, but its start must lie within the
            // requested range.
            DateTime dt = frame.StartDateTime;
            if (dt < startDateTime || dt > endDateTime)
                throw new NetworkDeviceBadContentException("Полученная дата начала показаний не корректна!");

            List<Tuple<DateTime, object>> result = new List<Tuple<DateTime, object>>();
            // Each month step before the device's first record adds a null entry.
            for (; startDateTime < dt; startDateTime = ArchiveTypeHelper.Increment(ArchiveType.Month, startDateTime))
                result.Add(new Tuple<DateTime, object>(startDateTime, null));

            foreach(ElectroMeterAdapter.ReadMonthArchiveIncomingPacket.Value values in frame.Values)
            {
                DateTime dateTime = dt;
                // A day of 0 or 255 stamps the value at the current month position dt. Any other
                // day stamps it Day − 1 days after the position one month earlier, so Day 1 lands
                // exactly on that earlier position.
                switch (values.Day)
                {
                    case 0:
                    case 255:
                        break;
                    default:
                        dateTime = ArchiveTypeHelper.Decrement(ArchiveType.Month, dateTime);
                        dateTime = dateTime.AddDays(values.Day - 1);
                        break;
                }
                // dt advances one month per record, whether or not a day was given.
                dt = ArchiveTypeHelper.Increment(ArchiveType.Month, dt);

                byte[] vals = values.Data;
                // A record that PulsarAdapter.IsEmptyValue judges empty across its full length
                // becomes null; otherwise the channel converts the raw bytes.
                result.Add(new Tuple<DateTime, object>(dateTime, PulsarAdapter.IsEmptyValue(vals, vals.Length, 0) ? null : channelInfo.ConvertFromRaw(vals, 0)));
            }

            return result;
        }
        
        public enum EnergyRegistrationType
        {
            [Description("Потребленная энергия")]
			ConsumedEnergy,
            [Description("Потребленная и выданная энергия")]
			Bidirectional,
            [Description("Потребленная и выданная энергия")]
			DualDirection = Bidirectional,
        }

		/// <summary>
		/// Stored as a byte. DualDirection has the same value as Bidirectional, so both write the
		/// same byte.
		/// </summary>
		public EnergyRegistrationType NetEnergyRegistrationType
		{
			set { NetWriteParameter(374, (byte)value); }
			get { return NetworkDeviceDriver.ParseEnum<EnergyRegistrationType>(NetReadParameter<byte>(374)); }
		}

        /// <summary>
        /// The setter passes an int of 1 or 0, while the getter reads the parameter as bool.
        /// </summary>
        public bool NetSwitchingCustomerByUnlockButton
        {
            set { NetWriteParameter(408, value ? 1 : 0); }
            get { return NetReadParameter<bool>(408); }
        }

        /// <summary>
        /// Any non-zero byte reads as enabled.
        /// </summary>
        public bool NetDaylightSwitchEnable
        {
            set { NetWriteParameter(375, value ? 1 : 0); }
            get { return NetReadParameter<byte>(375) != 0; }
        }

        /// <summary>
        /// Cast to a byte on write, so only 0–255 survive a write and read back unchanged.
        /// </summary>
        public int NetDaylightSummerTimeShift
        {
            set { NetWriteParameter<byte>(376, (byte)value); }
            get { return NetReadParameter<byte>(376); }
        }

        /// <summary>
        /// Signed 16-bit on the device, so values outside −32768..32767 wrap on write.
        /// </summary>
        public int NetDaylightTimezone
        {
            set { NetWriteParameter<short>(377, (short)value); }
            get { return NetReadParameter<short>(377); }
        }

        /// <summary>
        /// Returns one value per archive step from startDateTime on: null padding up to the
        /// device's start, then one entry per Size-byte chunk of the reply.
        /// </summary>
        public IList<double?> NetReadPowerProfile(ChannelInfo channelInfo, ArchiveType archiveType, DateTime startDateTime, DateTime endDateTime)
        {
            ElectroMeterAdapter.ReadPowerProfileIncomingPacket frame = Transaction<ElectroMeterAdapter.ReadPowerProfileIncomingPacket>(new ElectroMeterAdapter.ReadPowerProfileOutgoingPacket(channelInfo.Index, archiveType, startDateTime, endDateTime));
            if (channelInfo.Index != frame.ChannelIndex)
                throw new NetworkDeviceBadContentException("Полученная маска каналов не соответствует запрашиваемой!");
            // The reply's start must already be aligned to the archive step, meaning Floor leaves
            // it unchanged, and must lie within the requested range.
            DateTime dt = ArchiveTypeHelper.Floor(archiveType, frame.StartDateTime);
            if ((dt != frame.StartDateTime) || (dt < startDateTime) || (dt > endDateTime))
                throw new NetworkDeviceBadContentException("Полученная дата начала показаний не корректна!");

            List<double?> result = new List<double?>();
            // Each step between the requested start and the device's start adds a null entry.
            for (; startDateTime < dt; startDateTime = ArchiveTypeHelper.Increment(archiveType, startDateTime))
                result.Add(null);

            byte[] values = frame.Values;
            int size = channelInfo.Size;
            // Values are read in Size-byte chunks, and a trailing chunk shorter than Size throws.
            // For example, 10 bytes with Size 4 fail at the third chunk.
            for(int i = 0; i < values.Length;)
            {
                if (values.Length - i < size)
                    throw new NetworkDeviceBadContentException("Не верный размер полученных данных!");
                if (PulsarAdapter.IsEmptyValue(values, size, i))
                    result.Add(null);
                else
                    result.Add((double)channelInfo.ConvertFromRaw(values, i));

                i += size;
            }
            return result;
        }
	}
}
