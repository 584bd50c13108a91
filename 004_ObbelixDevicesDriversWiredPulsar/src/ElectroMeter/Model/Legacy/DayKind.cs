using System.ComponentModel;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy
{
    /// <summary>
    /// Вид дня по графику.
    /// </summary>
    public enum DayKind
    {
        /// <summary>
        /// Рабочий день.
        /// </summary>
        [Description("Рабочий")]
        Work = 0,

        /// <summary>
        /// Выходной день.
        /// </summary>
        [Description("Воскресенье")]
        Sunday = 1,

        /// <summary>
        /// Выходной день.
        /// </summary>
        [Description("Праздничный")]
        Holiday = 2,

        /// <summary>
        /// Выходной день.
        /// </summary>
        [Description("Суббота")]
        Saturday = 3
    }
}
