/*
 * Adds house-meter registers to the legacy ultrasonic heat meter driver: winter and summer
 * cold-water temperatures, season switch day and month as separate byte registers, extra
 * consumption limits, and mass and energy control settings. Each of these is read or written
 * directly on every access. Archive channels are declared as static fields on the driver itself.
 * The nested EnergyAndTemperatureMeteringInfo replaces the base metering helper: it adds the
 * return-flow flag as bit 6 of its mask and makes the universal-mode setter store false.
 */
namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic
{
    public class HouseUltrasonicHeatMeterDriver : UltrasonicHeatMeterDriver
    {
        /// <summary>
        /// Creates the metering helper once for this driver; the property is get-only, so the
        /// helper stays the same for the driver's lifetime.
        /// </summary>
        public HouseUltrasonicHeatMeterDriver()
        {
            NetEnergyAndTemperatureMeteringInfo = new EnergyAndTemperatureMeteringInfo(this);
        }

        public EnergyAndTemperatureMeteringInfo NetEnergyAndTemperatureMeteringInfo { get; }

        public float NetColdWaterTemperatureInWinter { get => NetReadParameter<float>(80); set => NetWriteParameter(80, value); }

        public float NetColdWaterTemperatureInSummer { get => NetReadParameter<float>(529); set => NetWriteParameter(529, value); }

        public float NetMaximumTemperatureDifference { get => NetReadParameter<float>(86); set => NetWriteParameter(86, value); }

        /// <summary>
        /// The switch dates span four byte registers: 530 is the winter month, 531 the winter day,
        /// 532 the summer month and 533 the summer day. Changing both day and month therefore takes
        /// two separate writes.
        /// </summary>
        public byte NetDaySwitchToSummerMode { get => NetReadParameter<byte>(533); set => NetWriteParameter(533, value); }

        public byte NetMonthSwitchToSummerMode { get => NetReadParameter<byte>(532); set => NetWriteParameter(532, value); }

        public byte NetDaySwitchToWinterMode { get => NetReadParameter<byte>(531); set => NetWriteParameter(531, value); }

        public byte NetMonthSwitchToWinterMode { get => NetReadParameter<byte>(530); set => NetWriteParameter(530, value); }

        /// <summary>
        /// Consumption limits 2 and 3 sit at 768–769 and 774–775, on either side of the control
        /// settings at 770–773.
        /// </summary>
        public float NetMinimumConsumption2 { get => NetReadParameter<float>(768); set => NetWriteParameter(768, value); }

        public float NetMaximumConsumption2 { get => NetReadParameter<float>(769); set => NetWriteParameter(769, value); }

        public float NetMinimumConsumption3 { get => NetReadParameter<float>(774); set => NetWriteParameter(774, value); }

        public float NetMaximumConsumption3 { get => NetReadParameter<float>(775); set => NetWriteParameter(775, value); }

        public float NetMaximumUnbalanceForMassControl { get => NetReadParameter<float>(770); set => NetWriteParameter(770, value); }

        public byte NetMassControlMethod { get => NetReadParameter<byte>(771); set => NetWriteParameter(771, value); }

        public byte NetEnergyControlMethod { get => NetReadParameter<byte>(772); set => NetWriteParameter(772, value); }

        public byte NetEnergyCalculationFormula { get => NetReadParameter<byte>(773); set => NetWriteParameter(773, value); }

        public byte NetNominalPressureX100 { get => NetReadParameter<byte>(24); set => NetWriteParameter(24, value); }

        public float NetHourlyMassUnbalance => NetReadParameter<float>(788);

        public float NetInputMassConsumption => NetReadParameter<float>(789);

        public float NetOutputMassConsumption => NetReadParameter<float>(790);

        public float NetMassConsumptionLostWater => NetReadParameter<float>(791);


        public static readonly ChannelInfo LostOrConsumedWaterVolumeChannelInfo = new ChannelInfo<float>(13);
        public static readonly ChannelInfo HeatingEnergyE1ChannelInfo = new ChannelInfo<float>(20);
        public static readonly ChannelInfo InputPipePressureChannelInfo = new ChannelInfo<float>(21);
        public static readonly ChannelInfo ReturnPipePressureChannelInfo = new ChannelInfo<float>(22);
        public static readonly ChannelInfo InputWeightChannelInfo = new ChannelInfo<float>(23);
        public static readonly ChannelInfo ReturnWeightChannelInfo = new ChannelInfo<float>(24);
        public static readonly ChannelInfo LostOrConsumedWaterWeightChannelInfo = new ChannelInfo<float>(25);
        public static readonly ChannelInfo ReturnVolumeChannelInfo = new ChannelInfo<float>(26);
        public static readonly ChannelInfo LostOrConsumedWaterEnergyChannelInfo = new ChannelInfo<float>(27);
        public static readonly ChannelInfo ReturnFlowVolumeChannelInfo = new ChannelInfo<float>(29);
        public static readonly ChannelInfo ReturnFlowWeightChannelInfo = new ChannelInfo<float>(30);

        public class EnergyAndTemperatureMeteringInfo : HeatMeterDriver.EnergyAndTemperatureMeteringInfo
        {
            public EnergyAndTemperatureMeteringInfo(HouseUltrasonicHeatMeterDriver driver) : base(driver)
            {
            }

            /// <summary>
            /// The getter returns the backing field unchanged, but the setter stores false whatever
            /// value is assigned.
            /// </summary>
            public override bool NetIsUniversalModeEnabled { get => isUniversalModeEnabled; set => isUniversalModeEnabled = false; }


            private bool isReturnFlowAllowed;
            /// <summary>
            /// The getter tests bit 6 (0x40) of the mask from GetActualMask and stores the result
            /// in isReturnFlowAllowed. The setter passes the new value to the base ChangeParameter.
            /// </summary>
            public bool NetIsReturnFlowAllowed { get => isReturnFlowAllowed = (GetActualMask() & 0x40) != 0; set => ChangeParameter(ref isReturnFlowAllowed, value); }

            /// <summary>
            /// Adds bit 6 from isReturnFlowAllowed to the base mask, the same bit the getter tests.
            /// A base mask of 0x05 becomes 0x45 with the flag set and stays 0x05 with it clear.
            /// </summary>
            protected override byte CreateMask()
            {
                return (byte)(base.CreateMask() | (isReturnFlowAllowed ? 1 : 0) << 6);
            }
        }
    }
}
