using System;

namespace Evtero.Graphics.Batching
{
    /// <summary>
    /// Flags, so several reasons can be combined in one value.
    /// </summary>
    [Flags]
    public enum InterruptBatchReason
    {
        None = 0,

        /// <summary>
        /// Any call to DrawingContext.Flush().
        /// </summary>
        Flush = 0x1,

        /// <summary>
        /// Any call to DrawingContext.SetRenderBuffer().
        /// </summary>
        RenderBufferChange = 0x2,

        /// <summary>
        /// Any call to DrawingContext.SetProjectionState() or a change to any of the ProjectionState's properties.
        /// </summary>
        ProjectionChange = 0x4,

        /// <summary>
        /// Any call to DrawingContext.SetBlendState() or a change to any of the BlendState's properties.
        /// </summary>
        BlendStateChange = 0x8,

        /// <summary>
        /// Any call to DrawingContext.SetSamplerState() or a change to any of the SamplerState's properties.
        /// </summary>
        SamplerStateChange = 0x10,

        /// <summary>
        /// Any call to DrawingContext.SetRasterizerState() or a change to any of the RasterizerState's properties.
        /// </summary>
        RasterizerStateChange = 0x20,

        /// <summary>
        /// Any call to DrawingContext.SetDepthStencilState() or a change to any of the DepthStencilState's properties.
        /// </summary>
        DepthStencilStateChange = 0x40,

        /// <summary>
        /// Any call to DrawingContext.SetEffect().
        /// </summary>
        EffectChange = 0x80,

        /// <summary>
        /// Any call to Draw methods of DrawingContext with a different primitive type.
        /// This reason only applies to the immediate rendering pipeline.
        /// </summary>
        PrimitiveChange = 0x100,

        /// <summary>
        /// Any call to Draw methods of DrawingContext which changes the bound texture.
        /// This reason only applies to the immediate rendering pipeline.
        /// </summary>
        TextureChange = 0x200,

        /// <summary>
        /// The number of indices for the current DrawingContext batch is not enough.
        /// This reason only applies to the immediate rendering pipeline.
        /// </summary>
        IndicesBufferFull = 0x400,

        /// <summary>
        /// The number of vertices for the current DrawingContext batch is not enough.
        /// This reason only applies to the immediate rendering pipeline.
        /// </summary>
        VerticesBufferFull = 0x800,

        /// <summary>
        /// Has no summary; it covers interruptions caused by rendering a render object.
        /// </summary>
        RenderObjectRender = 0x1000,

        // The names the render buffers use for the same reasons.
        Texture2D = TextureChange,
        Vertex = VerticesBufferFull,
        Index = IndicesBufferFull,
        PrimitiveType = PrimitiveChange,
        BlendState = BlendStateChange,
        SamplerState = SamplerStateChange,
        RasterizerContext = RasterizerStateChange,
        DepthStencilState = DepthStencilStateChange,
        ProjectionState = ProjectionChange,
        Effect = EffectChange,

        /// <summary>
        /// 0xffff also covers bits no member names yet, above 0x1000.
        /// </summary>
        All = 0xffff
    }

    /// <summary>
    /// Base contract for a render buffer that receives all pipeline states when a render begins.
    /// </summary>
    public interface IRenderBuffer : IDisposable
    {
        /// <summary>
        /// Reports which kinds of change interrupt the current batch of this buffer.
        /// </summary>
        InterruptBatchReason InterruptBatchReason
        {
            get;
        }

        /// <summary>
        /// All state objects are handed over together at the start of a render.
        /// </summary>
        void BeginRender(
            States.BlendState blendState,
            States.SamplerState samplerState,
            States.RasterizerContext rasterizerContext,
            States.DepthStencilState stencilState,
            States.ProjectionState projectionState,
            Effects.Effect effect);

        /// <summary>
        /// Pairs with BeginRender.
        /// </summary>
        void EndRender();
    }
}
