using System;
using System.IO;
using Evtero.Utils;

namespace Evtero.Audio.Mp3
{
	/// <summary> The MPEG audio decoder the platform binds; NativeInitializer sets Instance. </summary>
	public abstract class Mp3Native
	{
		public static Mp3Native Instance;

		public abstract int Init();

		public abstract IntPtr GetHandle();

		/// <summary> Makes the handle read through Mp3IoSystem's callbacks. </summary>
		public abstract int ReplaceCallbacks(IntPtr mpg123Ptr);

		public abstract int Open(IntPtr mpg123Ptr, IntPtr ioSystemPtr);

		public abstract int GetFormat(IntPtr mpg123Ptr, ref long rate, ref int channels, ref int encoding);

		/// <summary> Length in samples a channel. </summary>
		public abstract int GetLength(IntPtr mpg123Ptr);

		public abstract int GetFrameLength(IntPtr mpg123Ptr);

		public abstract bool IsSeekable(IntPtr mpg123Ptr);

		public abstract int Close(IntPtr mpg123Ptr);

		public abstract unsafe int Read(IntPtr mpg123Ptr, byte* buffer, int size, out IntPtr byteReadPnt);

		public abstract int GetEncodingSize(int encoding);

		public abstract int TellFrame(IntPtr mpg123Ptr);

		public abstract double GetFrameDuration(IntPtr mpg123Ptr);

		public abstract void SeekToFrame(IntPtr mpg123Ptr, float time);

		public abstract int Seek(IntPtr mpg123Ptr, int sampleOffset);
	}

	/// <summary>
	/// The stream the MPEG decoder reads through its callbacks; its Handle is the io handle the
	/// native side hands back. Disposing it closes the stream.
	/// </summary>
	public class Mp3IoSystem : NativeObject
	{
		private readonly Stream _stream;
		private readonly byte[] _buffer;

		public Mp3IoSystem(Stream stream, int bufferSize)
		{
			_stream = stream;
			_buffer = new byte[Math.Max(bufferSize, 1)];
		}

		/// <summary> Reads up to size bytes into buffer; gives the bytes read, 0 at the end. </summary>
		public int RawStreamRead(IntPtr buffer, int size)
		{
			int total = 0;
			while (total < size)
			{
				int read = _stream.Read(_buffer, 0, Math.Min(_buffer.Length, size - total));
				if (read <= 0)
				{
					break;
				}
				System.Runtime.InteropServices.Marshal.Copy(_buffer, 0, buffer + total, read);
				total += read;
			}
			return total;
		}

		/// <summary> lseek semantics: gives the new position, or -1 when the stream cannot seek. </summary>
		public long RawStreamSeek(int offset, int whence)
		{
			if (!_stream.CanSeek)
			{
				return -1;
			}
			var origin = whence == 1 ? SeekOrigin.Current : whence == 2 ? SeekOrigin.End : SeekOrigin.Begin;
			return _stream.Seek(offset, origin);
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

	/// <summary>
	/// Decodes MPEG audio layer III to 16-bit PCM through Mp3Native. Frames are found by the
	/// decoder itself; IsCompatible only looks for an ID3 tag or a frame sync at the start.
	/// </summary>
	public sealed class Mp3Mpg123Decoder : Disposable, IAudioDecoder
	{
		private readonly IntPtr _handle;
		private readonly Mp3IoSystem _ioSystem;
		private Mpg123Info _info;

		public static bool IsCompatible(Stream stream)
		{
			var head = new byte[3];
			if (stream.Read(head, 0, 3) < 3)
			{
				return false;
			}
			bool id3 = head[0] == 'I' && head[1] == 'D' && head[2] == '3';
			bool sync = head[0] == 0xFF && (head[1] & 0xE0) == 0xE0;
			return id3 || sync;
		}

		public static Mp3Mpg123Decoder CreateMp3Mpg123Decoder(Stream stream, int bufferSize)
		{
			Mp3Native native = Mp3Native.Instance;
			native.Init();
			IntPtr handle = native.GetHandle();
			if (handle == IntPtr.Zero)
			{
				return null;
			}
			var ioSystem = new Mp3IoSystem(stream, bufferSize);
			if (native.ReplaceCallbacks(handle) != (int)Mpg123Errors.MPG123_OK || native.Open(handle, ioSystem.Handle) != (int)Mpg123Errors.MPG123_OK)
			{
				native.Close(handle);
				ioSystem.Dispose();
				return null;
			}
			return new Mp3Mpg123Decoder(handle, ioSystem);
		}

		private Mp3Mpg123Decoder(IntPtr handle, Mp3IoSystem ioSystem)
		{
			_handle = handle;
			_ioSystem = ioSystem;
			Mp3Native native = Mp3Native.Instance;
			native.GetFormat(handle, ref _info.Rate, ref _info.Channels, ref _info.Encoding);
			_info.IsSeekable = native.IsSeekable(handle);
			_info.SampleLength = native.GetLength(handle);
			_info.FrameLenght = native.GetFrameLength(handle);
			_info.EncodingSize = native.GetEncodingSize(_info.Encoding);
			_info.FrameDuration = native.GetFrameDuration(handle);
		}

		public PcmFormat Format => new PcmFormat((int)_info.Rate, _info.EncodingSize * 8, _info.Channels);

		public long PcmLength => (long)_info.SampleLength * _info.Channels * _info.EncodingSize;

		public float Duration => _info.Rate > 0 ? (float)_info.SampleLength / _info.Rate : 0.0f;

		public float PositionTime => (float)(Mp3Native.Instance.TellFrame(_handle) * _info.FrameDuration);

		public unsafe int Read(byte[] buffer, int offset, int length)
		{
			if (length <= 0)
			{
				return 0;
			}
			fixed (byte* ptr = &buffer[offset])
			{
				int result = Mp3Native.Instance.Read(_handle, ptr, length, out IntPtr done);
				if (result != (int)Mpg123Errors.MPG123_OK && result != (int)Mpg123Errors.MPG123_DONE && result != (int)Mpg123Errors.MPG123_NEW_FORMAT)
				{
					Dev.Log.Error("mpg123 error {0}", result);
					return 0;
				}
				return (int)done;
			}
		}

		public bool CanSeek()
		{
			return !IsDisposed && _info.IsSeekable;
		}

		/// <summary> offset is in bytes of decoded PCM; gives the new offset in bytes. </summary>
		public long Seek(long offset)
		{
			int frame = _info.Channels * _info.EncodingSize;
			int samples = Mp3Native.Instance.Seek(_handle, (int)(offset / Math.Max(frame, 1)));
			return (long)samples * frame;
		}

		public void SeekTime(float time)
		{
			Mp3Native.Instance.SeekToFrame(_handle, time);
		}

		protected override void Dispose(bool disposing)
		{
			Mp3Native.Instance.Close(_handle);
			if (disposing)
			{
				_ioSystem.Dispose();
			}
		}
	}
}
