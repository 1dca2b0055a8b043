using System;

namespace Evtero.Internal.OpenGL.Extensions
{
    /// <summary>
    /// An interface to support <b>GL_EXT_map_buffer_range</b>.
    /// </summary>
    public interface IGlMapBufferRange
    {
        /// <summary>
        /// Map a range of a buffer into memory.
        /// </summary>
        /// <param name="target">Target of operation.</param>
        /// <param name="offset">Offset into memory of buffer.</param>
        /// <param name="length">Length of buffer range to map.</param>
        /// <param name="accessMode">Access mode that indicates how the buffer will be updated.</param>
        /// <returns>Memory buffer of mapped data.</returns>
        IntPtr MapBufferRange(
            int target,
            int offset,
            int length,
            int accessMode);
        /// <summary>
        /// Unmaps a buffer, flushing any data written into the buffer.
        /// </summary>
        /// <param name="target">Target of operation.</param>
        void UnMapBuffer(int target);
    }
}
