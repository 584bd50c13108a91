namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Names a side of an Excel cell or range, such as the edge a border is drawn on.
    /// </summary>
    public enum ExcelSide
    {
	    /// <summary>
	    /// Верхняя сторона
	    /// </summary>
	    Top,

	    /// <summary>
	    /// Нижняя сторона
	    /// </summary>
	    Bottom,

        /// <summary>
        /// Левая сторона
        /// </summary>
        Left,

        /// <summary>
        /// Правая сторона
        /// </summary>
        Right
    }
}
