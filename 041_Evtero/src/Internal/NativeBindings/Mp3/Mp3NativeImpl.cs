/*
 * Forwards mpg123 operations from the Mp3Native contract to NativeMpg123Methods and supplies the
 * stream callbacks that let mpg123 read through a managed Mp3IoSystem. ReplaceCallbacks installs
 * the static read and seek delegates on a handle. After that, Open passes the io system pointer,
 * and those callbacks cast it back to the Mp3IoSystem on each read or seek.
 */
using System;
using Evtero.Audio.Mp3;
using Evtero.Utils;

namespace Evtero.Internal.NativeBindings.Mp3
{
    public class Mp3NativeImpl : Mp3Native
    {
        /// <summary>
        /// Static fields keep one instance of each callback, shared by every handle; the clear
        /// callback is passed as null.
        /// </summary>
        static readonly ReadFunctionDelegate ReadDelegate = new ReadFunctionDelegate(RawStreamRead);
        static readonly SeekFunctionDelegate SeekDelegate = new SeekFunctionDelegate(RawStreamSeek);
        static readonly ClearFunctionDelegate ClearDelegate = null;

        public override int Init()
        {
            return NativeMpg123Methods.Init();
        }

        public override IntPtr GetHandle()
        {
            return NativeMpg123Methods.GetHandle(null, 0);
        }

        public override int ReplaceCallbacks(IntPtr mpg123Ptr)
        {
            return NativeMpg123Methods.SetCallbacks(mpg123Ptr, ReadDelegate, SeekDelegate, ClearDelegate);
        }

        public override int Open(IntPtr mpg123Ptr, IntPtr ioSystemPtr)
        {
            return NativeMpg123Methods.Open(mpg123Ptr, ioSystemPtr);
        }

        public override int GetFormat(IntPtr mpg123Ptr, ref long rate, ref int channels, ref int encoding)
        {
            return NativeMpg123Methods.GetFormat(mpg123Ptr, ref rate, ref channels, ref encoding);
        }

        public override int GetLength(IntPtr mpg123Ptr)
        {
            return NativeMpg123Methods.GetLength(mpg123Ptr);
        }
        
        public override int GetFrameLength(IntPtr mpg123Ptr)
        {
            return NativeMpg123Methods.GetFrameLength(mpg123Ptr);
        }

        /// <summary>
        /// A scan result of 0 counts as seekable, and any other code reports false.
        /// </summary>
        public override bool IsSeekable(IntPtr mpg123Ptr)
        {
            return NativeMpg123Methods.Scan(mpg123Ptr) == 0;
        }

        public override int Close(IntPtr mpg123Ptr)
        {
            return NativeMpg123Methods.Close(mpg123Ptr);
        }

        public override unsafe int Read(IntPtr mpg123Ptr, byte* buffer, int size, out IntPtr byteReadPnt)
        {
            return NativeMpg123Methods.Read(mpg123Ptr, buffer, size, out byteReadPnt);
        }

        public override int GetEncodingSize(int encoding)
        {
            return NativeMpg123Methods.GetEncodingSize(encoding);
        }

        /// <summary>
        /// The native frame position is narrowed to int by an explicit cast.
        /// </summary>
        public override int TellFrame(IntPtr mpg123Ptr)
        {
            return (int) NativeMpg123Methods.TellFrame(mpg123Ptr);
        }

        public override double GetFrameDuration(IntPtr mpg123Ptr)
        {
            return NativeMpg123Methods.GetFrameDuration(mpg123Ptr);
        }
        
        /// <summary>
        /// The native side first converts the time to a frame offset, and the seek then uses whence
        /// 0, which counts from the start of the stream.
        /// </summary>
        public override void SeekToFrame(IntPtr mpg123Ptr, float time)
        {
            int to = NativeMpg123Methods.GetFrameOffsetByTime(mpg123Ptr, time);
            NativeMpg123Methods.SeekToFrame(mpg123Ptr, to, 0);
        }
        
        /// <summary>
        /// sampleOffset is also taken from the start, since whence is 0.
        /// </summary>
        public override int Seek(IntPtr mpg123Ptr, int sampleOffset)
        {
            return NativeMpg123Methods.Seek(mpg123Ptr, sampleOffset, 0);
        }

        /// <summary>
        /// pointer is the io system pointer given to Open, and the IntPtr size is narrowed to int
        /// before the read.
        /// </summary>
        static int RawStreamRead(IntPtr pointer, IntPtr bufferPointer, IntPtr size)
        {
            return NativeObject.Cast<Mp3IoSystem>(pointer).RawStreamRead(bufferPointer, (int)size);
        }

        static long RawStreamSeek(IntPtr pointer, int offset, int whence)
        {
            return NativeObject.Cast<Mp3IoSystem>(pointer).RawStreamSeek(offset, whence);
        }
    }
}
