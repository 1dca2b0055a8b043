using System;
using Evtero.Zlib;

namespace Evtero.Internal.NativeBindings.ZLib
{
    /// <summary>
    /// A proxy for z_stream_struct.
    /// </summary>
    public struct ZStream
    {
        /// <summary>
        /// Pointer to next input.
        /// </summary>
        public IntPtr next_in;
        /// <summary>
        /// Avaliable input count.
        /// </summary>
        public PUInt avail_in;
        /// <summary>
        /// Total number of input bytes read.
        /// </summary>
        public PUInt total_in;
        /// <summary>
        /// Next output byte will go here.
        /// </summary>
        public IntPtr next_out;
        /// <summary>
        /// Remaining free space at output.
        /// </summary>
        public PUInt avail_out;
        /// <summary>
        /// Total number of bytes output so far.
        /// </summary>
        public PUInt total_out;
        /// <summary>
        /// Last error message, NULL if no error.
        /// </summary>
        public IntPtr msg;
        /// <summary>
        /// Not visible by applications.
        /// </summary>
        private IntPtr state;
        /// <summary>
        /// Private to zlib.
        /// </summary>
        private IntPtr zalloc;
        /// <summary>
        /// Private to zlib.
        /// </summary>
        private IntPtr zfree;
        /// <summary>
        /// Private to zlib.
        /// </summary>
        private IntPtr opaque;
        /// <summary>
        /// Best guess about the data type: binary or text
        /// </summary>
        public DataType data_type;
        /// <summary>
        /// Adler32 value of the uncompressed data.
        /// </summary>
        public PUInt adler;
        /// <summary>
        /// Reserved for future use.
        /// </summary>
        private PUInt reserved;
    }
}
