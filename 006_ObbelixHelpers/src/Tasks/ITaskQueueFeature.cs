namespace Obbelix.Helpers.Tasks
{
	/// <summary>
	/// Фича задач, способных добавлять задачи механизмом добавления нескольких очередей.
	/// Для таких тасков, сразу после ITask.Execute проверяется наличие очередей и сводится к TaskQueue.
	/// </summary>
	public interface ITaskQueueFeature : ITask
	{
		/// <summary>
		/// Called when a queue of further tasks is attached to this task or removed from it.
		/// </summary>
		void QueueAdded(TaskQueue queue);
		void QueueRemoved(TaskQueue queue);
	}
}
