/*
 * Batches textured quads into a vertex buffer chunk and draws each batch with one indexed call
 * against the shared quad index buffer. BeginRender captures the render states, using
 * RenderSupport defaults for nulls, clears the texture and continues writing into the writer's
 * current chunk. For each group of quads the caller runs PrepareBuffer and then AllocBuffer, and
 * EndRender draws whatever is still pending. PrepareBuffer flushes pending quads when the
 * allocator lacks room, starting a fresh chunk with BeginWrite, or when the texture changes,
 * continuing with ContinueWrite, and under PROFILE records which of the two caused the break.
 */
using System.Diagnostics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.Effects;

namespace Evtero.Graphics.Batching
{
    public class QuadRenderBuffer : Disposable, IQuadRenderBuffer
    {
        private readonly RenderSupport _renderSupport;
        private readonly VertexLayout.LayoutDescription _vertexDescription;
        private readonly IDeviceContext _context;
        private readonly IBufferWriter _bufferWriter;
        private readonly BufferAllocator _bufferAllocator;

        // current states
        private ProjectionState _projectionState;
        private BlendState _blendState;
        private SamplerState _samplerState;
        private RasterizerContext _rasterizerContext;
        private DepthStencilState _stencilState;
        private Effect _effect;
        private Texture _texture;
        
        // measure
        private InterruptBatchReason _interruptBatchReason;
        
        public QuadRenderBuffer(RenderSupport renderSupport, IDeviceContext context, VertexLayout.LayoutDescription description, IBufferWriter bufferWriter)
        {
            _renderSupport = renderSupport;
            _vertexDescription = description;
            _context = context;
            _bufferWriter = bufferWriter;
            _bufferAllocator = new BufferAllocator(4);
        }

        public RenderSupport RenderSupport => _renderSupport;

        public void BeginRender(BlendState blendState, SamplerState samplerState, RasterizerContext rasterizerContext, DepthStencilState stencilState, 
            ProjectionState projectionState, Effect effect)
        {
            // Null arguments fall back to RenderSupport defaults, so a call with all nulls draws
            // with the default states and the null effect.
            _projectionState = projectionState ?? _renderSupport.DefaultProjectionState;
            _blendState = blendState ?? _renderSupport.DefaultBlendState;
            _samplerState = samplerState ?? _renderSupport.DefaultSamplerState;
            _rasterizerContext = rasterizerContext ?? _renderSupport.DefaultRasterizerContext;
            _stencilState = stencilState ?? _renderSupport.DefaultDepthStencilState;
            _effect = effect ?? _renderSupport.NullEffect;
            // Cleared so quads from a new batch never inherit the previous batch's texture; the
            // first PrepareBuffer sets it.
            _texture = null;

            _bufferAllocator.SetBufferChunk(_bufferWriter.ContinueWrite());
        }

        public void EndRender()
        {
            // When no vertices were allocated since the last flush, EndWrite is not called and
            // nothing is drawn.
            var allocElements = _bufferAllocator.AllocatedElements;
            if (allocElements > 0)
            {
                var buffer =  (VertexBufferView) _bufferWriter.EndWrite(_bufferAllocator.ElementsToWrite);
                DoRender(buffer, _bufferAllocator.StartElement, allocElements);
            }
        }

        private void DoRender(VertexBufferView buffer, int startElement, int elementsCount)
        {
            // device context
            _context.PrimitiveType = PrimitiveType.TriangleList;
            _context.ProjectionState = _projectionState;
            _context.BlendState = _blendState;
            _context.RasterizerContext = _rasterizerContext;
            _context.DepthStencilState = _stencilState;
            _context.SamplerStates[0] = _samplerState;
            _context.Textures[0] = _texture;
            _context.Indices = _renderSupport.QuadIndices.IndexBuffer;
            _context.SetVertexBuffer(buffer);

            var program = _effect.Begin(_context, _vertexDescription.Defines);
            _context.Program = program;          

            _context.LayoutDescription = _vertexDescription;
            
            // Converts vertex counts to index counts, four vertices and six indices per quad; for
            // example, startElement 8 and 12 elements give start index 12 and 18 indices. Any
            // remainder below four vertices is dropped by the shift.
            _context.DrawIndexedPrimitives((startElement >> 2) * 6, (elementsCount >> 2) * 6);
            
            _effect.End(_context);
        }

        public void PrepareBuffer(Texture2D texture, int quadCount)
        {
            ResetInterruptBatchReason();
            // quadCount << 2 turns quads into vertices, so 3 quads ask for 12 vertices.
            if (!_bufferAllocator.CheckCapacity(quadCount << 2))
            {
                var allocElements = _bufferAllocator.AllocatedElements;
                // EndWrite is called even when nothing is pending, but a draw and a reason happen
                // only when vertices were allocated.
                var buffer =  (VertexBufferView) _bufferWriter.EndWrite(_bufferAllocator.ElementsToWrite);
                if(allocElements > 0) SetInterruptBatchReason(InterruptBatchReason.Vertex);
                if(allocElements > 0) DoRender(buffer, _bufferAllocator.StartElement, allocElements);
                
                // A full chunk is replaced by a new one from BeginWrite rather than continued.
                _bufferAllocator.SetBufferChunk(_bufferWriter.BeginWrite());
            }
            else if (!ReferenceEquals(_texture, texture)) // new texture support
            {
                // A texture change with pending quads draws them with the old texture first, then
                // keeps writing into the same chunk; with nothing pending the texture is just
                // switched.
                var allocElements = _bufferAllocator.AllocatedElements;

                if (allocElements > 0)
                {
                    SetInterruptBatchReason(InterruptBatchReason.Texture2D);
                    var buffer =  (VertexBufferView) _bufferWriter.EndWrite(_bufferAllocator.ElementsToWrite);
                    DoRender(buffer, _bufferAllocator.StartElement, allocElements);
                    _bufferAllocator.SetBufferChunk(_bufferWriter.ContinueWrite());
                }
            }

            // Assigned after any flush, so the flushed quads were drawn with the previous texture.
            _texture = texture;
        }

        /// <summary>
        /// Converts quads to vertices and returns the allocator's write position; PrepareBuffer
        /// must run before it so capacity and texture changes are handled.
        /// </summary>
        public System.IntPtr AllocBuffer(int quadCount)
        {
            return _bufferAllocator.Alloc(quadCount << 2);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the buffer writer is disposed; the device context and RenderSupport are
                // left to their owners.
                _bufferWriter.Dispose();
            }
        }

        /// <summary>
        /// Without PROFILE these calls are removed, so InterruptBatchReason keeps its default
        /// value.
        /// </summary>
        [Conditional("PROFILE")]
        void ResetInterruptBatchReason()
        {
            _interruptBatchReason = InterruptBatchReason.None;
        }

        [Conditional("PROFILE")]
        void SetInterruptBatchReason(InterruptBatchReason reason)
        {
            _interruptBatchReason = reason;
        }
        
        public InterruptBatchReason InterruptBatchReason => _interruptBatchReason;
    }
}
