/*
 * Declares getting a value between min and max through an out parameter.
 */
namespace Evtero.Utils
{
	public interface IRandomValue<T>
	{
		void Get(T min, T max, out T result);
	}
}
