/*
 * Exposes a one-phase meter's settings and readings as typed .NET properties on top of
 * ElectroMeterDriver. Most driver properties call NetReadParameter or NetWriteParameter with a
 * fixed numeric id and convert scaled integers, for example dividing by 100 or 1000. The nested
 * Common and VoltageDeviationParams groups bundle related ids. Phase takes a base id and reads
 * eight consecutive ids from it, so one class serves both NetPhase and NetNetural.
 * ModificationInfo splits the 64-bit value read from id 364 into per-byte enums and rebuilds a
 * catalogue name from them. Nothing is cached: each property access issues new calls, and the
 * group properties return a fresh object every time.
 */
using System;
using System.Linq;
using System.Text;
using Obbelix.Connections;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Devices;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter
{
    //Электросчетчик ватахог = электросчетчик однофазный
    public class OnePhaseElectroMeterDriver : ElectroMeterDriver
    {
        /// <summary>
        /// Default construction supplies a new ElectroMeterAdapter and chains to the adapter-taking
        /// constructor, so both paths reach the base with an adapter.
        /// </summary>
        public OnePhaseElectroMeterDriver() : this(new ElectroMeterAdapter())
        {
        }

        /// <summary>
        /// Lets subclasses and code in the same assembly pass their own ElectroMeterAdapter instead
        /// of the default one.
        /// </summary>
        protected internal OnePhaseElectroMeterDriver(ElectroMeterAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// Parse returns null when byte 7 of the value is non-zero or any field code is unknown, so
        /// this property can be null.
        /// </summary>
        public ModificationInfo NetModification => ModificationInfo.Parse(NetReadParameter<ulong>(364));

        public bool NetIsPhaseOnlyAccountingEnabled
        {
            // Only a stored value of exactly 1 reads as true; 0, 2 or any other byte reads as
            // false.
            get => NetReadParameter<byte>(381) == 1;
            // The bool is passed as it is, and its encoding is left to NetWriteParameter.
            set => NetWriteParameter(381, value);
        }

        /// <summary>
        /// A new Common, with its own VoltageDeviationParams, is built on every access; its values
        /// are still read anew on each property read.
        /// </summary>
        public Common NetCommon => new Common(this);

        /// <summary>
        /// With base 266, Phase reads ids 266 through 273, with Voltage at 266 and Tangent at 273.
        /// </summary>
        public Phase NetPhase => new Phase(this, 266);

        /// <summary>
        /// Uses the same layout as NetPhase from base 299, so its values come from ids 299 through
        /// 306, a range that does not overlap NetPhase's.
        /// </summary>
        public Phase NetNetural => new Phase(this, 299);

        /// <summary>
        /// The four tariff criteria use consecutive ids 400 to 403, one per tariff; writes narrow
        /// the int to short, so only values from -32768 to 32767 fit.
        /// </summary>
        public int NetRelayCriteriaActivePowerTariff1
        {
            get => NetReadParameter<short>(400);
            set => NetWriteParameter(400, (short) value);
        }

        public int NetRelayCriteriaActivePowerTariff2
        {
            get => NetReadParameter<short>(401);
            set => NetWriteParameter(401, (short) value);
        }

        public int NetRelayCriteriaActivePowerTariff3
        {
            get => NetReadParameter<short>(402);
            set => NetWriteParameter(402, (short) value);
        }

        public int NetRelayCriteriaActivePowerTariff4
        {
            get => NetReadParameter<short>(403);
            set => NetWriteParameter(403, (short) value);
        }

        public double NetCurrentJournalLimit
        {
            // The stored integer is in thousandths, so a raw 1500 reads as 1.5.
            get => NetReadParameter<uint>(482) / 1000d;
            // The multiplied value is rounded to a uint: 1.2345 is stored as 1235. Negative inputs
            // do not fit a uint.
            set => NetWriteParameter(482, (uint) Math.Round(value * 1000));
        }

        public int NetPowerJournalLimit
        {
            // Like the tariff criteria, the setter narrows the int to short before writing.
            get => NetReadParameter<short>(483);
            set => NetWriteParameter(483, (short) value);
        }

        public ushort NetRatedVoltage
        {
            // Integer division drops the hundredths, so a raw 23050 reads as 230.
            get => (ushort) (NetReadParameter<ushort>(477) / 100);
            // A ushort times 100 is computed as an int, so the value written is an int: 230
            // becomes 23000, and inputs above 655 give products beyond the ushort range.
            set => NetWriteParameter(477, value * 100);
        }

        public short NetThresholdDeviationRatedVoltage
        {
            // Division of signed values truncates toward zero: a raw -1050 reads as -10 and a raw
            // 1099 as 10.
            get => (short) (NetReadParameter<short>(478) / 100);
            // The scaled product is an int, so 5 is written as 500.
            set => NetWriteParameter(478, value * 100);
        }

        /// <summary>
        /// Reads the same id 257 as Common.CurrentBalance with the same scale of 1000, but returns
        /// a float instead of a double.
        /// </summary>
        public float NetCurrentUnbalance => NetReadParameter<int>(257) / 1000f;

        public sealed class ModificationInfo
        {
            /// <summary>
            /// Kept only so ToString can return the original number; the decoded properties play no
            /// part in it.
            /// </summary>
            private readonly ulong raw;

            private ModificationInfo(ulong raw)
            {
                this.raw = raw;
            }

            /// <summary>
            /// Setters are private, so only Parse fills these properties, and it assigns every one
            /// of them before it returns an instance.
            /// </summary>
            public MeterType Meter { get; private set; }

            public AccuracyType Accuracy { get; private set; }

            public CurrentLimitType CurrentLimit { get; private set; }

            public InterfaceType Interface { get; private set; }

            public LcdType Lcd { get; private set; }

            public CaseType Case { get; private set; }

            public bool Relay { get; private set; }

            /// <summary>
            /// Builds the catalogue name from the decoded fields, e.g. WireWithoutControl,
            /// Reactive, Base5Max80, Rs485, MinusForty_Plus60, relay, Universal gives
            /// "1Тш-1/1-5/80-1-2-1У". It throws ArgumentOutOfRangeException for enum values that
            /// Parse never produces.
            /// </summary>
            public string FriendlyName
            {
                get
                {
                    // Segments are appended in the fixed order meter, accuracy, current limit,
                    // interface, display, relay and case; every segment up to the display ends
                    // with a dash.
                    var builder = new StringBuilder();
                    //Вернет модификацию = Название прибора
                    switch (Meter)
                    {
                        case MeterType.WireWithoutControl:
                            builder.Append("1Тш-");
                            break;
                        case MeterType.WireWithControl:
                            builder.Append("1Ттш-");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    switch (Accuracy)
                    {
                        case AccuracyType.Active:
                            builder.Append("1-");
                            break;
                        case AccuracyType.Reactive:
                            builder.Append("1/1-");
                            break;
                        case AccuracyType.ActiveReactiveBy2:
                            builder.Append("1/2-");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    switch (CurrentLimit)
                    {
                        case CurrentLimitType.Base5Max60:
                            builder.Append("5/60-");
                            break;
                        case CurrentLimitType.Base5Max80:
                            builder.Append("5/80-");
                            break;
                        case CurrentLimitType.Base10Max80:
                            builder.Append("10/80-");
                            break;
                        case CurrentLimitType.Base10Max100:
                            builder.Append("10/100-");
                            break;
                        case CurrentLimitType.Base5Max100:
                            builder.Append("5/100-");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Interface and Lcd are written as their numeric codes, so their enum values
                    // must stay equal to the codes read in Parse; for example an RS-485 meter with
                    // an MinusForty_Plus60 display and a relay gives "1-2-1".
                    builder.AppendFormat("{0}-", (int) Interface);
                    builder.AppendFormat("{0}-", (int) Lcd);
                    builder.AppendFormat("{0}", Relay ? 1 : 0);

                    // Each non-DIN case appends its letter and jumps to the DIN branch, which is
                    // the only one that returns; DIN adds no letter, so a DIN-rail meter without a
                    // relay ends in "-0".
                    switch (Case)
                    {
                        case CaseType.Universal:
                            builder.Append("У");
                            goto case CaseType.DIN;
                        case CaseType.Plane:
                            builder.Append("П");
                            goto case CaseType.DIN;
                        case CaseType.Com:
                            builder.Append("И");
                            goto case CaseType.DIN;
                        case CaseType.Split:
                            builder.Append("С");
                            goto case CaseType.DIN;
                        case CaseType.DIN:
                            return builder.ToString();
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            /// <summary>
            /// The raw number is written in decimal, so passing this text to Parse(string) decodes
            /// the same fields again.
            /// </summary>
            public override string ToString() =>
                raw.ToString();

            public static ModificationInfo Parse(string value)
            {
                // TryParse fails on null, empty, negative, non-numeric or too-large text, and each
                // of these cases yields null instead of an exception.
                if (ulong.TryParse(value, out var raw))
                    return Parse(raw);
                else
                    return null;
            }

            public static ModificationInfo Parse(ulong value)
            {
                // The byte order comes from DataHelper.ConvertTo; Parse reads index 0 as the meter
                // type and so on up to index 6 as the case, and index 7 must be zero.
                var bytes = DataHelper.ConvertTo(value);
                if (bytes[7] == 0)
                {
                    var info = new ModificationInfo(value);
                    // Every switch below maps one code to an enum and returns null on any unknown
                    // code, so a partly filled instance is never returned.
                    switch (bytes[0])
                    {
                        case 1:
                            info.Meter = MeterType.WireWithoutControl;
                            break;
                        case 3:
                            info.Meter = MeterType.WireWithControl;
                            break;
                        default:
                            return null;
                    }

                    switch (bytes[1])
                    {
                        case 0:
                            info.Accuracy = AccuracyType.Active;
                            break;
                        case 1:
                            info.Accuracy = AccuracyType.Reactive;
                            break;
                        case 2:
                            info.Accuracy = AccuracyType.ActiveReactiveBy2;
                            break;
                        default:
                            return null;
                    }

                    switch (bytes[2])
                    {
                        case 0:
                            info.CurrentLimit = CurrentLimitType.Base5Max60;
                            break;
                        case 1:
                            info.CurrentLimit = CurrentLimitType.Base5Max80;
                            break;
                        case 2:
                            info.CurrentLimit = CurrentLimitType.Base10Max80;
                            break;
                        case 3:
                            info.CurrentLimit = CurrentLimitType.Base10Max100;
                            break;
                        case 4:
                            info.CurrentLimit = CurrentLimitType.Base5Max100;
                            break;
                        default:
                            return null;
                    }

                    switch (bytes[3])
                    {
                        case 0:
                            info.Interface = InterfaceType.NoInterface;
                            break;
                        case 1:
                            info.Interface = InterfaceType.RS485;
                            break;
                        case 2:
                            info.Interface = InterfaceType.MBus;
                            break;
                        case 3:
                            info.Interface = InterfaceType.IoT;
                            break;
                        case 4:
                            info.Interface = InterfaceType.PLC;
                            break;
                        case 5:
                            info.Interface = InterfaceType.Optical;
                            break;
                        case 6:
                            info.Interface = InterfaceType.GsmGprs;
                            break;
                        case 7:
                            info.Interface = InterfaceType.LoRaWAN;
                            break;
                        default:
                            return null;
                    }

                    // Only codes 2 and 3 are accepted, which are the explicit LcdType values that
                    // FriendlyName prints.
                    switch (bytes[4])
                    {
                        case 2:
                            info.Lcd = LcdType.MinusForty_Plus60;
                            break;
                        case 3:
                            info.Lcd = LcdType.MinusTwenty_Plus60;
                            break;
                        default:
                            return null;
                    }

                    // Codes other than 0 and 1 are rejected instead of being treated as true.
                    switch (bytes[5])
                    {
                        case 0:
                            info.Relay = false;
                            break;
                        case 1:
                            info.Relay = true;
                            break;
                        default:
                            return null;
                    }

                    // Codes are mapped to members by name, so CaseType's numeric values play no
                    // part here or in FriendlyName.
                    switch (bytes[6])
                    {
                        case 0:
                            info.Case = CaseType.DIN;
                            break;
                        case 1:
                            info.Case = CaseType.Universal;
                            break;
                        case 2:
                            info.Case = CaseType.Plane;
                            break;
                        case 3:
                            info.Case = CaseType.Com;
                            break;
                        case 4:
                            info.Case = CaseType.Split;
                            break;
                        default:
                            return null;
                    }

                    return info;
                }
                else
                    return null;
            }

            public enum AccuracyType
            {
                //Класс точности активной энергии
                Active, //1 - Класс точности активной энергии
                Reactive, //1/1 - первый класс точности активной и реактивной энергии
                ActiveReactiveBy2 //1/2 - второй класс точности активной и реактивной энергии
            }

            public enum CaseType
            {
                //Исполнение корпуса
                DIN, //DIN рейка
                Universal, //Универсальный
                Plane, //Плоский
                Com, //Компакт
                Split //Сплит
            }

            public enum CurrentLimitType
            {
                //Измерительный ток
                Base5Max60, //5(60А)
                Base5Max80, //5(80А)
                Base10Max80, //10(80А)
                Base10Max100, //10(100А)
                Base5Max100 //5(100А)
            }

            /// <summary>
            /// Members take the implicit values 0 to 7 in declaration order, so their position is
            /// what keeps them equal to the codes Parse reads.
            /// </summary>
            public enum InterfaceType
            {
                //Тип интерфейса
                NoInterface, //0 - связь отсутствует
                RS485, //1 - интерфейс RS-485
                MBus, //2 – интерфейс M-Busr
                IoT, //3 - интерфейс IoT
                PLC, //4 - интерфейс PLC
                Optical, // 5 - оптопорт
                GsmGprs, // 6 - интерфейс GSM
                LoRaWAN // 7 - интерфейс Lora
            }

            public enum LcdType
            {
                //Тип индикатора
                MinusForty_Plus60 = 2, //2 - 4x0,60
                MinusTwenty_Plus60 = 3 //3 - 2x0,60
            }

            /// <summary>
            /// Values 1 and 3 equal the Parse codes, but FriendlyName maps them by name to a prefix
            /// and does not print them.
            /// </summary>
            public enum MeterType
            {
                //Тип счетчика
                WireWithoutControl = 1, //1 – четырехтарифный
                WireWithControl = 3 //3 – четырехтарифный с контролем по току в нулевом проводе
            }
        }

        public sealed class Common : DataGroup<OnePhaseElectroMeterDriver>
        {
            /// <summary>
            /// VoltageDeviation is built once for each Common and uses the same driver.
            /// </summary>
            internal Common(OnePhaseElectroMeterDriver driver) : base(driver)
            {
                VoltageDeviation = new VoltageDeviationParams(driver);
            }

            /// <summary>
            /// Stored in hundredths, so a raw 5002 reads as 50.02.
            /// </summary>
            public double Frequency => driver.NetReadParameter<ushort>(256) / 100d;

            /// <summary>
            /// Same id 257 as the driver's NetCurrentUnbalance, in thousandths: a raw 1250 gives
            /// 1.25.
            /// </summary>
            public double CurrentBalance => driver.NetReadParameter<int>(257) / 1000d;

            public VoltageDeviationParams VoltageDeviation { get; private set; }

            public sealed class VoltageDeviationParams : DataGroup<OnePhaseElectroMeterDriver>
            {
                internal VoltageDeviationParams(OnePhaseElectroMeterDriver driver) : base(driver)
                {
                }

                /// <summary>
                /// The three deviations use consecutive ids 524 to 526, each a signed value in
                /// hundredths, so a raw -150 reads as -1.5.
                /// </summary>
                public double Positive => driver.NetReadParameter<short>(524) / 100d;

                public double Negative => driver.NetReadParameter<short>(525) / 100d;

                public double Established => driver.NetReadParameter<short>(526) / 100d;
            }
        }

        public sealed class Phase : DataGroupVector<OnePhaseElectroMeterDriver>
        {
            /// <summary>
            /// paramOffset is the first of the eight consecutive ids this group reads; the base
            /// class keeps it for the properties below.
            /// </summary>
            internal Phase(OnePhaseElectroMeterDriver driver, int paramOffset) : base(driver, paramOffset)
            {
            }

            public double Voltage => driver.NetReadParameter<ushort>(paramOffset) / 100d;

            /// <summary>
            /// Current is read as an unsigned 32-bit value in thousandths at base plus 1: a raw
            /// 5250 gives 5.25.
            /// </summary>
            public double Current => driver.NetReadParameter<uint>(paramOffset + 1) / 1000d;

            /// <summary>
            /// The three power values at base plus 2 to 4 are signed 16-bit readings widened to
            /// int, with no scaling.
            /// </summary>
            public int ActivePower => driver.NetReadParameter<short>(paramOffset + 2);

            public int ReactivePower => driver.NetReadParameter<short>(paramOffset + 3);

            public int FullPower => driver.NetReadParameter<short>(paramOffset + 4);

            /// <summary>
            /// Power factor and tangent are in thousandths, and the angle at base plus 6 is in
            /// tenths, so a raw 300 gives 30.0.
            /// </summary>
            public float CoeffPower => driver.NetReadParameter<short>(paramOffset + 5) / 1000f;

            public float Angle => driver.NetReadParameter<short>(paramOffset + 6) / 10f;

            public float Tangent => driver.NetReadParameter<short>(paramOffset + 7) / 1000f;
        }
    }
}
