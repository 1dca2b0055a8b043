/*
 * Declares read access to an array, covariant in its element type.
 */
namespace Evtero.Utils
{
	public interface IArrayHolder<out T>
	{
		T[] Array
		{
			get;
		}
	}
}
