using System;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        // Индексы параметров, используемых по изготовителю
        /// <summary>
        /// Напряжение питания
        /// </summary>
        public UInt16 NetBatteryVoltage => NetReadParameter<UInt16>(33);

        // читаем текущий уровень доступа    
        /// <summary>
        /// Код уровня доступа
        /// </summary>
        public UInt16 NetLevelAccess
        {
            // The access level register sits far above every other address used in this driver;
            // reading and writing go to the same register.
            get => NetReadParameter<UInt16>(57348);
            // Writing here changes the access level on the device itself, so later writes may be
            // accepted or refused depending on the level set.
            set => NetWriteParameter<UInt16>(57348, value);
        }

        // каналы хранения мгновенных значений

        /// <summary>
        /// Каналы хранения мгновенных значений температуры, объёма, давления, массы подающих/обратных трубопроводов ТВ1
        /// </summary>
        public static ChannelHeatInput ChannelsHeatInput1 { get; } = new ChannelHeatInput(0, 32);
        // читаем каналы хранения мгновенных значений температуры, объёма, давления, массы подающих/обратных трубопроводов ТВ2
        /// <summary>
        /// Каналы хранения мгновенных значений температуры, объёма, давления, массы подающих/обратных трубопроводов ТВ2
        /// </summary>
        public static ChannelHeatInput ChannelsHeatInput2 { get; } = new ChannelHeatInput(16, 38);


        // читаем каналы хранения мгновенных значений импульсных входов
        /// <summary>
        /// Каналы хранения мгновенных значений импульсных входов
        /// </summary>
        public static ChannelImpulseInput ChannelImpulse { get; } = new ChannelImpulseInput(44);

        /// <summary>
        /// Коллекция каналов трубопровода
        /// </summary>
        public sealed class ChannelPipe
        {
            /// <summary>
            /// Информация о канале хранения мгновенного значения температуры
            /// </summary>
            public ChannelInfo Temperature { get; set; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения объема
            /// </summary>
            public ChannelInfo Volume { get; set; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения давления
            /// </summary>
            public ChannelInfo Pressure { get; set; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения массы
            /// </summary>
            public ChannelInfo Mass { get; set; }
        }

        /// <summary>
        /// Коллекция каналов тепловых вводов
        /// </summary>
        public sealed class ChannelHeatInput
        {
            /// <summary>
            /// Each heat input owns two runs of consecutive channel numbers. The first run holds
            /// sixteen channels: three per measured quantity, then the energy and error channels.
            /// The second run holds six time counters. For heat input 1 (0, 32), the first run is
            /// channels 0..15 and the second is 32..37. Heat input 2 (16, 38) gets 16..31 and
            /// 38..43, so the two inputs never overlap and pulse channels can start at 44.
            /// </summary>
            internal ChannelHeatInput(int indexFirstGroup, int indexSecondGroup)
            {
                // Pipes are listed in a fixed order: supply, return, then the third pipe. Channel
                // numbers follow that order.
                var pipeOne   = new ChannelPipe();
                var pipeTwo   = new ChannelPipe();
                var pipeThree = new ChannelPipe();

                // The post-increment hands out the current number and then advances it, so the
                // order of these lines fixes the channel numbers. Reordering any two lines swaps
                // their channels on the device.
                pipeOne.Temperature   = new ChannelInfo<float>(indexFirstGroup++);
                pipeTwo.Temperature   = new ChannelInfo<float>(indexFirstGroup++);
                pipeThree.Temperature = new ChannelInfo<float>(indexFirstGroup++);

                // Volume channels follow the three temperature channels. For heat input 1 they are
                // 3, 4 and 5.
                pipeOne.Volume   = new ChannelInfo<float>(indexFirstGroup++);
                pipeTwo.Volume   = new ChannelInfo<float>(indexFirstGroup++);
                pipeThree.Volume = new ChannelInfo<float>(indexFirstGroup++);

                // Pressure channels come next. For heat input 1 they are 6, 7 and 8.
                pipeOne.Pressure   = new ChannelInfo<float>(indexFirstGroup++);
                pipeTwo.Pressure   = new ChannelInfo<float>(indexFirstGroup++);
                pipeThree.Pressure = new ChannelInfo<float>(indexFirstGroup++);

                // Mass channels come next. For heat input 1 they are 9, 10 and 11.
                pipeOne.Mass   = new ChannelInfo<float>(indexFirstGroup++);
                pipeTwo.Mass   = new ChannelInfo<float>(indexFirstGroup++);
                pipeThree.Mass = new ChannelInfo<float>(indexFirstGroup++);

                Pipes = new[] { pipeOne, pipeTwo, pipeThree };

                // The energy channels continue the same run. For heat input 1 they are 12 and 13.
                ThermalEnergyHeat = new ChannelInfo<float>(indexFirstGroup++);
                ThermalEnergyGVS  = new ChannelInfo<float>(indexFirstGroup++);
                // Errors and TimeNormalWork are read as unsigned integers, unlike the float
                // channels before them. For heat input 1 they are 14 and 15, which closes the
                // sixteen-channel run.
                Errors            = new ChannelInfo<uint>(indexFirstGroup++);

                TimeNormalWork = new ChannelInfo<uint>(indexFirstGroup++);

                // The time counters start from the second index, not from where the first run
                // ended. For heat input 1 they are 32..37.
                TotalErrorHandlingTime                       = new ChannelInfo<uint>(indexSecondGroup++);
                TimeCounterNoExternalPowerSupply             = new ChannelInfo<uint>(indexSecondGroup++);
                TimeCounterVolumeFlowIsLessThanTheMinimum    = new ChannelInfo<uint>(indexSecondGroup++);
                TimeCounterVolumeFlowIsGreaterThanTheMaximum = new ChannelInfo<uint>(indexSecondGroup++);
                TimeCounterTheTemperatureDifferenceLessThreshold = new ChannelInfo<uint>(indexSecondGroup++);
                TimeCounterFunctionalFailure = new ChannelInfo<uint>(indexSecondGroup++);
            }

            /// <summary>
            /// Информация о каналах хранения мгновенных значений температуры, объема, давления, массы подающего, обратного и водопроводного трубопроводов
            /// </summary>
            public ChannelPipe[] Pipes { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения тепловой энергии, потреблённой на отопление
            /// </summary>
            public ChannelInfo ThermalEnergyHeat { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения тепловой энергии, потреблённой на ГВС
            /// </summary>
            public ChannelInfo ThermalEnergyGVS { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени отработки с ошибкой
            /// </summary>
            public ChannelInfo Errors { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №3 (время нормальной работы)
            /// </summary>
            public ChannelInfo TimeNormalWork { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №5 (общее время отработки с ошибкой)
            /// </summary>
            public ChannelInfo TotalErrorHandlingTime { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №6 (кол-во времени отсутствия внешнего питания)
            /// </summary>
            public ChannelInfo TimeCounterNoExternalPowerSupply { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №7 (кол-во времени расход &lt; минимального)
            /// </summary>
            public ChannelInfo TimeCounterVolumeFlowIsLessThanTheMinimum { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №8 (кол-во времени расход &gt; максимального)
            /// </summary>
            public ChannelInfo TimeCounterVolumeFlowIsGreaterThanTheMaximum { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №9 (кол-во времени разница температур меньше порога)
            /// </summary>
            public ChannelInfo TimeCounterTheTemperatureDifferenceLessThreshold { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного времени №10 (кол-во времени неисправности)
            /// </summary>
            public ChannelInfo TimeCounterFunctionalFailure { get; }
        }
    }
}
