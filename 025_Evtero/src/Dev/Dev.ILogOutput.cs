/*
 * Declares an output that writes one line from a format string and its arguments.
 */
namespace Evtero.Dev
{
	public interface ILogOuput
	{
		void WriteLine(string format, params object[] args);
	}
}
