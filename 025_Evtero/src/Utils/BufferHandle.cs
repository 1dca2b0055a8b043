/*
 * Pairs a native pointer with a bucket index.
 */
namespace Evtero.Utils
{
	public struct BufferHandle
	{
		public System.IntPtr Pointer;
		public int BucketIndex;
	}
}
