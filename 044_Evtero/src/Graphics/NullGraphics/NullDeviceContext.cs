/*
 * Implements the immediate context without any GPU work: uploads, clears and state changes are
 * accepted and dropped, while draw calls only feed primitive counts into a FrameStatistic. It
 * follows the game view's frames through the BeginFrame and EndFrame events, switching the current
 * target view when a frame begins and ending the statistic's frame when one ends. The texture and
 * sampler slot arrays are sized from the device's MaxTextureUnit and are rebuilt, together with
 * the statistic, whenever the device calls OnDeviceReady.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Utils;

namespace Evtero.Graphics.NullGraphics
{
    internal class NullDeviceContext : IImmediateContext
    {
        private readonly INullGameView _gameView;
        
        /// <summary>
        /// Replaced on every Initialize, so OnDeviceReady starts the counts over.
        /// </summary>
        private FrameStatistic _statistic;

        /// <summary>
        /// Handed out by reference through Textures and SamplerStates; Initialize allocates new
        /// arrays, so references taken before OnDeviceReady still point at the old ones.
        /// </summary>
        private Texture[] _textures;
        private SamplerState[] _samplerStates;

        public NullDeviceContext(INullGameView gameView, NullGraphicsDevice device)
        {
            _gameView = gameView;
            // Subscribed for the context's lifetime; Dispose unsubscribes.
            _gameView.BeginFrame += OnBeginFrame;
            _gameView.EndFrame += OnEndFrame;

            Initialize(device);
        }

        private void Initialize(NullGraphicsDevice device)
        {
            GraphicsDeviceInfo info = device.Info;

            _statistic = new FrameStatistic();

            // The first call comes from the device constructor before the device has filled its
            // Info, so these lengths are final only after OnDeviceReady runs with the real limit
            // of 8 units.
            _textures = new Texture[info.MaxTextureUnit];
            _samplerStates = new SamplerState[info.MaxTextureUnit];

            // Each initialization starts out drawing to the game view's target, dropping any
            // render target chosen earlier.
            Reset();
        }

        internal void OnDeviceReady(NullGraphicsDevice device)
        {
            Initialize(device);
        }

        /// <summary>
        /// The view passed by the game view stays the target until SetRenderTarget or Reset changes
        /// it.
        /// </summary>
        private void OnBeginFrame(RenderTarget2DView view)
        {
            CurrentTargetView = view;
        }

        /// <summary>
        /// Closes the frame's statistic when the game view signals the end of a frame.
        /// </summary>
        private void OnEndFrame()
        {
            _statistic.EndFrame();
        }

        public RenderTarget2DView CurrentTargetView { get; set; }

        public PrimitiveType PrimitiveType { get; set; }

        public LayoutDescription LayoutDescription { get; set; }

        public AbstractProgram Program { get; set; }

        public ProjectionState ProjectionState { get; set; }

        public BlendState BlendState { get; set; }

        public DepthStencilState DepthStencilState { get; set; }

        public RasterizerContext RasterizerContext { get; set; }

        public FrameStatistic FrameStatistic => _statistic;

        public IntPtr Map(DataBuffer buffer, BufferMapMode mapMode)
        {
            throw new NotImplementedException();
        }

        public void UnMap(DataBuffer buffer)
        {
            throw new NotImplementedException();
        }

        public Texture[] Textures => _textures;

        public SamplerState[] SamplerStates => _samplerStates;

        /// <summary>
        /// This and the other SetData and SetSubData overloads read nothing from data and keep no
        /// copy, so buffers, textures and programs are left unchanged.
        /// </summary>
        public void SetData(DataBuffer buffer, int count, IntPtr data)
        {
            
        }

        public void SetSubData(DataBuffer buffer, int offset, int count, IntPtr data)
        {
            
        }

        public void SetData(Texture2D texture, IntPtr data, int level)
        {
            
        }

        public void SetData(TextureCube texture, IntPtr data, CubeMapFace face, int level)
        {
            
        }

        public void SetSubData(Texture2D texture, IntPtr data, int level, int xOffset, int yOffset, int width, int height)
        {
            
        }

        public void SetData(AbstractProgram program, int count, IntPtr data)
        {
            
        }

        /// <summary>
        /// A null render target sends drawing back to the game view's own target, for example after
        /// an off-screen pass.
        /// </summary>
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            CurrentTargetView = renderTarget != null ? renderTarget.View : _gameView.TargetView;
        }

        public void Reset()
        {
            CurrentTargetView = _gameView.TargetView;
        }

        public void CopyToDataBlock(RenderTarget2D source, Rectangle rectangle, DataBlock destination)
        {
        }

        public IndexBufferView Indices { get; set; }

        public void SetVertexBuffers(VertexBufferView[] buffer, int count)
        {
            
        }

        public void GenerateMips(Texture texture)
        {
            
        }

        /// <summary>
        /// Selects only the color plane and passes 0 for depth and stencil.
        /// </summary>
        public void Clear(Color color)
        {
            Clear(ClearPlane.Color, color, 0, 0);
        }

        public void Clear(ClearPlane plane, Color color, float depth, int stencil)
        {
            
        }

        public void SetVertexBuffer(VertexBufferView buffer)
        {
            
        }

        /// <summary>
        /// Each draw records one call with its primitive count; startVertex is ignored and nothing
        /// is rasterized.
        /// </summary>
        public void DrawPrimitives(int startVertex, int primitiveCount)
        {
            _statistic.DrawCall(primitiveCount);
        }

        public void DrawIndexedPrimitives(int startIndex, int primitiveCount)
        {
            _statistic.DrawCall(primitiveCount);
        }

        /// <summary>
        /// All instances are counted together, e.g. 12 primitives per instance times 5 instances
        /// records 60.
        /// </summary>
        public void DrawIndexedInstancedPrimitives(int startIndex, int primitiveCountPerInstance, int instanceCount)
        {
            _statistic.DrawCall(primitiveCountPerInstance * instanceCount);
        }

        public void Dispose()
        {
            _gameView.BeginFrame -= OnBeginFrame;
            _gameView.EndFrame -= OnEndFrame;
        }
    }
}
