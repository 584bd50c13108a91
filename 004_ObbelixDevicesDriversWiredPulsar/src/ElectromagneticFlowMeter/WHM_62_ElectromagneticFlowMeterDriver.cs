/*
 * Driver for an electromagnetic flow meter that maps device parameters to properties. Every getter
 * and setter calls the inherited NetReadParameter or NetWriteParameter with a fixed numeric
 * address and a value type. Nothing is cached here, so each property access reads or writes the
 * device again. The constructor builds the archive-depth helper and two PulseOutputParameters
 * objects, which hold a reference back to this driver and go through it for all their reads and
 * writes. Static ChannelInfo fields describe archive channels by index and value type.
 */
using System;
using System.ComponentModel;
using System.Text;
using Obbelix.Devices.Drivers.Wired.Pulsar.Common;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectromagneticFlowMeter
{
    /// <summary>
    /// All parameter access goes through the inherited NetReadParameter and NetWriteParameter,
    /// which the nested PulseOutputParameters also calls on its driver field.
    /// </summary>
    public class WHM_62_ElectromagneticFlowMeterDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// These describe channel indexes 0, 1, 6 and 7; the generic argument names each channel's
        /// value type, float for the two volumes and uint for the other two.
        /// </summary>
        public static readonly PulsarDeviceDriver.ChannelInfo InputPipeVolumeChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(0);
        public static readonly PulsarDeviceDriver.ChannelInfo InputPipeReverseVolumeChannelInfo = new PulsarDeviceDriver.ChannelInfo<float>(1);
        public static readonly PulsarDeviceDriver.ChannelInfo DurationNormalOperationChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(6);
        public static readonly PulsarDeviceDriver.ChannelInfo ErrorFlagsChannelInfo = new PulsarDeviceDriver.ChannelInfo<uint>(7);

        public WHM_62_ElectromagneticFlowMeterDriver()
        {
            // Output numbers 1 and 2 are the only ones the PulseOutputParameters constructor
            // accepts.
            NetArchivingDepthInfo = new ArchivingDepthInfo(this);
            Output1 = new PulseOutputParameters(this, 1);
            Output2 = new PulseOutputParameters(this, 2);
        }

        #region Стандартные сетевые параметры

        /// <summary>
        /// Заводской номер и модификация прибора
        /// </summary>
        public uint NetSerialNumber => NetReadParameter<uint>(3);

        /// <summary>
        /// Общее время (в минутах) работы прибора с ошибками
        /// Ошибкой считается любой код ошибки кроме кодов 9 и 64
        /// 9 – отсутствие сигнала, 64 - волновая ошибка
        /// </summary>
        public uint NetWorkingWithErrorsDuration
        {
            get => NetReadParameter<uint>(7);
            set => NetWriteParameter(7, value);
        }

        /// <summary>
        /// Общее время (в минутах) работы прибора
        /// </summary>
        public uint NetWorkingDuration
        {
            get => NetReadParameter<uint>(10);
            set => NetWriteParameter(10, value);
        }

        /// <summary>
        /// Маска ошибок при работе прибора
        /// </summary>
        public uint NetWorkingWithErrorsMask
        {
            get => NetReadParameter<uint>(8);
            set => NetWriteParameter(8, value);
        }

        /// <summary>
        /// Бит значения параметра: 1 - флаг отображается как ошибка, 0 – флаг отображается как предупреждение
        /// </summary>
        public uint NetDisplayWarningErrorsMask
        {
            get => NetReadParameter<uint>(15);
            set => NetWriteParameter(15, value);
        }

        /// <summary>
        /// Название ПО
        /// </summary>
        public string NetCertificationSoftwareName => Encoding.ASCII.GetString(NetReadParameter(12));

        /// <summary>
        /// Идентификационный номер ПО
        /// </summary>
        public string NetCertificationSoftwareNumber => Encoding.ASCII.GetString(NetReadParameter(13));


        /// <summary>
        /// Количество минут работы прибора с ошибками в последний час
        /// </summary>
        public uint NetErrorsByLastHour => NetReadParameter<uint>(15);


        #endregion

        #region IOT параметры

        //		Текущее напряжение батарей питания в мВ
        public ushort NetBatteryVoltage => NetReadParameter<ushort>(64);

        //		Установка конфигурации UART-порта
        public UartConfigurations NetUartConfig
        {
            // The raw byte is cast without a check, so a code outside the three declared values
            // yields an undefined enum value rather than Unknown. The setter writes the enum's
            // numeric value back, for example 0x42 for E1_2400.
            get => (UartConfigurations) NetReadParameter<byte>(240);
            set => NetWriteParameter(240, (byte) value);
        }

        /// <summary>
        /// Unchecked byte cast. Code 0 maps to _16 by declaration order.
        /// </summary>
        public EepromSize NetEepromSize => (EepromSize) NetReadParameter<byte>(128);

        //		Маска каналов для ведения архивов данных
        public uint NetArchiveChannelsMask
        {
            get => NetReadParameter<uint>(129);
            set => NetWriteParameter(129, value);
        }

        //		Глубина архива данных разных сущностей
        public ArchivingDepthInfo NetArchivingDepthInfo { get; }

        //		Объемный расход воды в м3/ч
        public float NetConsumption => NetReadParameter<float>(256);

        //		Минимальное абсолютное значение расхода, измеренное за всю наработку прибора с момента последнего обнуления наработки
        public float NetMinimumConsumption => NetReadParameter<float>(259);

        //		Максимальное абсолютное значение расхода, измеренное за всю наработку прибора с момента последнего обнуления наработки
        public float NetMaximumConsumption => NetReadParameter<float>(260);

        //		Чувствительность прибора к потоку воды, м/сек
        public float NetFlowSensitivity => NetReadParameter<float>(261);

        //		Состояние возможности учитывать накопленный обратный поток
        public bool NetIsReverseFlowEnabled => NetReadParameter<byte>(299) == 1;

        //		Температура микроконтроллера в градусах Цельсия
        public short NetMicrocontrollerTemperature => NetReadParameter<short>(305);


        //		Ток по электромагнитной катушке расходомера
        public float NetCurrentMagneticCoil => NetReadParameter<float>(688);

        //Состояние флага потребления сверх нормы
        public bool NetIsOvercurrent => NetReadParameter<int>(750) == 1;

        #endregion

        #region Параметры управления выходными портами

        /// <summary>
        /// Both outputs are created in the constructor and never replaced.
        /// </summary>
        public PulseOutputParameters Output1 { get; }
        public PulseOutputParameters Output2 { get; }

        /// <summary>
        /// Количество импульсных выходов
        /// </summary>
        public byte NetPulseOutputsCount => NetReadParameter<byte>(191);

        /// <summary>
        /// Gives access to the parameters of one pulse output. Each property reads or writes
        /// through the owning driver at an address chosen by the output number.
        /// </summary>
        public class PulseOutputParameters
        {
            /// <summary>
            /// These numeric values are what WorkingMode reads and writes as a single byte.
            /// According to the labels, 0 disables the port and 4 switches it to error signalling.
            /// </summary>
            public enum PulseOutputWorkingMode
            {
                [Description("Порт отключен")]
                Disabled = 0,
                [Description("Объем, прямой поток")]
                Volume = 1,
                [Description("Объем, обратный поток")]
                VolumeReverseFlow = 2,
                [Description("Объем, поток по модулю")]
                FlowAbs = 3,
                [Description("Логический выход ошибка")]
                ErrorsDisplay = 4
            }

            /// <summary>
            /// These addresses are fixed in the constructor from the output number and never change
            /// afterwards.
            /// </summary>
            private readonly WHM_62_ElectromagneticFlowMeterDriver driver;
            private readonly int workingMode_Address;
            private readonly int weight_Address;
            private readonly int duration_Address;
            private readonly int isInversion_Address;
            private readonly int errorsDisplayModeMask_Address;
            private readonly int serviceWeight_Address;
            private readonly int serviceDuration_Address;
            private readonly int isVerificationModeEnabled_Address;

            /// <summary>
            /// The driver reference is stored as given, and the properties use it on every access.
            /// </summary>
            public PulseOutputParameters(WHM_62_ElectromagneticFlowMeterDriver driver, int outputNumber)
            {
                // Only 1 and 2 are accepted; any other number throws ArgumentException before any
                // field is set.
                if (outputNumber < 1 || outputNumber > 2)
                {
                    throw new ArgumentException("На данный момент в приборе заложено не больше двух импульсных выходов. Их номера 1 и 2.");
                }

                this.driver = driver;

                // Output 1 uses addresses 160 to 163, 170 to 172 and 176, and output 2 uses 165 to
                // 168, 173 to 175 and 177. For example, output 2's Weight lives at 166.
                weight_Address = outputNumber == 1 ? 161 : 166;
                duration_Address = outputNumber == 1 ? 162 : 167;
                isInversion_Address = outputNumber == 1 ? 163 : 168;
                workingMode_Address = outputNumber == 1 ? 160 : 165;
                serviceWeight_Address = outputNumber == 1 ? 171 : 174;
                serviceDuration_Address = outputNumber == 1 ? 172 : 175;
                errorsDisplayModeMask_Address = outputNumber == 1 ? 170 : 173;
                isVerificationModeEnabled_Address = outputNumber == 1 ? 176 : 177;
            }

            public PulseOutputWorkingMode WorkingMode
            {
                // The byte is cast straight to PulseOutputWorkingMode, so values above 4 give
                // undefined members.
                get => (PulseOutputWorkingMode)driver.NetReadParameter<byte>(workingMode_Address);
                set => driver.NetWriteParameter(workingMode_Address, (byte)value);
            }

            public float Weight
            {
                // Weight is read and written as a float. ServiceWeight uses the same type at its
                // own address, just as Duration and ServiceDuration both use ushort.
                get => driver.NetReadParameter<float>(weight_Address);
                set => driver.NetWriteParameter(weight_Address, value);
            }

            public ushort Duration
            {
                get => driver.NetReadParameter<ushort>(duration_Address);
                set => driver.NetWriteParameter(duration_Address, value);
            }

            public bool IsInversion
            {
                // Only a stored byte of exactly 1 reads as true; 0, 2 or any other value reads as
                // false.
                get => driver.NetReadParameter<byte>(isInversion_Address) == 1;
                // Writes 1 for true and 0 for false, passed as an int.
                set => driver.NetWriteParameter(isInversion_Address, value ? 1 : 0);
            }

            public uint ErrorsDisplayModeMask
            {
                // The error display mask is a uint at address 170 for output 1 or 173 for output
                // 2.
                get => driver.NetReadParameter<uint>(errorsDisplayModeMask_Address);
                set => driver.NetWriteParameter(errorsDisplayModeMask_Address, value);
            }

            public float ServiceWeight
            {
                get => driver.NetReadParameter<float>(serviceWeight_Address);
                set => driver.NetWriteParameter(serviceWeight_Address, value);
            }

            public ushort ServiceDuration
            {
                get => driver.NetReadParameter<ushort>(serviceDuration_Address);
                set => driver.NetWriteParameter(serviceDuration_Address, value);
            }

            public bool IsVerificationModeEnabled
            {
                // Same rule as IsInversion: true only for a stored 1.
                get => driver.NetReadParameter<byte>(isVerificationModeEnabled_Address) == 1;
                set => driver.NetWriteParameter(isVerificationModeEnabled_Address, value ? 1 : 0);
            }
        }
        #endregion
    }
}
