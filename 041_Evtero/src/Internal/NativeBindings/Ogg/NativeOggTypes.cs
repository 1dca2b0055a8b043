using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.Ogg
{
	/// <summary> fread-like: reads nmemb elements of size bytes from the datasource into data. </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate IntPtr ReadFunctionDelegate(IntPtr data, IntPtr size, IntPtr nmemb, IntPtr datasource);

	/// <summary> ov_callbacks: the datasource's read, seek, close and tell, in that order. </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct NativeCallbacks
	{
		public IntPtr ReadFunction;
		public IntPtr SeekFunction;
		public IntPtr CloseFunction;
		public IntPtr TellFunction;
	}

	/// <summary> vorbis_info: C longs are pointer-sized here. </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct NativeVorbisInfo
	{
		public int Version;
		public int Channels;
		public nint Rate;
		public nint BitrateUpper;
		public nint BitrateNominal;
		public nint BitrateLower;
		public nint BitrateWindow;
		public IntPtr CodecSetup;
	}

	/// <summary>
	/// Room for an OggVorbis_File, which the decoder fills and only it reads; it is larger than
	/// the struct on every platform the library is built for.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct NativeOggVorbisFile
	{
		public fixed byte Data[2048];
	}
}
