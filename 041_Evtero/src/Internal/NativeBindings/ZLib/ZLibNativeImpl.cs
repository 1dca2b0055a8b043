/*
 * Binds zlib's deflate and inflate entry points from libzlib.so and implements ZLibNative over a
 * ZStream block kept in unmanaged memory. A caller gets a zeroed block from AllocZStream and
 * initializes it with DeflateInit or InflateInit. Before each Deflate or Inflate call it sets
 * next_in, next_out and their byte counts, then reads the counts back to see how much input was
 * consumed and how much output was produced. It finishes with DeflateEnd or InflateEnd, then
 * FreeZStream. The IntPtr is cast straight to ZStream*, so zlib updates the same memory that the
 * getters read.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Evtero.Zlib;

namespace Evtero.Internal.NativeBindings.ZLib
{
	public class ZLibNativeImpl : ZLibNative
	{
		const string ZlibLibrary = "libzlib.so";
		
		/// <summary>
		/// deflateInit_ is the exported symbol behind zlib's deflateInit macro; it takes the
		/// version string and struct size so the library can check that the caller's layout matches
		/// its own.
		/// </summary>
		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deflateInit_")]
		unsafe static extern ReturnCode DeflateInit_(
			ZStream* strm,
			CompressionLevel level,
			string version,
			PInt zstreamSize
		);

		/// <summary>
		/// The PInt arguments are passed as pointer-sized values built from the constants below.
		/// </summary>
		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deflateInit2_")]
		unsafe static extern ReturnCode DeflateInit2_(
			ZStream* strm,
			CompressionLevel level,
			PInt method,
			WindowBits windowBits,
			PInt memLevel,
			PInt strategy,
			string version,
			PInt zstreamSize
		);

		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deflate")]
		unsafe static extern ReturnCode Deflate_(
			ZStream* strm,
			FlushType flush
		);

		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "deflateEnd")]
		unsafe static extern ReturnCode DeflateEnd_(
			ZStream* strm
		);

		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "inflateInit2_")]
		unsafe static extern ReturnCode InflateInit2_(
			ZStream* strm,
			WindowBits windowBits,
			[MarshalAs(UnmanagedType.LPStr)] string version,
			PInt zstreamSize
		);

		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "inflate")]
		unsafe static extern ReturnCode Inflate_(
			ZStream* strm,
			FlushType flush
		);

		[DllImport(ZlibLibrary, CallingConvention = CallingConvention.Cdecl, EntryPoint = "inflateEnd")]
		unsafe static extern ReturnCode InflateEnd_(
			ZStream* strm
		);

		/// <summary>
		/// zlib's init functions compare this string with their own version and return
		/// Z_VERSION_ERROR when the major number differs.
		/// </summary>
		const string ZLibVersion = "1.2.8";
		const int ZMethod = 8; // Z_DEFLATED
		const int ZStrategy = 0; // Z_DEFAULT_STRATEGY
		const int ZMemLevel = 8; // DEF_MEM_LEVEL

		public override unsafe IntPtr AllocZStream()
		{
			// The managed size of ZStream is also passed as zstreamSize to each init call, so any
			// layout difference from zlib's z_stream shows up as Z_VERSION_ERROR rather than
			// memory corruption.
			int zsSize = sizeof(ZStream);
			IntPtr data = Marshal.AllocHGlobal(zsSize);
			Unsafe.InitBlock((void*) data, 0, (uint) zsSize); // Don't leave stale values.
			return data;
		}

		/// <summary>
		/// This frees only the block itself; the internal state allocated by an init call is
		/// released by DeflateEnd or InflateEnd, which must run first.
		/// </summary>
		public override void FreeZStream(IntPtr zStream)
		{
			Marshal.FreeHGlobal(zStream);
		}

		/// <summary>
		/// Without windowBits, zlib's defaults apply: a 15-bit window and a zlib header.
		/// </summary>
		public override unsafe ReturnCode DeflateInit(IntPtr stream, CompressionLevel level)
		{
			return DeflateInit_(
				(ZStream*) stream,
				level,
				ZLibVersion,
				(PInt) sizeof(ZStream)
			);
		}

		/// <summary>
		/// windowBits selects the format, for example 15 for a zlib header, -15 for raw deflate and
		/// 31 for gzip, while method, memLevel and strategy stay fixed at 8, 8 and 0.
		/// </summary>
		public override unsafe ReturnCode DeflateInit(IntPtr stream, CompressionLevel level, WindowBits windowBits)
		{
			return DeflateInit2_(
				(ZStream*) stream,
				level,
				(PInt) ZMethod,
				windowBits,
				(PInt) ZMemLevel,
				(PInt) ZStrategy,
				ZLibVersion,
				(PInt) sizeof(ZStream)
			);
		}

		public override unsafe ReturnCode Deflate(IntPtr stream, FlushType flush)
		{
			return Deflate_(
				(ZStream*) stream,
				flush
			);
		}

		public override unsafe ReturnCode DeflateEnd(IntPtr stream)
		{
			return DeflateEnd_((ZStream*) stream);
		}

		public override unsafe ReturnCode InflateInit(IntPtr stream, WindowBits windowBits)
		{
			return InflateInit2_(
				(ZStream*) stream,
				windowBits,
				ZLibVersion,
				(PInt) sizeof(ZStream)
			);
		}

		public override unsafe ReturnCode Inflate(IntPtr stream, FlushType flush)
		{
			return Inflate_(
				(ZStream*) stream,
				flush
			);
		}

		public override unsafe ReturnCode InflateEnd(IntPtr stream)
		{
			return InflateEnd_((ZStream*) stream);
		}

		/// <summary>
		/// zlib advances next_in as it consumes input, so the buffer must stay allocated and
		/// unmoved until the calls that read it have finished.
		/// </summary>
		public override unsafe void SetInBuffer(IntPtr stream, IntPtr buffer)
		{
			((ZStream*) stream)->next_in = buffer;
		}

		public override unsafe void SetOutBuffer(IntPtr stream, IntPtr buffer)
		{
			((ZStream*) stream)->next_out = buffer;
		}

		/// <summary>
		/// The count goes through ulong, so a negative value would turn into a huge size; callers
		/// pass non-negative byte counts.
		/// </summary>
		public override unsafe void SetOutAvailableBytes(IntPtr stream, int bytes)
		{
			((ZStream*) stream)->avail_out = (PUInt) bytes;
		}

		/// <summary>
		/// After a call this is the unused space left in the output buffer. For example, a
		/// 4096-byte buffer with 1000 bytes left means 3096 bytes were produced.
		/// </summary>
		public override unsafe int GetOutAvailableBytes(IntPtr stream)
		{
			return (int) ((ZStream*) stream)->avail_out;
		}

		public override unsafe void SetInAvailableBytes(IntPtr stream, int bytes)
		{
			((ZStream*) stream)->avail_in = (PUInt) bytes;
		}

		/// <summary>
		/// After a call this is the number of input bytes zlib has not consumed yet.
		/// </summary>
		public override unsafe int GetInAvailableBytes(IntPtr stream)
		{
			return (int) ((ZStream*) stream)->avail_in;
		}
	}
}
