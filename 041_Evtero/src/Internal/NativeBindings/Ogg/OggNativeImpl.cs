/*
 * Binds the Tremor vorbisfile library and lets it decode Ogg Vorbis from a managed OggIoSystem.
 * Open allocates unmanaged memory for the vorbisfile state and registers static read, seek and
 * tell callbacks, with the io system's handle as the data source. Tremor passes that handle back
 * to each callback, which casts it to the OggIoSystem. The returned file pointer is the state that
 * every other call uses, and only Close frees it. Times cross the boundary in milliseconds and are
 * exposed as seconds.
 */
using System;
using System.Runtime.InteropServices;
using Evtero.Audio.Ogg;
using Evtero.Utils;

namespace Evtero.Internal.NativeBindings.Ogg
{
    public class OggNativeImpl : OggNative
    {
        const string VorbisFileLibrary = "libtremor.so";

        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_clear")]
        private static extern int NativeClear(IntPtr vf);
		
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_seekable")]
        private static extern int NativeIsSeekable(IntPtr vf);
		
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_open_callbacks")]
        private static extern int NativeOpenCallbacks(IntPtr instance, IntPtr vf, IntPtr initial, PInt ibytes, NativeCallbacks callbacks);
		
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_fopen")]
        private static extern int NativeFOpen([In] string path, IntPtr vf);

        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_info")]
        private static extern IntPtr NativeGetInfo(IntPtr vf, PInt link);
		
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_comment")]
        private static extern IntPtr NativeGetComment(IntPtr vf, PInt link);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_pcm_total")]
        private static extern long NativeGetLength(IntPtr vf, PInt i);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_raw_total")]
        private static extern long NativeGetRawLength(IntPtr vf, PInt i);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_pcm_seek_page")]
        private static extern int NativeSeek(IntPtr vf, long pos);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_pcm_tell")]
        private static extern long NativeGetPosition(IntPtr vf);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_time_seek_page")]
        private static extern int NativeSeekTime(IntPtr vf, long pos);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_time_tell")]
        private static extern long NativeGetTime(IntPtr vff);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_time_total")]
        private static extern long NativeGetDuration(IntPtr vf, PInt i);
        
        [DllImport(VorbisFileLibrary, CallingConvention=CallingConvention.Cdecl, EntryPoint = "ov_read")]
        private static extern int NativeRead(IntPtr vf, IntPtr buffer, PInt length, PInt bigendianp, PInt word, PInt sgned, out PInt bitstream);
        
        /// <summary>
        /// Each callback is wrapped once in a static field, so every opened file shares the same
        /// three function pointers.
        /// </summary>
        static readonly DelegatePointer<ReadFunctionDelegate> ReadDelegate = (ReadFunctionDelegate)RawStreamRead;
        static readonly DelegatePointer<SeekFunctionDelegate> SeekDelegate = (SeekFunctionDelegate)RawStreamSeek;
        static readonly DelegatePointer<TellFunctionDelegate> TellDelegate = (TellFunctionDelegate)RawStreamTell;

        /// <summary>
        /// The caller owns the buffer from here on, and only Close releases it, after ov_clear. No
        /// initial bytes are supplied, so Tremor reads everything through the callbacks.
        /// </summary>
        public override unsafe int Open(OggIoSystem ioSystem, out IntPtr file)
        {
            file = Marshal.AllocHGlobal(sizeof(NativeOggVorbisFile));
            var callbacks = new NativeCallbacks
            {
                ReadFunction = ReadDelegate.Pointer,
                SeekFunction = SeekDelegate.Pointer,
                TellFunction = TellDelegate.Pointer
            };
            return NativeOpenCallbacks(ioSystem.Handle, file, IntPtr.Zero, (PInt) 0, callbacks);
        }

        /// <summary>
        /// bitstream receives the logical bitstream index that ov_read reports for the decoded
        /// data. The return value is the byte count, or a negative vorbisfile error code.
        /// </summary>
        public override int Read(IntPtr file, IntPtr buffer, int length, int bigendianp, int word, int sgned, out int bitstream)
        {
            PInt bitStreamInt;
            int ret = NativeRead(file, buffer, length, bigendianp, word, sgned, out bitStreamInt);
            bitstream = bitStreamInt;
            return ret;
        }

        /// <summary>
        /// Any nonzero result from ov_seekable maps to true.
        /// </summary>
        public override bool IsSeekable(IntPtr file)
        {
            return NativeIsSeekable(file) != 0;
        }

        public override long Seek(IntPtr file, long offset)
        {
            return NativeSeek(file, offset);
        }

        /// <summary>
        /// Passes -1 as the link, which vorbisfile reads as the current bitstream. The returned
        /// pointer refers to memory inside the file state, and the native long fields are narrowed
        /// to int.
        /// </summary>
        public override unsafe void GetInfo(IntPtr file, out VorbisInfo info)
        {
            var npVorbis = (NativeVorbisInfo*) (void*) NativeGetInfo(file, -1);
            info.Version = npVorbis->Version;
            info.Channels = npVorbis->Channels;
            info.Rate = (int) npVorbis->Rate;
            info.BitrateLower = (int) npVorbis->BitrateLower;
            info.BitrateNominal = (int) npVorbis->BitrateNominal;
            info.BitrateUpper = (int) npVorbis->BitrateUpper;
            info.BitrateWindow = (int) npVorbis->BitrateWindow;
            info.CodecSetup = npVorbis->CodecSetup;
        }

        /// <summary>
        /// Passing -1 asks for the PCM sample total across all links.
        /// </summary>
        public override long GetLength(IntPtr file)
        {
            return NativeGetLength(file, -1);
        }

        /// <summary>
        /// Seconds become milliseconds for Tremor, so 1.5f seeks to 1500. The cast drops any
        /// fraction of a millisecond.
        /// </summary>
        public override long SeekTime(IntPtr file, float time)
        {
            return NativeSeekTime(file, (long) (time * 1000));
        }

        /// <summary>
        /// Tremor's millisecond position is scaled to seconds; 2500 becomes 2.5.
        /// </summary>
        public override float GetPositionTime(IntPtr file)
        {
            return NativeGetTime(file) * 0.001f;
        }

        /// <summary>
        /// The -1 link asks for the whole stream's duration, again converted from milliseconds.
        /// </summary>
        public override float GetDuration(IntPtr file)
        {
            return NativeGetDuration(file, -1) * 0.001f;
        }

        /// <summary>
        /// Clears the vorbisfile state and then frees the buffer allocated in Open, so the pointer
        /// is invalid afterwards.
        /// </summary>
        public override int Close(IntPtr file)
        {
            int ret = NativeClear(file);
            Marshal.FreeHGlobal(file);
            return ret;
        }
        
        /// <summary>
        /// The argument order follows vorbisfile's read callback, so ptr, the last argument, is the
        /// data source. The io system's count is wrapped as an IntPtr for Tremor.
        /// </summary>
        static IntPtr RawStreamRead(IntPtr data, IntPtr size, IntPtr nmemb, IntPtr ptr)
        {
            return new IntPtr(NativeObject.Cast<OggIoSystem>(ptr).RawStreamRead(data, (int)size, (int)nmemb));
        }
		
        /// <summary>
        /// The io system's position is returned to Tremor wrapped in an IntPtr.
        /// </summary>
        static IntPtr RawStreamTell(IntPtr ptr)
        {
            return new IntPtr(NativeObject.Cast<OggIoSystem>(ptr).RawStreamTell());
        }
		
        /// <summary>
        /// offset and whence go straight to the io system, and its int result returns to Tremor
        /// unchanged.
        /// </summary>
        static int RawStreamSeek(IntPtr ptr, long offset, int whence)
        {
            return NativeObject.Cast<OggIoSystem>(ptr).RawStreamSeek(offset, whence);
        }
    }
}
