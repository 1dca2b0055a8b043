/*
 * Context through which rendering is issued. It holds pipeline state as settable properties,
 * uploads buffer, texture and program data from raw pointers, binds render targets and vertex
 * buffers, and draws. Draw calls take primitive counts rather than vertex counts, and the
 * instanced form counts primitives per instance.
 */
using System;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics
{
    public interface IDeviceContext : IDisposable
    {
        FrameStatistic FrameStatistic { get; }
        RenderTarget2DView CurrentTargetView { get; }

        PrimitiveType PrimitiveType { get; set; }
        AbstractProgram Program { get; set; }
        LayoutDescription LayoutDescription { get; set; }
        ProjectionState ProjectionState { get; set; }
        BlendState BlendState { get; set; }
        DepthStencilState DepthStencilState { get; set; }
        RasterizerContext RasterizerContext { get; set; }
        IndexBufferView Indices { get; set; }

        /// <summary>
        /// These array properties are get-only, so texture and sampler slots are changed one
        /// element at a time, not by replacing the array.
        /// </summary>
        Texture[] Textures { get; }
        SamplerState[] SamplerStates { get; }

        IntPtr Map(DataBuffer buffer, BufferMapMode mapMode);
        void UnMap(DataBuffer buffer);

        void SetData(DataBuffer buffer, int count, IntPtr data);
        void SetSubData(DataBuffer buffer, int offset, int count, IntPtr data);
        void SetData(Texture2D texture, IntPtr data, int level);
        void SetData(TextureCube texture, IntPtr data, CubeMapFace face, int level = 0);
        void SetSubData(Texture2D texture, IntPtr data, int level, int xOffset, int yOffset, int width, int height);
        void SetData(AbstractProgram program, int count, IntPtr data);

        void SetRenderTarget(RenderTarget2D renderTarget);
        void SetVertexBuffer(VertexBufferView buffer);
        void SetVertexBuffers(VertexBufferView[] buffer, int count);

        void GenerateMips(Texture texture);
        void Clear(Color color);
        /// <summary>
        /// Depth defaults to 1 and stencil to 0 when only the planes and color are given.
        /// </summary>
        void Clear(ClearPlane plane, Color color, float depth = 1f, int stencil = 0);

        void DrawPrimitives(int startVertex, int primitiveCount);
        void DrawIndexedPrimitives(int startIndex, int primitiveCount);
        void DrawIndexedInstancedPrimitives(int startIndex, int primitiveCountPerInstance, int instanceCount);
    }
}
