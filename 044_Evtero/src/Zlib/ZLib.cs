/*
 * Owns one native zlib stream handle, allocated in the constructor and freed on Dispose whatever
 * the disposing flag is. Each member forwards to ZLibNative.Instance with that handle. As zlib
 * requires, callers initialise for deflate or inflate, then set the buffers and byte counts, call
 * Deflate or Inflate repeatedly, call the matching End method, and finally dispose.
 */
using Evtero.Utils;

namespace Evtero.Zlib
{
    public class ZLib : Disposable
    {
        private readonly System.IntPtr _zStream;

        public ZLib()
        {
            // This requires ZLibNative.Instance to be assigned first.
            _zStream = ZLibNative.Instance.AllocZStream();
        }

        /// <summary>
        /// This overload leaves the window size to the native side.
        /// </summary>
        public ReturnCode DeflateInit(CompressionLevel level)
        {
            return ZLibNative.Instance.DeflateInit(_zStream, level);
        }

        public ReturnCode DeflateInit(CompressionLevel level, WindowBits windowBits)
        {
            return ZLibNative.Instance.DeflateInit(_zStream, level, windowBits);
        }

        public ReturnCode Deflate(FlushType flush)
        {
            return ZLibNative.Instance.Deflate(_zStream, flush);
        }

        public ReturnCode DeflateEnd()
        {
            return ZLibNative.Instance.DeflateEnd(_zStream);
        }

        public ReturnCode InflateInit(WindowBits windowBits)
        {
            return ZLibNative.Instance.InflateInit(_zStream, windowBits);
        }

        public ReturnCode Inflate(FlushType flush)
        {
            return ZLibNative.Instance.Inflate(_zStream, flush);
        }

        public ReturnCode InflateEnd()
        {
            return ZLibNative.Instance.InflateEnd(_zStream);
        }

        /// <summary>
        /// The buffer setters are write-only. The native side advances the pointers itself as it
        /// consumes input and produces output.
        /// </summary>
        public System.IntPtr InBuffer
        {
            set { ZLibNative.Instance.SetInBuffer(_zStream, value); }
        }

        public System.IntPtr OutBuffer
        {
            set { ZLibNative.Instance.SetOutBuffer(_zStream, value); }
        }

        /// <summary>
        /// After each call this shows how much output room is left. If it was set to 4096 and reads
        /// 3096, the call produced 1000 bytes.
        /// </summary>
        public int OutAvailableBytes
        {
            get { return ZLibNative.Instance.GetOutAvailableBytes(_zStream); }
            set { ZLibNative.Instance.SetOutAvailableBytes(_zStream, value); }
        }

        /// <summary>
        /// Read after each call to see how much input has not been consumed yet.
        /// </summary>
        public int InAvailableBytes
        {
            get { return ZLibNative.Instance.GetInAvailableBytes(_zStream); }
            set { ZLibNative.Instance.SetInAvailableBytes(_zStream, value); }
        }

        /// <summary>
        /// Maps zlib return codes to fixed English messages. Any code not listed gives "Unknown
        /// error".
        /// </summary>
        public static string GetErrorMessage(ReturnCode error)
        {
            switch (error)
            {
                case ReturnCode.Ok:
                    return "No error";
                case ReturnCode.StreamEnd:
                    return "End of stream reaced";
                case ReturnCode.NeedDict:
                    return "A preset dictionary is needed";
                case ReturnCode.StreamError:
                    return "Stream error";
                case ReturnCode.DataError:
                    return "Data was corrupted";
                case ReturnCode.MemError:
                    return "Out of memory";
                case ReturnCode.BufError:
                    return "Not enough room in provided buffer";
                case ReturnCode.VersionError:
                    return "Incompatible zlib library version";
                default:
                    return "Unknown error";
            }
        }

        protected override void Dispose(bool disposing)
        {
            ZLibNative.Instance.FreeZStream(_zStream);
        }
    }
}
