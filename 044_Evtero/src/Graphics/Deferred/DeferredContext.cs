/*
 * Records rendering calls as pooled commands instead of running them, so one thread can build a
 * frame while another executes it. The properties hold the current pipeline state; each draw
 * copies that state into its command, and each data upload copies the caller's bytes into
 * BufferPool memory at once. Commands go to one of two lists per frame, the draw pass for the game
 * view and the render target pass, chosen by SetRenderTarget. Begin must come before any
 * recording; End publishes both lists and signals the event that WaitCommandList blocks on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using Evtero.Platform;
using Evtero.Utils;

namespace Evtero.Graphics.Deferred
{
    public partial class DeferredContext : Disposable, IDeferredContext
    {
        /// <summary>
        /// Per-frame record of the memory handed out by Map for each buffer, cleared at End.
        /// </summary>
        private readonly Dictionary<DataBuffer, BufferHandle> _mapBuffers;
        private readonly IGameView _gameView;
        private readonly CommandPool _commandPool;
        private readonly ObjectPool<CommandList, CommandListCreator> _commandListPool;
        private readonly ObjectPool<RasterizerContext, RasterizerContextCreator> _rasterizerContextPool;
        private readonly BufferPool _bufferPool;
        private readonly Texture[] _textures;
        private readonly SamplerState[] _samplerStates;
        /// <summary>
        /// Auto-reset, so each End releases one WaitCommandList call.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;

        private CommandList _drawPassList;
        private CommandList _renderTargetPassList;
        /// <summary>
        /// The lists published by the last End; the next End overwrites them.
        /// </summary>
        private CommandList _endedDrawPassList;
        private CommandList _endedRenderTargetPassList;
        private RenderTarget2D _renderTarget;
        private RenderTarget2DView _targetView;
        private CommandList _currentCommandList;
        /// <summary>
        /// After SetVertexBuffers this field refers to the caller's array, so a later
        /// SetVertexBuffer writes slot 0 of that array.
        /// </summary>
        private VertexBufferView[] _vertexBufferView;
        private int _vertexBufferCount;

        public DeferredContext(IGameView gameView, RenderSupport renderSupport)
        {
            _mapBuffers = new Dictionary<DataBuffer, BufferHandle>(10);
            _autoResetEvent = new AutoResetEvent(false);
            _gameView = gameView;
            _commandPool = renderSupport.SharedPools.CommandPool;
            _rasterizerContextPool = renderSupport.SharedPools.RasterizerContextPool;
            _commandListPool = renderSupport.SharedPools.CommandListPool;
            _bufferPool = renderSupport.SharedPools.BufferPool;

            _textures = new Texture[8];
            _samplerStates = new SamplerState[8];

            // Every sampler slot starts as LinearClamp, while texture slots start null.
            for (int i = 0; i < _samplerStates.Length; i++)
            {
                _samplerStates[i] = renderSupport.SamplerStatesManager.LinearClamp;
            }

            _vertexBufferView = new VertexBufferView[2];

            BlendState = renderSupport.BlendStatesManager.Disabled;
            DepthStencilState = renderSupport.DepthStencilStatesManager.Disabled;
            // This instance is never pooled; Draw copies its fields into a pooled one for each
            // draw.
            RasterizerContext = new RasterizerContext(renderSupport.RasterizerStatesManager.ScissorDisableViewPortDisable);
        }

        /// <summary>
        /// Each frame takes two fresh lists from the pool, and recording starts on the draw pass
        /// with the game view's target.
        /// </summary>
        public void Begin()
        {
            _drawPassList = _commandListPool.Alloc();
            _renderTargetPassList = _commandListPool.Alloc();
            _currentCommandList = _drawPassList;
            _renderTarget = null;
            _targetView = _gameView.TargetView;
        }

        public void End()
        {
            // Clearing the map record makes the next frame's first Map allocate new memory; the
            // old handles stay with their map commands until the executor frees them.
            _mapBuffers.Clear();
            _endedDrawPassList = _drawPassList;
            _endedRenderTargetPassList = _renderTargetPassList;
            // The ended lists are stored before Set, so the waiting thread reads this frame's
            // pair.
            _autoResetEvent.Set();
        }

        /// <summary>
        /// If End runs twice before a wait, the wait returns only the latest pair.
        /// </summary>
        public void WaitCommandList(out CommandList drawPassList, out CommandList renderTargetPassList)
        {
            _autoResetEvent.WaitOne();
            drawPassList = _endedDrawPassList;
            renderTargetPassList = _endedRenderTargetPassList;
        }

        /// <summary>
        /// Returns a new default-constructed value on each read.
        /// </summary>
        public FrameStatistic FrameStatistic => new();

        public RenderTarget2DView CurrentTargetView => _targetView;

        public PrimitiveType PrimitiveType { get; set; }

        public AbstractProgram Program { get; set; }

        public LayoutDescription LayoutDescription { get; set; }

        public ProjectionState ProjectionState { get; set; }

        public BlendState BlendState { get; set; }

        public DepthStencilState DepthStencilState { get; set; }

        public RasterizerContext RasterizerContext { get; set; }

        public IndexBufferView Indices { get; set; }
        
        public Texture[] Textures => _textures;
        
        public SamplerState[] SamplerStates => _samplerStates;
        
        /// <summary>
        /// A buffer's first Map in the frame, or any WriteDiscard, allocates Buffer.Size bytes and
        /// records a MapCommand; other modes return the pointer already taken this frame. Example:
        /// WriteDiscard twice gives two allocations and two commands, and a third Map in another
        /// mode returns the second pointer without a new command.
        /// </summary>
        public nint Map(DataBuffer buffer, BufferMapMode mapMode)
        {
            _mapBuffers.TryGetValue(buffer, out BufferHandle bufferHandle);

            if (bufferHandle.Pointer == IntPtr.Zero || mapMode == BufferMapMode.WriteDiscard)
            {
                MapCommand mapCommand = _commandPool.AllocMap();
                _bufferPool.Alloc(buffer.Size, out bufferHandle);
                _mapBuffers[buffer] = bufferHandle;

                mapCommand.BufferHandle = bufferHandle;
                mapCommand.Buffer = buffer;

                _currentCommandList.AddCommand(mapCommand);
            }

            return bufferHandle.Pointer;
        }

        /// <summary>
        /// The bytes written through the mapped pointer are read when the MapCommand executes, so
        /// nothing is recorded here.
        /// </summary>
        public unsafe void UnMap(DataBuffer buffer)
        {
        }

        public unsafe void SetData(DataBuffer buffer, int count, IntPtr data)
        {
            SetDataCommand command = _commandPool.AllocSetData();
            _bufferPool.Alloc(count, out command.BufferHandle);
            // The copy is taken now, so the caller may reuse data as soon as this returns; data
            // must point to at least count bytes.
            System.Runtime.CompilerServices.Unsafe.CopyBlock(command.BufferHandle.Pointer.ToPointer(), data.ToPointer(), (uint) count);
            command.Buffer = buffer;
            command.Count = count;
            _currentCommandList.AddCommand(command);
        }

        public unsafe void SetSubData(DataBuffer buffer, int offset, int count, IntPtr data)
        {
            SetSubDataCommand command = _commandPool.AllocSetSubData();
            _bufferPool.Alloc(count, out command.BufferHandle);
            System.Runtime.CompilerServices.Unsafe.CopyBlock(command.BufferHandle.Pointer.ToPointer(), data.ToPointer(), (uint) count);
            command.Buffer = buffer;
            command.Offset = offset;
            command.Count = count;
            _currentCommandList.AddCommand(command);
        }

        public unsafe void SetData(AbstractProgram program, int count, IntPtr data)
        {
            SetProgramDataCommand command = _commandPool.AllocSetProgramData();
            _bufferPool.Alloc(count, out command.BufferHandle);
            command.Program = program;
            // Same copy rule as buffer SetData; the bytes later go to the program rather than a
            // data buffer.
            System.Runtime.CompilerServices.Unsafe.CopyBlock(command.BufferHandle.Pointer.ToPointer(), data.ToPointer(), (uint) count);
            command.Count = count;
            _currentCommandList.AddCommand(command);
        }

        /// <summary>
        /// Texture uploads are copied at once like buffer data: the level's size comes from the
        /// texture's format and the level's dimensions. Null data makes the level's storage only.
        /// </summary>
        public void SetData(Texture2D texture, IntPtr data, int level)
        {
            TextureDataCommand command = _commandPool.AllocTextureData();
            command.Texture2D = texture;
            command.TextureCube = null;
            command.Level = level;
            // The level must be a valid index into LevelDescriptions; its width and height fix the
            // byte count copied.
            LevelDescription levelDescription = texture.LevelDescriptions[level];
            CopyData(command, data, Texture.SurfaceSize(texture.Format, levelDescription.Width, levelDescription.Height));
            _currentCommandList.AddCommand(command);
        }

        public void SetData(TextureCube texture, IntPtr data, CubeMapFace face, int level = 0)
        {
            TextureDataCommand command = _commandPool.AllocTextureData();
            // Texture2D is cleared because ExecuteTextureData picks the cube path only by
            // TextureCube being non-null.
            command.Texture2D = null;
            command.TextureCube = texture;
            command.Face = face;
            command.Level = level;
            LevelDescription levelDescription = texture.LevelDescriptions[level];
            CopyData(command, data, Texture.SurfaceSize(texture.Format, levelDescription.Width, levelDescription.Height));
            _currentCommandList.AddCommand(command);
        }

        public void SetSubData(Texture2D texture, IntPtr data, int level, int xOffset, int yOffset, int width, int height)
        {
            TextureSubDataCommand command = _commandPool.AllocTextureSubData();
            command.Texture2D = texture;
            command.Level = level;
            command.X = xOffset;
            command.Y = yOffset;
            command.Width = width;
            command.Height = height;
            // The size comes from the region's width and height, not from the whole level.
            CopyData(command, data, Texture.SurfaceSize(texture.Format, width, height));
            _currentCommandList.AddCommand(command);
        }

        public void GenerateMips(Texture texture)
        {
            GenerateMipsCommand command = _commandPool.AllocGenerateMips();
            command.Texture = texture;
            _currentCommandList.AddCommand(command);
        }

        private unsafe void CopyData(AbstractDataCommand command, IntPtr data, int count)
        {
            // With no data or a non-positive size nothing is allocated and the handle stays
            // default, which FreeTextureData detects by its zero pointer.
            if (data == IntPtr.Zero || count <= 0)
            {
                command.BufferHandle = default;
                command.Count = 0;
                return;
            }
            _bufferPool.Alloc(count, out command.BufferHandle);
            System.Runtime.CompilerServices.Unsafe.CopyBlock(command.BufferHandle.Pointer.ToPointer(), data.ToPointer(), (uint) count);
            command.Count = count;
        }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            // Every command recorded after this call, uploads included, goes to the list chosen
            // here: null returns to the draw pass and the game view's target, and any other target
            // switches to the render target pass and that target's view.
            _renderTarget = renderTarget;

            if (renderTarget == null)
            {
                _targetView = _gameView.TargetView;
                _currentCommandList = _drawPassList;
                return;
            }

            _targetView = _renderTarget.View;
            _currentCommandList = _renderTargetPassList;
        }
        
        public void SetVertexBuffer(VertexBufferView buffer)
        {
            _vertexBufferView[0] = buffer;
            _vertexBufferCount = 1;
        }
        
        public void SetVertexBuffers(VertexBufferView[] buffer, int count)
        {
            _vertexBufferView = buffer;
            _vertexBufferCount = count;
        }

        public void Clear(Color color)
        {
            // Clears only the color plane; the depth and stencil values of zero are passed along
            // but go with ClearPlane.Color.
            Clear(ClearPlane.Color, color, 0, 0);
        }

        public void Clear(ClearPlane plane, Color color, float depth, int stencil)
        {
            ClearCommand command = _commandPool.AllocClear();
            command.Color = color;
            command.ClearPlane = plane;
            command.Depth = depth;
            command.Stencil = stencil;
            // Captures the current target so the executor can set it before clearing.
            command.RenderTarget2D = _renderTarget;
            _currentCommandList.AddCommand(command);
        }

        public void DrawPrimitives(int startVertex, int primitiveCount)
        {
            DrawCommand command = _commandPool.AllocDraw();
            command.StartVertex = startVertex;
            command.PrimitiveCount = primitiveCount;
            Draw(command);
        }

        public void DrawIndexedPrimitives(int startIndex, int primitiveCount)
        {
            DrawIndexedCommand command = _commandPool.AllocDrawIndexed();
            command.StartIndex = startIndex;
            command.PrimitiveCount = primitiveCount;
            Draw(command);
        }

        public void DrawIndexedInstancedPrimitives(int startIndex, int primitiveCountPerInstance, int instanceCount)
        {
            DrawIndexedInstancedCommand command = _commandPool.AllocDrawIndexedInstanced();
            command.StartIndex = startIndex;
            command.PrimitiveCountPerInstance = primitiveCountPerInstance;
            command.InstanceCount = instanceCount;
            Draw(command);
        }

        private void Draw(AbstractDrawCommand draw)
        {
            // The rasterizer settings are copied into a pooled context, so changing
            // RasterizerContext afterwards does not alter this draw; the other state objects are
            // captured by reference.
            RasterizerContext rasterizerContext = _rasterizerContextPool.Alloc();
            rasterizerContext.State = this.RasterizerContext.State;
            rasterizerContext.Scissor = this.RasterizerContext.Scissor;
            rasterizerContext.ViewPort = this.RasterizerContext.ViewPort;
            draw.RasterizerContext = rasterizerContext;

            draw.RenderTarget2D = _renderTarget;
            draw.ProjectionState = this.ProjectionState;
            draw.BlendState = this.BlendState;
            draw.DepthStencilState = this.DepthStencilState;
            draw.PrimitiveType = PrimitiveType;
            draw.IndexBufferView = this.Indices;
            draw.Program = this.Program;
            draw.LayoutDescription = LayoutDescription;
            draw.VertexBufferCount = _vertexBufferCount;

            // Only the active vertex buffers are copied; a count above two would overrun the
            // command's two-slot array and throw IndexOutOfRangeException.
            for (int i = 0; i < _vertexBufferCount; i++)
            {
                draw.VertexBufferView[i] = _vertexBufferView[i];
            }

            // All eight texture and sampler slots are copied, including nulls, matching the full
            // copy in ExecuteAbstractDraw.
            for (int i = 0; i < Textures.Length; i++)
            {
                draw.Textures[i] = Textures[i];
                draw.SamplerStates[i] = SamplerStates[i];
            }

            _currentCommandList.AddCommand(draw);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the event belongs to this context; the pools belong to SharedPools.
                _autoResetEvent.Dispose();
            }
        }
    }
}
