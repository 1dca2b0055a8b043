/*
 * Draws RenderObjects one at a time with no batching: each Render call sets every state and issues
 * its own indexed draw. BeginRender stores the states for the following Render calls, replacing
 * nulls with RenderSupport defaults, while EndRender and Dispose do nothing. Inside Render, the
 * object's primitive type, index and vertex buffers and layout are applied together with the given
 * texture, the effect is begun with the layout's defines to choose a program, the draw is issued
 * and the effect is ended.
 */
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Graphics.RenderObjects;

namespace Evtero.Graphics.Batching
{
    public class RenderObjectBuffer : IRenderObjectBuffer
    {
        private readonly IDeviceContext _context;
        private readonly RenderSupport _renderSupport;

        // current states
        private ProjectionState _projectionState;
        private BlendState _blendState;
        private SamplerState _samplerState;
        private RasterizerContext _rasterizerContext;
        private DepthStencilState _stencilState;
        private Effect _effect;

        private InterruptBatchReason _interruptBatchReason;

        public RenderObjectBuffer(RenderSupport renderSupport, IDeviceContext context)
        {
            _context = context;
            _renderSupport = renderSupport;
        }

        public void BeginRender(BlendState blendState, SamplerState samplerState, RasterizerContext rasterizerContext, DepthStencilState stencilState, 
            ProjectionState projectionState, Effect effect)
        {
            // Null arguments fall back to RenderSupport defaults; the effect falls back to the
            // null effect.
            _projectionState = projectionState ?? _renderSupport.DefaultProjectionState;
            _blendState = blendState ?? _renderSupport.DefaultBlendState;
            _samplerState = samplerState ?? _renderSupport.DefaultSamplerState;
            _rasterizerContext = rasterizerContext ?? _renderSupport.DefaultRasterizerContext;
            _stencilState = stencilState ?? _renderSupport.DefaultDepthStencilState;
            _effect = effect ?? _renderSupport.NullEffect;
        }

        public void EndRender()
        {
        }

        /// <summary>
        /// startIndex and primitiveCount go straight to DrawIndexedPrimitives, with none of the
        /// per-quad conversion QuadRenderBuffer applies.
        /// </summary>
        public void Render(Texture texture, RenderObject renderObject, int startIndex, int primitiveCount)
        {
            _context.PrimitiveType = renderObject.PrimitiveType;
            _context.ProjectionState = _projectionState;
            _context.BlendState = _blendState;
            _context.RasterizerContext = _rasterizerContext;
            _context.DepthStencilState = _stencilState;
            _context.SamplerStates[0] = _samplerState;
            _context.Textures[0] = texture;       
            _context.Indices = renderObject.IndexBuffer;
            _context.SetVertexBuffer(renderObject.VertexBuffer);

            var layoutDesc = renderObject.LayoutDescription;
            // The program is chosen from each object's layout defines, so objects with different
            // layouts can share one effect.
            var program = _effect.Begin(_context, layoutDesc.Defines);     
            _context.Program = program;       

            _context.LayoutDescription = layoutDesc;

            _context.DrawIndexedPrimitives(startIndex, primitiveCount);

            _effect.End(_context);
        }

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        [System.Diagnostics.Conditional("PROFILE")]
        void ResetInterruptBatchReason()
        {
            _interruptBatchReason = InterruptBatchReason.None;
        }

        [System.Diagnostics.Conditional("PROFILE")]
        void SetInterruptBatchReason(InterruptBatchReason reason)
        {
            _interruptBatchReason = reason;
        }
        
        public InterruptBatchReason InterruptBatchReason => _interruptBatchReason;
    }
}
