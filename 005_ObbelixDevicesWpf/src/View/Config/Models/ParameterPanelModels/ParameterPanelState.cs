namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels
{
	/// <summary>
	/// Состояние панели параметра
	/// </summary>
	public enum ParameterPanelState
	{
		/// <summary>
		/// Состояние не определено
		/// </summary>
		Idle,

		/// <summary>
		/// В процессе
		/// </summary>
		Running,

		/// <summary>
		/// Ошибка
		/// </summary>
		Error
	}
}
