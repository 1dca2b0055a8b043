using Evtero.Utils;
using System;
using System.Runtime.InteropServices;

namespace Evtero.Video.Bink {
    public class BinkIoSystem : NativeObject {
        /// <summary>
        /// Shared stream; a reference is added here and released on dispose.
        /// </summary>
        private readonly System.IO.Stream _stream;
        private byte[] _buffer;

        public BinkIoSystem(System.IO.Stream stream, int bufferSize) {
            _stream = stream;
            _stream.AddReference();

            _buffer = new byte[bufferSize];
        }

        /// <summary>
        /// ReadFrame callback.
        /// </summary>		
        /// <param name="framenum">Video being read.</param>		
        /// <param name="origofs">The offset to read from.</param>
        /// <param name="dest">The destination buffer.</param>
        /// <param name="size">The amount to read.</param>
        /// <returns></returns>
        /// <remarks>			
        /// On disk, frames are padded to 2K (0x800) bytes.This
        /// guarantees that you can use unbuffered file access for hardware
        /// requiring sector alignments (including Microsoft® Xbox 360®).
        /// However, your size requested in this function will not always allow
        /// for ReadFile/ReadFileEx with buffered file access, and in some cases
        /// (like when the end of the file is reached) will not even be 2K
        /// aligned. To safely read these files using ReadFile, you can use code
        /// like this:
        /// 
        /// if ( size & 3047 )
        /// {
        /// uint32_t newsize = (size+2048) & ~2047;
        /// if ( origofs != -1 )
        /// SetFilePointer( (HANDLE)videoinproc, origofs, NULL, FILE_BEGIN );
        /// ReadFile( (HANDLE)videoinproc, dest, newsize, &actual, NULL );
        /// } 
        /// else 
        /// {
        /// if ( origofs != -1 )
        /// SetFilePointer( (HANDLE)videoinproc, origofs, NULL, FILE_BEGIN );
        /// ReadFile( (HANDLE)videoinproc, dest, size, &actual, NULL );
        /// }
        /// 
        /// Note that the ReadFileEx API has an issue on Xbox 360: if you
        /// request more than the remaining bytes in the file - even if you
        /// pass ReadFileEx the expected bytes read - it will do nothing and
        /// not even call your completion routine.This means that you need
        /// to ensure that you are always 2K aligned when using that API
        /// instead.
        /// </remarks>
        public uint ReadFrame(uint framenum, long origofs, IntPtr dest, UInt64 size) {
            return Read(origofs, dest, size);
        }

        public uint ReadHeader(long offset, IntPtr destionation, ulong size) {
            return Read(offset, destionation, size);
        }

        /// <summary>
        /// Grows the scratch buffer to fit the request and never shrinks it. An offset of -1 means
        /// read from the current position. The return value is the byte count actually read, which
        /// can be less than requested at the end of the stream.
        /// </summary>
        private uint Read(long offset, IntPtr destination, UInt64 size) {
            // Sizes above int.MaxValue overflow the cast used for the read.
            if (_buffer.Length < (long) size) {
                _buffer = new byte[size];
            }

            if (offset != -1) {
                _stream.Seek(offset, System.IO.SeekOrigin.Begin);
            }
            // The stream's Read may return fewer bytes than asked; only those bytes are copied.
            var bytesRead = _stream.Read(_buffer, 0, (int) size);
            Marshal.Copy(_buffer, 0, destination, bytesRead);
            return (uint)bytesRead;
        }

        /// <summary>
        /// Base dispose runs before the stream is released.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                _stream.Release();
            }
        }
    }
}
