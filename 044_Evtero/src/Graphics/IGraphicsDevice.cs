/*
 * Graphics device that reports its status and raises DeviceReady or DeviceLost. It answers format
 * support queries and exposes its info and immediate context. It creates states, textures, render
 * targets, buffers and input layouts.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using System;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics
{
    public interface IGraphicsDevice : IDisposable
    {
        event Action DeviceReady;
        event Action DeviceLost;

        GraphicsDeviceStatus Status { get; }

        bool CheckFormatSupport(SurfaceFormat format);

        /// <summary>
        /// Returned by ref readonly, so callers read the info struct in place but cannot assign to
        /// it.
        /// </summary>
        ref readonly GraphicsDeviceInfo Info { get; }

        IImmediateContext ImmediateContext { get; }

        BlendState CreateBlendState(BlendDescription description);
        DepthStencilState CreateDepthStencilState(DepthStencilDescription description);
        SamplerState CreateSamplerState(SamplerDescription description);
        RasterizerState CreateRasterizerState(RasterizerDescription description);

        T CreateTexture<T>(SurfaceFormat format, int width, int height, bool premultipliedAlpha, IntPtr data) where T : Texture;
        T CreateTexture<T>(SurfaceFormat format, MipmapArray mipmapArray, bool premultipliedAlpha) where T : Texture;

        /// <summary>
        /// This overload takes only a depth-stencil format and defaults premultiplied to true; the
        /// next one also takes a color format and requires the flag.
        /// </summary>
        T CreateRenderTarget<T>(
                    SurfaceFormat depthStencilFormat,
                    int width,
                    int height,
                    bool premultiplied = true
                    ) where T : Texture;

        T CreateRenderTarget<T>(
                SurfaceFormat format,
                SurfaceFormat depthStencilFormat,
                int width,
                int height,
                bool premultiplied
                ) where T : Texture;

        IndexBufferView CreateIndexBuffer(IndexSize size, int indexCount, BufferUsage usage, IntPtr data);
        VertexBufferView CreateVertexBuffer(int stride, int vertexCount, BufferUsage usage, IntPtr data);
        /// <summary>
        /// Each input layout is made for a layout description paired with a specific program.
        /// </summary>
        InputLayout CreateInputLayout(LayoutDescription layoutDescription, AbstractProgram program);
    }
}
