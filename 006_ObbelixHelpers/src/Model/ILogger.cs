/*
 * Declares a logger that receives messages tagged with a level, along with the enumerations of
 * message levels and logger scopes.
 */
namespace Obbelix.Helpers.Model
{
	public interface ILogger
	{
		void Message(string message, LoggerLevel level);
	}

	public enum LoggerLevel
	{
		Info,
		Success,
		Warning,
		Error,
		Debug,
		Main,
		Progress,
		Information,
		Steps,
		Failure,
		Critical,
		OK,
		DeviceToModel,
		Good,
		Hard,
		Message,
		Waiting,
		Silence,
		Trace,
		Done,
		Notice,
		Notify,
		Quiet
	}

	public enum LoggerScope
	{
		Global,
		Local,
		/// <summary>
		/// Kept with the global loggers.
		/// </summary>
		Previous
	}
}
