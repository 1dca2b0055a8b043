using System;

namespace Evtero.Graphics
{
    /// <summary>
    /// Bit flags; User marks where platform-specific capabilities begin.
    /// </summary>
    [Flags]
    public enum GraphicsDeviceCapabilities
    {
        None = 0,
        MapBufferRange = 1 << 0,
        Instancing = 1 << 1,
        Vao = 1 << 2,
        BlendMinMax = 1 << 3,
        Bgra = 1 << 4,
        Depth24 = 1 << 5,
        DepthTexture = 1 << 6,
        TextureLodBias = 1 << 7,
        DebugLabel = 1 << 8,
        User = 1 << 9,
        // Framebuffer contents may be discarded after a frame (a platform may take it away on
        // devices where that misbehaves); nothing in this version's OpenGL device asks for it.
        InvalidateFramebuffer = 1 << 10,

        // The names the OpenGL code uses.
        VertexBufferInstanceing = Instancing,
        VertexArrayObject = Vao,
        BlendEquation = BlendMinMax,
        Depth24Stencil8 = Depth24,
        Bgra8unormExt = Bgra,
    }
}
