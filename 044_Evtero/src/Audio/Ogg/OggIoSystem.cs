using System;
using System.IO;
using System.Runtime.InteropServices;
using Evtero.Utils;

namespace Evtero.Audio.Ogg
{
	/// <summary>
	/// The stream the Vorbis decoder reads through its callbacks, with stdio semantics: read
	/// elements, seek from start, current position or end, and tell. Its Handle is the
	/// datasource the native side hands back. Disposing it closes the stream.
	/// </summary>
	public class OggIoSystem : NativeObject
	{
		private readonly Stream _stream;
		private readonly byte[] _buffer;

		public OggIoSystem(Stream stream, int bufferSize)
		{
			_stream = stream;
			_buffer = new byte[Math.Max(bufferSize, 1)];
		}

		/// <summary> Reads up to nmemb elements of size bytes into data; gives the whole elements read. </summary>
		public int RawStreamRead(IntPtr data, int size, int nmemb)
		{
			if (size <= 0 || nmemb <= 0)
			{
				return 0;
			}
			long wanted = (long)size * nmemb;
			long total = 0;
			while (total < wanted)
			{
				int read = _stream.Read(_buffer, 0, (int)Math.Min(_buffer.Length, wanted - total));
				if (read <= 0)
				{
					break;
				}
				Marshal.Copy(_buffer, 0, data + (int)total, read);
				total += read;
			}
			return (int)(total / size);
		}

		/// <summary> whence: 0 from the start, 1 from the current position, 2 from the end. -1 when the stream cannot seek. </summary>
		public int RawStreamSeek(long offset, int whence)
		{
			if (!_stream.CanSeek)
			{
				return -1;
			}
			var origin = whence == 1 ? SeekOrigin.Current : whence == 2 ? SeekOrigin.End : SeekOrigin.Begin;
			_stream.Seek(offset, origin);
			return 0;
		}

		public long RawStreamTell()
		{
			return _stream.CanSeek ? _stream.Position : -1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_stream.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary> The Vorbis file decoder the platform binds; NativeInitializer sets Instance. </summary>
	public abstract class OggNative
	{
		public static OggNative Instance;

		public abstract int Open(OggIoSystem ioSystem, out IntPtr file);

		public abstract int Read(IntPtr file, IntPtr buffer, int length, int bigendianp, int word, int sgned, out int bitstream);

		public abstract bool IsSeekable(IntPtr file);

		public abstract long Seek(IntPtr file, long offset);

		public abstract long SeekTime(IntPtr file, float time);

		public abstract void GetInfo(IntPtr file, out VorbisInfo info);

		public abstract long GetLength(IntPtr file);

		public abstract float GetPositionTime(IntPtr file);

		public abstract float GetDuration(IntPtr file);

		public abstract int Close(IntPtr file);
	}
}
