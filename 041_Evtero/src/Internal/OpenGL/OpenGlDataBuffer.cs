/*
 * Wraps an OpenGL buffer object for a DataBuffer. The constructor converts the engine usage and
 * type to GL values and then creates and fills the buffer. When the context is lost the GL name is
 * deleted, and when it is ready again the name is regenerated. Dispose deletes it too.
 */
using Evtero.Graphics.Buffers;
using OpenTK.Graphics.ES20;
using System;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlDataBuffer : DataBuffer
    {
        /// <summary>
        /// GL usage hint, converted once in the constructor and passed to every GL.BufferData call
        /// for this buffer.
        /// </summary>
        internal readonly OpenTK.Graphics.ES20.BufferUsage Usage;
        public readonly BufferTarget BufferTarget;
        /// <summary>
        /// GL buffer name. It is 0 after DeInit, and Init assigns a new name each time it runs.
        /// </summary>
        public int BufferId;

        public OpenGlDataBuffer(OpenGlGraphicsDevice device, int size, BufferType bufferType, Evtero.Graphics.Buffers.BufferUsage bufferUsage, IntPtr data)
            : base(device, size, bufferType, bufferUsage)
        {
            Usage = OpenGlHelper.BufferUsage2Gl(bufferUsage);
            BufferTarget = OpenGlHelper.BufferType2Gl(bufferType);
            Init(data);
        }
        /// <summary>
        /// Generates a name, then allocates Size bytes through the immediate context, which binds
        /// this buffer through its bind cache first. Null data reserves storage without filling it.
        /// </summary>
        private void Init(IntPtr data)
        {
            GL.GenBuffers(1, out BufferId);
            ((OpenGlDeviceContext)GraphicsDevice.ImmediateContext).SetData(this, Size, data);
            GL.Flush();
        }
        private void DeInit()
        {
            GL.DeleteBuffers(1, ref BufferId);
            BufferId = 0;
        }
        protected override void OnContextLost()
        {
            DeInit();
        }
        /// <summary>
        /// Passes IntPtr.Zero, so storage of Size bytes is recreated but earlier contents are not
        /// restored; callers must upload data again.
        /// </summary>
        protected override void OnContextReady()
        {
            Init(IntPtr.Zero);
        }
        /// <summary>
        /// GL names are only deleted when disposing is true; the finalizer path skips GL calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeInit();
            }
            base.Dispose(disposing);
        }
    }
}
