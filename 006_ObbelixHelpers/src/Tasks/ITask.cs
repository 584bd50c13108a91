namespace Obbelix.Helpers.Tasks
{
	/// <summary>
	/// Базовая фича задачи для исполнения.
	/// </summary>
	public interface ITask
	{
		/// <summary>
		/// Получает признак, что задачу надо исполнить или нет - вызывается при старте задачи (таски запускаются последовательно).
		/// </summary>
		bool Execute();
		/// <summary>
		/// Переход из исполнения задачи на контроллер (в потоке просмотра) для суммирования итогов.
		/// Сразу за выходом из Execute.
		/// </summary>
		void Executed(TaskResult result);
	}

	/// <summary>
	/// Passed to Executed; Canceled is distinct from Fail.
	/// </summary>
	public enum TaskResult
	{
		Fail,
		Success,
		Canceled
	}
}
