/*
 * Log severity levels from Critical to All, and the callback type that receives a level with its
 * message.
 */
namespace DogaRec.Common
{
	public delegate void LogCallback(LogLevel logLevel, string message);

	public enum LogLevel
	{
		Critical,
		Error,
		Warning,
		Info,
		Debug,
		Debug2,
		All
	}
}
