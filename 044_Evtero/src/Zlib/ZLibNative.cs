/*
 * Abstract bridge to native zlib. ZLib makes every call through the static Instance, passing the
 * stream handle from AllocZStream. A concrete subclass must be assigned before the first ZLib is
 * created, since the constructor already calls AllocZStream. Byte counts and buffers go through
 * getter and setter methods rather than a managed copy of the stream struct.
 */
namespace Evtero.Zlib
{
    public abstract class ZLibNative
    {
        /// <summary>
        /// Null until assigned; creating a ZLib before then throws a NullReferenceException.
        /// </summary>
        internal static ZLibNative Instance;

        /// <summary>
        /// The returned handle is what every other method takes as its stream argument, and it is
        /// released with FreeZStream.
        /// </summary>
        public abstract System.IntPtr AllocZStream();

        public abstract void FreeZStream(System.IntPtr zStream);

        public abstract ReturnCode Deflate (System.IntPtr stream, FlushType flush);

        public abstract ReturnCode DeflateEnd(System.IntPtr stream);

        public abstract ReturnCode DeflateInit(System.IntPtr stream, CompressionLevel level);

        public abstract ReturnCode DeflateInit(System.IntPtr stream, CompressionLevel level, WindowBits windowBits);

        public abstract ReturnCode Inflate(System.IntPtr stream, FlushType flush);

        public abstract ReturnCode InflateEnd(System.IntPtr stream);

        public abstract ReturnCode InflateInit(System.IntPtr stream, WindowBits windowBits);

        /// <summary>
        /// These set the native stream's next-input and next-output pointers.
        /// </summary>
        public abstract void SetInBuffer(System.IntPtr stream, System.IntPtr buffer);

        public abstract void SetOutBuffer(System.IntPtr stream, System.IntPtr buffer);

        /// <summary>
        /// These are the available-output and available-input counts that zlib lowers as it works.
        /// </summary>
        public abstract void SetOutAvailableBytes(System.IntPtr stream, int bytes);

        public abstract int GetOutAvailableBytes(System.IntPtr stream);

        public abstract void SetInAvailableBytes(System.IntPtr stream, int bytes);

        public abstract int GetInAvailableBytes(System.IntPtr stream);
    }
}
