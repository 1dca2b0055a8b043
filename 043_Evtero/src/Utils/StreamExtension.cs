using System.IO;
using System.Threading;

namespace Evtero.Utils
{
	public static class StreamExtension
	{
		/// <summary>
		/// Reads up to length bytes from the current position; fewer when the stream ends first.
		/// </summary>
		public static byte[] ToByteArray(this Stream stream, int length)
		{
			var bytes = new byte[length];
			int read = stream.ReadAtLeast(bytes, length, false);
			if (read < length)
				System.Array.Resize(ref bytes, read);
			return bytes;
		}

		/// <summary>
		/// Reads the rest of the stream, checking the token between blocks.
		/// </summary>
		public static byte[] ToByteArray(this Stream stream, ref CancellationToken cancellationToken)
		{
			var result = new MemoryStream();
			var buffer = new byte[81920];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				cancellationToken.ThrowIfCancellationRequested();
				result.Write(buffer, 0, read);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The stream's bytes from its start to its length: its own array when that is exactly
		/// them, else a copy.
		/// </summary>
		public static byte[] GetByteArray(this MemoryStream stream)
		{
			if (stream.TryGetBuffer(out var segment) && segment.Offset == 0 && segment.Array.Length == stream.Length)
				return segment.Array;
			return stream.ToArray();
		}

		/// <summary>
		/// A view of the stream that leaves it open when the view is disposed, for a consumer that
		/// disposes what it is given while the stream's owner still needs it.
		/// </summary>
		public static Stream AsNotOwningStream(this Stream stream)
		{
			return new NotOwningStream(stream);
		}

		private sealed class NotOwningStream : Stream
		{
			private readonly Stream _stream;

			public NotOwningStream(Stream stream)
			{
				_stream = stream;
			}

			public override bool CanRead => _stream.CanRead;
			public override bool CanSeek => _stream.CanSeek;
			public override bool CanWrite => _stream.CanWrite;
			public override long Length => _stream.Length;

			public override long Position
			{
				get => _stream.Position;
				set => _stream.Position = value;
			}

			public override void Flush() => _stream.Flush();
			public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
			public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);
			public override void SetLength(long value) => _stream.SetLength(value);
			public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
		}
	}
}
