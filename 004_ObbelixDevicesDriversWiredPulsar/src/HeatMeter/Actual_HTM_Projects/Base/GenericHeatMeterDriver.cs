/*
 * Maps a heat meter's numbered device registers onto typed .NET properties: each scalar property
 * calls the driver's NetReadParameter or NetWriteParameter with a fixed register number on every
 * get or set. Related registers are grouped in nested helper classes, which receive the driver in
 * their constructor and are created once by the driver's constructor. ArchivingDepthInfo and
 * EnergyAccountingParameters unpack bit fields from a single register and keep it after the first
 * read. PulseCablesParameters builds one object per pulse cable, each addressing a block of
 * registers from its own base number. Channels holds static archive channel descriptors keyed by
 * channel number.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Actual_HTM_Projects.Base
{
    public class GenericHeatMeterDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// The helpers are created once and the properties holding them are get-only, so the
        /// register values cached inside them last as long as this driver instance.
        /// </summary>
        public GenericHeatMeterDriver()
        {
            NetArchivingDepthInfo = new ArchivingDepthInfo(this);
            NetPusleCablesParameters = new PulseCablesParameters(this);
            NetEnergyAccountingParameters = new EnergyAccountingParameters(this);
        }

        public uint NetSerialNumber => NetReadParameter<uint>(3);

        /// <summary>
        /// Registers 10, 7 and 8 are read and written as 32-bit unsigned values; nothing is kept
        /// locally, so each get or set calls the driver again.
        /// </summary>
        public uint NetWorkingDuration { get => NetReadParameter<uint>(10); set => NetWriteParameter(10, value); }

        public uint NetWorkingWithErrorsDuration { get => NetReadParameter<uint>(7); set => NetWriteParameter(7, value); }

        public uint NetWorkingWithErrorsMask { get => NetReadParameter<uint>(8); set => NetWriteParameter(8, value); }

        public ushort NetBatteryVoltage => NetReadParameter<ushort>(64);

        public uint NetArchiveChannelsMask { get => NetReadParameter<uint>(129); set => NetWriteParameter(129, value); }

        public ArchivingDepthInfo NetArchivingDepthInfo { get; }

        public PulseCablesParameters NetPusleCablesParameters { get; }

        public byte NetMBusNetworkAddress { get => NetReadParameter<byte>(224); set => NetWriteParameter(224, value); }

        /// <summary>
        /// The register byte is cast straight to the enum, so a byte other than the three declared
        /// codes gives an unnamed enum value, not Unknown; the setter writes the member's byte code
        /// back.
        /// </summary>
        public UartConfigurations NetUartConfig { get => (UartConfigurations)NetReadParameter<byte>(240); set => NetWriteParameter(240, (byte)value); }

        public float NetConsumption => NetReadParameter<float>(256);

        public float NetMinimumConsumption => NetReadParameter<float>(259);

        public float NetMaximumConsumption => NetReadParameter<float>(260);

        public float NetFlowSensitivity => NetReadParameter<float>(261);

        /// <summary>
        /// True only when register 299 holds exactly 1; any other byte, such as 2 or 255, reads as
        /// false.
        /// </summary>
        public bool NetIsReturnFlowAccounting => NetReadParameter<byte>(299) == 1;

        public float NetTemperatureDifference => NetReadParameter<float>(304);

        public short NetMicrocontrollerTemperature => NetReadParameter<short>(305);

        public float NetMinimumTemperatureDifferenceForDirection => NetReadParameter<float>(312);

        public float NetMinimumTemperatureDifferenceForEnergy => NetReadParameter<float>(313);

        /// <summary>
        /// Register 314 is a bit field, with bit 0 for the input thermometer and bit 1 for the
        /// output one. Each property reads the register separately, so checking both takes two
        /// reads. A value of 3 makes both true; a value of 2 makes only the output one true.
        /// </summary>
        public bool NetInputThermometerIsVirtual => (NetReadParameter<byte>(314) & 1) == 1;

        public bool NetOutputThermometerIsVirtual => (NetReadParameter<byte>(314) & 2) == 2;

        public float NetVirtualTemperature => NetReadParameter<float>(315);

        public float NetPower => NetReadParameter<float>(368);

        public EnergyAccountingParameters NetEnergyAccountingParameters { get; }

        /// <summary>
        /// The setter ignores the assigned value and always writes 0 to register 1024; the setters
        /// for 1025 and 1027 do the same.
        /// </summary>
        public uint NetBroadbandMarkersTransmittedCount { get => NetReadParameter<uint>(1024); set => NetWriteParameter(1024, 0); }

        public uint NetNarrowbandOrLoraMarkersTransmittedCount { get => NetReadParameter<uint>(1025); set => NetWriteParameter(1025, 0); }

        public short NetLastPackageRSSI => NetReadParameter<short>(1026);

        public byte NetRfModuleLastError { get => NetReadParameter<byte>(1027); set => NetWriteParameter(1027, 0); }


        /// <summary>
        /// Channel 1 is not declared here; GenericHouseHeatMeterDriver.Channels adds it along with
        /// channels 12 to 20.
        /// </summary>
        public class Channels
        {
            public Channels()
            {
            }
            public static readonly ChannelInfo InputPipeVolumeChannelInfo = new ChannelInfo<float>(0);
            public static readonly ChannelInfo InputTemperatureChannelInfo = new ChannelInfo<float>(2);
            public static readonly ChannelInfo OutputTemperatureChannelInfo = new ChannelInfo<float>(3);
            public static readonly ChannelInfo EnergyHeatChannelInfo = new ChannelInfo<float>(4);
            public static readonly ChannelInfo EnergyColdChannelInfo = new ChannelInfo<float>(5);
            public static readonly ChannelInfo DurationNormalOperationChannelInfo = new ChannelInfo<uint>(6);
            public static readonly ChannelInfo ErrorFlagsChannelInfo = new ChannelInfo<uint>(7);

            public class PulseInputs
            {
                public static readonly ChannelInfo Input1 = new ChannelInfo<float>(8);
                public static readonly ChannelInfo Input2 = new ChannelInfo<float>(9);
                public static readonly ChannelInfo Input3 = new ChannelInfo<float>(10);
                public static readonly ChannelInfo Input4 = new ChannelInfo<float>(11);
            }
        }

        /// <summary>
        /// Unpacks four 16-bit depths from the single 64-bit register 130. The register is read on
        /// first access and kept in mask. Every later read returns that stored value for the life
        /// of this object, even if the device value changes.
        /// </summary>
        public class ArchivingDepthInfo
        {
            protected const ushort PARAM_ADDRESS = 130;
            protected readonly GenericHeatMeterDriver heatMeterDriver;
            protected ulong? mask = null;

            public ArchivingDepthInfo(GenericHeatMeterDriver driver)
            {
                this.heatMeterDriver = driver;
            }

            /// <summary>
            /// Each depth is a 16-bit slice: hourly is bits 0–15, daily 16–31, monthly 32–47 and
            /// event log 48–63. A mask of 0x00100024005A0F00 gives hourly 3840, daily 90, monthly
            /// 36 and event log 16.
            /// </summary>
            public ushort HourlyArchiveDepth { get => (ushort)GetMask(); }

            public ushort DailyArchiveDepth { get => (ushort)(GetMask() >> 16); }

            public ushort MonthlyArchiveDepth { get => (ushort)(GetMask() >> 32); }

            public ushort EventLogDepth { get => (ushort)(GetMask() >> 48); }

            /// <summary>
            /// The null-coalescing assignment stores the first value read in mask, so the device is
            /// queried only while mask is null. The method is virtual so the house subclass can
            /// force a fresh read.
            /// </summary>
            protected virtual ulong GetMask()
            {
                return (ulong)(mask ?? (mask = heatMeterDriver.NetReadParameter<ulong>(PARAM_ADDRESS)));
            }
        }

        /// <summary>
        /// Builds the cable objects once, with fixed base registers. Outputs start at 160 and 165
        /// and use four consecutive registers each: mode, weight, duration and direction, so
        /// Output2 uses 165 to 168. Inputs start at 192, 195, 198 and 201 and use two registers
        /// each: weight and minimal pulse. The counts at 191 and 223 are read again on each access
        /// and do not limit which cable objects exist.
        /// </summary>
        public class PulseCablesParameters
        {
            protected readonly GenericHeatMeterDriver driver;

            public PulseCablesParameters(GenericHeatMeterDriver driver)
            {
                this.driver = driver;
                Output1 = new PulseOutput(driver, 160);
                Output2 = new PulseOutput(driver, 165);
                Input1 = new PulseInput(driver, 192);
                Input2 = new PulseInput(driver, 195);
                Input3 = new PulseInput(driver, 198);
                Input4 = new PulseInput(driver, 201);
            }

            public byte OutputsCount => driver.NetReadParameter<byte>(191);

            public byte InputsCount => driver.NetReadParameter<byte>(223);

            public virtual PulseOutput Output1 { get; }
            public virtual PulseOutput Output2 { get; }
            public virtual PulseInput Input1 { get; }
            public virtual PulseInput Input2 { get; }
            public virtual PulseInput Input3 { get; }
            public virtual PulseInput Input4 { get; }

            public class PulseInput
            {
                protected readonly GenericHeatMeterDriver driver;
                protected readonly ushort addressOffset;

                /// <summary>
                /// addressOffset is the first register of this input's block. Weight uses it
                /// directly and MinimalPulse uses the next one, so Input2 at 195 uses registers 195
                /// and 196.
                /// </summary>
                public PulseInput(GenericHeatMeterDriver driver, ushort addressOffset)
                {
                    this.driver = driver;
                    this.addressOffset = addressOffset;
                }

                /// <summary>
                /// Вес импульса
                /// </summary>
                public virtual float Weight { get => driver.NetReadParameter<float>(addressOffset); set => driver.NetWriteParameter(addressOffset, value); }

                /// <summary>
                /// Минимальный импульс
                /// </summary>
                public virtual ushort MinimalPulse { get => driver.NetReadParameter<ushort>(addressOffset + 1); set => driver.NetWriteParameter(addressOffset + 1, value); }

            }

            public class PulseOutput
            {
                protected readonly GenericHeatMeterDriver driver;
                protected readonly ushort addressOffset;

                public PulseOutput(GenericHeatMeterDriver driver, ushort addressOffset)
                {
                    this.driver = driver;
                    this.addressOffset = addressOffset;
                }

                /// <summary>
                /// Mode and Direction are one byte each, cast to their enums. A byte other than 0
                /// or 1 gives an unnamed enum value. The Description attributes below hold the
                /// display text.
                /// </summary>
                public OutputMode Mode { get => (OutputMode)driver.NetReadParameter<byte>(addressOffset); set => driver.NetWriteParameter(addressOffset, (byte)value); }

                /// <summary>
                /// Вес импульса
                /// </summary>
                public float Weight { get => driver.NetReadParameter<float>(addressOffset + 1); set => driver.NetWriteParameter(addressOffset + 1, value); }

                /// <summary>
                /// Длительность импульса
                /// </summary>
                public uint Duration { get => driver.NetReadParameter<uint>(addressOffset + 2); set => driver.NetWriteParameter(addressOffset + 2, value); }

                public FlowDirection Direction { get => (FlowDirection)driver.NetReadParameter<byte>(addressOffset + 3); set => driver.NetWriteParameter(addressOffset + 3, (byte)value); }

                public enum OutputMode
                {
                    [System.ComponentModel.Description("Энергия")]
                    Energy,
                    [System.ComponentModel.Description("Объём")]
                    Volume
                }

                public enum FlowDirection
                {
                    [System.ComponentModel.Description("Прямой поток")]
                    Positive,
                    [System.ComponentModel.Description("Реверсивный поток")]
                    Negative
                }

            }
        }

        /// <summary>
        /// Decodes one byte from register 369 into three fields. Like ArchivingDepthInfo, it reads
        /// the byte once and then keeps it for the life of this object.
        /// </summary>
        public class EnergyAccountingParameters
        {
            protected const ushort PARAM_ADDRESS = 369;
            protected readonly GenericHeatMeterDriver driver;
            protected byte? mask = null;

            public EnergyAccountingParameters(GenericHeatMeterDriver driver)
            {
                this.driver = driver;
            }

            /// <summary>
            /// Bits 0–2 give the unit, bit 3 the install place and bits 4–6 the accounting type.
            /// For 0x2A (0010 1010) this gives unit 2 = GCAL, install place 1 = OutputPipe and type
            /// 2 = Heat. Unit codes 6–7 and type codes 5–7 become unnamed enum values, and bit 7 is
            /// not read.
            /// </summary>
            public virtual EnergyUnits EnergyUnit => (EnergyUnits)(GetMask() & 0x07);

            public virtual InstallPlaces InstallPlace => (InstallPlaces)((GetMask() >> 3) & 0x01);

            public virtual EnergyAccountingTypes EnergyAccountingType => (EnergyAccountingTypes)((GetMask() >> 4) & 0x07);

            protected virtual byte GetMask()
            {
                return (byte)(mask ?? (mask = driver.NetReadParameter<byte>(PARAM_ADDRESS)));
            }

            public enum EnergyUnits
            {
                [System.ComponentModel.Description("Ккал")]
                KCAL,
                [System.ComponentModel.Description("Мкал")]
                MCAL,
                [System.ComponentModel.Description("Гкал")]
                GCAL,
                [System.ComponentModel.Description("Квт/ч")]
                KWH,
                [System.ComponentModel.Description("Мвт/ч")]
                MWH,
                [System.ComponentModel.Description("Гдж")]
                GJ

            }
            public enum InstallPlaces
            {
                [System.ComponentModel.Description("На подающей трубе")]
                InputPipe,
                [System.ComponentModel.Description("На обратной трубе")]
                OutputPipe
            }
            public enum EnergyAccountingTypes
            {
                [System.ComponentModel.Description("Водосчетчик")]
                Water,
                [System.ComponentModel.Description("Холод")]
                Cold,
                [System.ComponentModel.Description("Тепло")]
                Heat,
                [System.ComponentModel.Description("Холод и тепло")]
                ColdAndHeat,
                [System.ComponentModel.Description("Универсальный")]
                Universal
            }
        }

        /// <summary>
        /// Cast directly from register 240, so the members carry the device's byte codes.
        /// </summary>
        public enum UartConfigurations
        {
            [System.ComponentModel.Description("2400 8E1")]
            E1_2400 = 0x42,
            [System.ComponentModel.Description("9600 8N1")]
            N1_9600 = 0x04,
            [System.ComponentModel.Description("Неизвестно")]
            Unknown = 0x05

        }
    }
}
