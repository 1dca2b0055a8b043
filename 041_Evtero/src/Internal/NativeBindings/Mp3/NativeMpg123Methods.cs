/*
 * Binds libmpg123 for an MP3 decoder whose input arrives through callbacks rather than a file. The
 * expected order is Init, then GetHandle, then SetCallbacks before Open with an io handle.
 * Queries, Read and seeks follow, and Close comes last. Names here follow the engine's meaning,
 * and EntryPoint gives the real C function names.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.Mp3
{
	/// <summary> read(2)-like: the io handle, the destination and its size; gives the bytes read. </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate int ReadFunctionDelegate(IntPtr handle, IntPtr buffer, IntPtr size);

	/// <summary> lseek(2)-like: the io handle, offset and whence; gives the new position. </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate long SeekFunctionDelegate(IntPtr handle, int offset, int whence);

	/// <summary> Called when the decoder lets go of the io handle. </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void ClearFunctionDelegate(IntPtr handle);

	/// <summary> The libmpg123 calls the MPEG decoder binds. </summary>
	internal static unsafe class NativeMpg123Methods
	{
		/// <summary>
		/// DllImport resolves this bare name with the platform's usual prefix and suffix.
		/// </summary>
		private const string Library = "mpg123";

		/// <summary>
		/// Sets up the library's global state once, before any handle is made.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_init")]
		public static extern int Init();

		/// <summary>
		/// A null decoder selects the default one. error is a pointer to an int for an error code,
		/// and zero asks for none.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_new")]
		public static extern IntPtr GetHandle(string decoder, nint error);

		/// <summary>
		/// Delegates passed here are called by native code later, so they must stay referenced
		/// while the handle is open or the garbage collector may collect them.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_replace_reader_handle")]
		public static extern int SetCallbacks(IntPtr handle, ReadFunctionDelegate read, SeekFunctionDelegate seek, ClearFunctionDelegate cleanup);

		/// <summary>
		/// ioHandle is the value the read, seek and cleanup callbacks receive.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_open_handle")]
		public static extern int Open(IntPtr handle, IntPtr ioHandle);

		/// <summary>
		/// Gives the output's sample rate, channel count and encoding.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_getformat")]
		public static extern int GetFormat(IntPtr handle, ref long rate, ref int channels, ref int encoding);

		/// <summary>
		/// The total length in samples per channel; it is only exact after Scan.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_length")]
		public static extern int GetLength(IntPtr handle);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_framelength")]
		public static extern int GetFrameLength(IntPtr handle);

		/// <summary>
		/// Reads the whole stream so that lengths and seeks become exact.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_scan")]
		public static extern int Scan(IntPtr handle);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_close")]
		public static extern int Close(IntPtr handle);

		/// <summary>
		/// Decodes up to size bytes into buffer, and done gives how many were written.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_read")]
		public static extern int Read(IntPtr handle, byte* buffer, nint size, out IntPtr done);

		/// <summary>
		/// Bytes per sample of one channel for the given encoding.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_encsize")]
		public static extern int GetEncodingSize(int encoding);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_tellframe")]
		public static extern long TellFrame(IntPtr handle);

		/// <summary>
		/// The duration of one frame in seconds, used with TellFrame to get a time.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_tpf")]
		public static extern double GetFrameDuration(IntPtr handle);

		/// <summary>
		/// The frame offset for a time in seconds, to pass to SeekToFrame.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_timeframe")]
		public static extern int GetFrameOffsetByTime(IntPtr handle, double seconds);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_seek_frame")]
		public static extern long SeekToFrame(IntPtr handle, long frameOffset, int whence);

		/// <summary>
		/// Seeks by sample offset, with whence as in lseek.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mpg123_seek")]
		public static extern int Seek(IntPtr handle, long sampleOffset, int whence);
	}
}
