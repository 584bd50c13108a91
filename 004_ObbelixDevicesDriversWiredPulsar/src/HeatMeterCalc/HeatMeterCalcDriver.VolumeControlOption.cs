using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc
{
    public partial class HeatMeterCalcDriver
    {
        /// <summary>
        /// Опция контроля объема/расхода
        /// </summary>
        public enum VolumeControlOption
        {
            /// <summary>
            /// Нет
            /// </summary>
            [Description("Нет")]
            None = 0,
            /// <summary>
            /// Контроль G&gt;Gmax, G&lt;Gmin
            /// </summary>
            [Description("Контроль G>Gmax, G<Gmin")]
            ControlOutsideBorders = 1,

            /// <summary>
            /// Контроль G&gt;Gmax, G&lt;Gmin и подстановка Gд
            /// </summary>
            [Description("Контроль G>Gmax, G<Gmin и подстановка Gд")]
            ControlOutsideBordersAndSubstitution = 2,

            /// <summary>
            /// Не считать энергии
            /// </summary>
            [Description("Не считать энергии")]
            NotСountingEnergy  = 3
        }
    }
}
