using System;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver : PulsarIotDeviceDriver
    {
        /// <summary>
        /// Каналы хранения мгновенных значений импульсных входов
        /// </summary>
        public sealed class ChannelImpulseInput
        {
            /// <summary>
            /// The three pulse channels are consecutive. For ChannelImpulse (44) they are 44, 45
            /// and 46, right after the last time counter of heat input 2.
            /// </summary>
            internal ChannelImpulseInput(int index)
            {
                // Post-increment order fixes the channel numbers, so reordering these lines swaps
                // the channels.
                Input1 = new ChannelInfo<Single>(index++);
                Input2 = new ChannelInfo<Single>(index++);
                Input3 = new ChannelInfo<Single>(index++);
            }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного значения импульсного сигнала 1
            /// </summary>
            public ChannelInfo Input1 { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного значения импульсного сигнала 2
            /// </summary>
            public ChannelInfo Input2 { get; }
            /// <summary>
            /// Информация о канале хранения мгновенного значения накопленного значения импульсного сигнала 3
            /// </summary>
            public ChannelInfo Input3 { get; }
        }
    }
}
