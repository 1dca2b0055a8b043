/*
 * Quad render buffer: PrepareBuffer takes a texture and quad count, and AllocBuffer returns an
 * IntPtr.
 */
using System;

namespace Evtero.Graphics.Batching
{
    public interface IQuadRenderBuffer : IRenderBuffer
    {
        void PrepareBuffer(Texture2D texture, int quadCount);

        IntPtr AllocBuffer(int quadCount);
    }
}
