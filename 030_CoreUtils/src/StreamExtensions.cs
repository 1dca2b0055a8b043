/*
 * Copies one stream into another through byte buffers taken from a shared thread-safe pool that
 * starts with two. Each copy takes a buffer, reads and writes until a read returns zero, and gives
 * the buffer back in finally, even on an exception or cancellation.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils
{
	public static class StreamExtensions
	{
		private static readonly ThreadSafeObjectPool<byte[]> BufferPool = new ThreadSafeObjectPool<byte[]>(() => new byte[81920], 2);

		public static void FastCopyTo(this Stream stream, Stream destination)
		{
			var buffer = BufferPool.TakeOne();
			try
			{
				int count;
				// A read of zero bytes marks the end of the source; a read may return fewer bytes
				// than the buffer holds, so only count bytes are written.
				while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
				{
					destination.Write(buffer, 0, count);
				}
			}
			finally
			{
				BufferPool.Return(buffer);
			}
		}

		public static async Task FastCopyToAsync(this Stream stream, Stream destination, CancellationToken cancellationToken)
		{
			var buffer = BufferPool.TakeOne();
			try
			{
				int count;
				// The token goes to every read and write, and ConfigureAwait(false) lets each step
				// resume without the caller's synchronization context.
				while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
				{
					await destination.WriteAsync(buffer, 0, count, cancellationToken).ConfigureAwait(false);
				}
			}
			finally
			{
				BufferPool.Return(buffer);
			}
		}
	}
}
