/*
 * Declares a sink that receives a log level, a message and its argument array.
 */
namespace Evtero.Dev
{
	public interface ILogHandler
	{
		void Log(LogLevel logLevel, string message, object[] args);
	}
}
