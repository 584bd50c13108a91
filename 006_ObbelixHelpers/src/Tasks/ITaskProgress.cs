namespace Obbelix.Helpers.Tasks
{
	/// <summary>
	/// Фича-интерфейс для задач, способных участвовать в построение прогресса.
	/// Для таких тасков, сразу после ITask.Execute проверяется прогресс и сводится к TaskQueue.
	/// Оповещения прогресса по ProgressNotify:
	/// <code>ProgressNotify(this, new TaskProgressEventArgs(cur, max));</code>
	/// </summary>
	public interface ITaskProgress
	{
		/// <summary>
		/// Progress is reported as current out of maximum, both as whole numbers.
		/// </summary>
		int ProgressMaximum { get; }
		int ProgressCurrent { get; }
		event TaskProgressEventHandler ProgressNotify;
	}

	/// <summary>
	/// Sender is the reporting task, so one handler can serve several tasks.
	/// </summary>
	public delegate void TaskProgressEventHandler(ITaskProgress sender, TaskProgressEventArgs e);
}
