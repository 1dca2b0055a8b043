/*
 * Declares a source of random-value producers for any requested type.
 */
namespace Evtero.Utils
{
	public interface IRandomValueFactory
	{
		IRandomValue<T> GetRandomValue<T>();
	}
}
