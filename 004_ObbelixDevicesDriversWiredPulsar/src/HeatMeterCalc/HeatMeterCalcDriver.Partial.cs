/*
 * Top-level accessors placing each parameter group of the driver at its base index: common
 * settings at 256, databases 1, 2 and the verification database at 512, 1280 and 2560, sensor
 * readings at 2048, simulation at 2112, and verification-mode settings at 2328. Group properties
 * build a new wrapper on every access, so two reads of one property give different objects over
 * the same indices. Scalar settings call NetReadParameter and NetWriteParameter directly. Enum
 * settings are read as one byte, or as a UInt16 for the verification mode, and checked with
 * EnumHelper.ParseToEnum.
 */
using System;
using System.Collections.Generic;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        #region DB1, DB2 и DBp

        /// <summary>
        /// Общие параметры и уставки
        /// </summary>
        public Common NetCommon => new Common(this, 256);

        /// <summary>
        /// База данных №1
        /// </summary>
        public DataBase NetDataBase1 => new DataBase(this, 512);

        /// <summary>
        /// База данных №2
        /// </summary>
        public DataBase NetDataBase2 => new DataBase(this, 1280);

        /// <summary>
        /// База данных поверки
        /// </summary>
        public DataBase NetDataBaseP => new DataBase(this, 2560);

        /// <summary>
        /// Базы данных
        /// </summary>
        public IList<DataBase> NetDataBases => new List<DataBase> { NetDataBase1, NetDataBase2, NetDataBaseP };
        #endregion

        #region 2048 Показания датчиков

        /// <summary>
        /// Показания датчиков
        /// </summary>
        public IndicationSensor NetIndicationSensors => new IndicationSensor(this, 2048);
        #endregion

        #region Режим имитации сигналов от датчиков

        /// <summary>
        /// Режим имитации сигналов от датчиков
        /// </summary>
        public CalculatorMode NetIndicationSensorsCalculatorMode => new CalculatorMode(this, 2112);
        #endregion

        #region 2328 Общие параметры режима поверки

        /// <summary>
        /// Общие параметры режима поверки
        /// </summary>
        public CommonParametersVerificationMode GeneralParametersVerificationMod => new CommonParametersVerificationMode(this, 2328);
        #endregion

        #region Настройки и конфигурирование прибора

        /// <summary>
        /// Накопленные системные ошибки
        /// </summary>
        public UInt32 NetCumulativeSystemErrors
        {
            // Read as a UInt32 at 2208 on every access; nothing is cached.
            get => NetReadParameter<UInt32>(2208);
            // Writes the given counter value as is.
            set => NetWriteParameter<UInt32>(2208, value);
        }

        /// <summary>
        /// Перевод часов
        /// </summary>
        public Access NetClockTranslation
        {
            // One byte at 2210. If ParseToEnum calls the fallback, the read throws
            // NetworkDeviceBadContentException.
            get => EnumHelper.ParseToEnum<Access, Byte>(NetReadParameter<Byte>(2210), () => throw new NetworkDeviceBadContentException("Получено не корректное значение команды перевода часов"));
            // Allowed is written as 1, Forbidden as 0.
            set => NetWriteParameter<Byte>(2210, (Byte)value);
        }

        /// <summary>
        /// Режим поверки
        /// </summary>
        public VerificationStatus NetVerificationMode
        {
            // Unlike the other enum settings, this one is read and written as a UInt16, and
            // ParseToEnum receives UInt16 as the raw type.
            get => EnumHelper.ParseToEnum<VerificationStatus, UInt16>(NetReadParameter<UInt16>(2216), () => throw new NetworkDeviceBadContentException("Получено не корректное значение команды режима поверки"));
            // Enable is written as the UInt16 value 1.
            set => NetWriteParameter<UInt16>(2216, (UInt16)value);
        }

        /// <summary>
        /// Значение счётчика режима имитации
        /// </summary>
        public UInt16 NetCounterValueCalculatorMode
        {
            // UInt16 at 2217, right after the verification-mode word.
            get => NetReadParameter<UInt16>(2217);
            set => NetWriteParameter<UInt16>(2217, value);
        }

        /// <summary>
        /// Контрольная сумма параметров учёта
        /// </summary>
        public UInt16 NetChecksumAccountingParameters => NetReadParameter<UInt16>(2218);

        /// <summary>
        /// Таймаут отключения дисплея
        /// </summary>
        public Byte NetDisplayShutdownTimeout
        {
            // One byte at 2219; the UInt16 checksum sits before it at 2218.
            get => NetReadParameter<Byte>(2219);
            set => NetWriteParameter<Byte>(2219, value);
        }

        /// <summary>
        /// Серийный номер
        /// </summary>
        public UInt32 NetSerialNumber
        {
            // UInt32 at index 3, far below the group bases.
            get => NetReadParameter<UInt32>(3);
            set => NetWriteParameter<UInt32>(3, value);
        }

        /// <summary>
        /// Тип датчика 1
        /// </summary>
        public TypeVolumeSensor NetTypeSensorVolume1
        {
            // The sensor type addresses step by 3: 144, 147, 150, 153, 156 and 159.
            get => EnumHelper.ParseToEnum<TypeVolumeSensor, Byte>(NetReadParameter<Byte>(144), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типа датчика давления #1"));
            // Writes CurrentOutput as 0 and VoltageOutput as 1.
            set => NetWriteParameter<Byte>(144, (Byte)value);
        }

        /// <summary>
        /// Тип датчика 2
        /// </summary>
        public TypeVolumeSensor NetTypeSensorVolume2
        {
            // Same as sensor 1, three indices later at 147.
            get => EnumHelper.ParseToEnum<TypeVolumeSensor, Byte>(NetReadParameter<Byte>(147), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типа датчика давления #2"));
            set => NetWriteParameter<Byte>(147, (Byte)value);
        }

        /// <summary>
        /// Тип датчика 3
        /// </summary>
        public TypeVolumeSensor NetTypeSensorVolume3
        {
            get => EnumHelper.ParseToEnum<TypeVolumeSensor, Byte>(NetReadParameter<Byte>(150), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типа датчика давления #3"));
            set => NetWriteParameter<Byte>(150, (Byte)value);
        }

        /// <summary>
        /// Тип датчика 4
        /// </summary>
        public TypeVolumeSensor NetTypeSensorVolume4
        {
            get => EnumHelper.ParseToEnum<TypeVolumeSensor, Byte>(NetReadParameter<Byte>(153), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типа датчика давления #4"));
            set => NetWriteParameter<Byte>(153, (Byte)value);
        }

        /// <summary>
        /// Тип датчика 5
        /// </summary>
        public TypeVolumeSensor NetTypeSensorVolume5
        {
            get => EnumHelper.ParseToEnum<TypeVolumeSensor, Byte>(NetReadParameter<Byte>(156), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типа датчика давления #5"));
            set => NetWriteParameter<Byte>(156, (Byte)value);
        }

        /// <summary>
        /// Тип датчика 6
        /// </summary>
        public TypeVolumeSensor NetTypeSensorVolume6
        {
            // NetTypeSensorsVolume reads all six of these in order. If any read throws, the
            // exception propagates and no list is returned.
            get => EnumHelper.ParseToEnum<TypeVolumeSensor, Byte>(NetReadParameter<Byte>(159), () => throw new NetworkDeviceBadContentException("Получено не корректное значение типа датчика давления #6"));
            set => NetWriteParameter<Byte>(159, (Byte)value);
        }

        /// <summary>
        /// Типы датчиков
        /// </summary>
        public IList<TypeVolumeSensor> NetTypeSensorsVolume => new List<TypeVolumeSensor> { NetTypeSensorVolume1, NetTypeSensorVolume2, NetTypeSensorVolume3, NetTypeSensorVolume4, NetTypeSensorVolume5, NetTypeSensorVolume6 };
        #endregion
    }
}
