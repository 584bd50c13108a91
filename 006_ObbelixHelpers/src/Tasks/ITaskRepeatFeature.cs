/*
 * Extends a task with an IsRepeat method that returns an integer.
 */
namespace Obbelix.Helpers.Tasks
{
	public interface ITaskRepeatFeature : ITask
	{
		int IsRepeat();
	}
}
