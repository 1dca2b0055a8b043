/*
 * Declares a factory method that creates an object of the given type.
 */
namespace Evtero.Utils
{
	public interface ICreator<TObject>
	{
		TObject Create();
	}
}
