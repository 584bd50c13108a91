namespace Obbelix.Helpers.Model
{
	/// <summary>
	/// Receives log output; the level tells callers how to present each message.
	/// </summary>
	public interface ILogger
	{
		void Message(string message, LoggerLevel level);
	}

	public enum LoggerLevel
	{
		Info,
		Success,
		Warning,
		Error
	}

	public enum LoggerScope
	{
		Global,
		Local
	}
}
