/*
 * Declares reading into a native buffer, given its size, an offset and a count.
 */
namespace Evtero.Utils
{
	public interface IStreamUnmanaged
	{
		int Read(System.IntPtr buffer, int bufferSize, int offset, int count);
	}
}
