/*
 * Batches textured quads for instanced drawing: callers announce each run of quads with
 * PrepareBuffer, write per-quad data through the pointer AllocBuffer returns, and the pending
 * quads are drawn in one instanced call when the texture changes, when capacity runs out, or at
 * EndRender. BeginRender must come first, since it fixes the render states for the run and hands
 * the allocator its first chunk from the buffer writer. Every draw binds the shared quad vertices
 * and indices from RenderSupport and adds this run's instance data as a second vertex stream.
 */
using System;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using System.Diagnostics;

namespace Evtero.Graphics.Batching;

public unsafe class InstancedQuadRenderBuffer : Disposable, IQuadRenderBuffer
{
	private readonly RenderSupport _renderSupport;
	private readonly LayoutDescription _description;
	private readonly SmartCopyBufferWriter _bufferWriter;
	private readonly BufferAllocator _bufferAllocator;

	private readonly IDeviceContext _context;
	/// <summary>
	/// Slot 0 holds the shared quad geometry and stays fixed; slot 1 is replaced on each draw with
	/// the instance buffer just written.
	/// </summary>
	private readonly VertexBufferView[] _currentVertexBuffers;

	private ProjectionState _projectionState;
	private BlendState _blendState;
	private SamplerState _samplerState;
	private RasterizerContext _rasterizerContext;
	private DepthStencilState _stencilState;
	private Effect _effect;
	
	/// <summary>
	/// Null after BeginRender, so the first PrepareBuffer always sees a texture change; with
	/// nothing pending, that only records the texture.
	/// </summary>
	private Texture _texture;

	/// <summary>
	/// Set only in PROFILE builds, where it records why the last batch was cut short.
	/// </summary>
	private InterruptBatchReason _interruptBatchReason;

	public InstancedQuadRenderBuffer(RenderSupport renderSupport, IDeviceContext context, LayoutDescription description, SmartCopyBufferWriter bufferWriter)
	{
		_renderSupport = renderSupport;
		_description = description;
		_bufferWriter = bufferWriter;
		_context = context;

		_currentVertexBuffers = new VertexBufferView[2];
		_currentVertexBuffers[0] = _renderSupport.QuadVertices.VertexBuffer;
		_bufferAllocator = new BufferAllocator(1);
	}

	public RenderSupport RenderSupport => _renderSupport;

	public void BeginRender(BlendState blendState, SamplerState samplerState, RasterizerContext rasterizerContext, DepthStencilState stencilState, ProjectionState projectionState, Effect effect)
	{
		// A null argument falls back to the matching default held by RenderSupport.
		_projectionState = projectionState ?? _renderSupport.DefaultProjectionState;
		_blendState = blendState ?? _renderSupport.DefaultBlendState;
		_samplerState = samplerState ?? _renderSupport.DefaultSamplerState;
		_rasterizerContext = rasterizerContext ?? _renderSupport.DefaultRasterizerContext;
		_stencilState = stencilState ?? _renderSupport.DefaultDepthStencilState;
		_effect = effect ?? _renderSupport.NullEffect;
		_texture = default;

		// Allocations from here on go into the chunk the writer continues with.
		_bufferAllocator.SetBufferChunk(_bufferWriter.ContinueWrite());
	}

	public void EndRender()
	{
		// With no quads allocated, nothing is drawn and the writer is left open.
		var elementsCount = _bufferAllocator.AllocatedElements;
		if (elementsCount > 0)
		{
			var buffer = (VertexBufferView)_bufferWriter.EndWrite(_bufferAllocator.ElementsToWrite);
			DoRender(buffer, elementsCount);
		}
	}

	private void DoRender(VertexBufferView buffer, int elementsCount)
	{
		_context.PrimitiveType = PrimitiveType.TriangleList;
		_context.ProjectionState = _projectionState;
		_context.BlendState = _blendState;
		_context.RasterizerContext = _rasterizerContext;
		_context.DepthStencilState = _stencilState;
		_context.SamplerStates[0] = _samplerState;
		_context.Textures[0] = _texture;
		_context.Indices = _renderSupport.QuadIndices.IndexBuffer;
		_currentVertexBuffers[1] = buffer;
		_context.SetVertexBuffers(_currentVertexBuffers, _currentVertexBuffers.Length);
		var effect = _effect.Begin(_context, _description.Defines);
		_context.Program = effect;
		_context.LayoutDescription = _description;
		// Six indices per quad (two triangles in a triangle list), drawn once per allocated
		// instance.
		_context.DrawIndexedInstancedPrimitives(0, 6, elementsCount);
		_effect.End(_context);
	}

	public void PrepareBuffer(Texture2D texture, int quadCount)
	{
		ResetInterruptBatchReason();
		// A pending batch is cut either by a texture switch or by a request for more quads than
		// the current chunk can hold.
		if (_texture != texture || !_bufferAllocator.CheckCapacity(quadCount))
		{
			var elementsCount = _bufferAllocator.AllocatedElements;
			if (elementsCount > 0)
			{
				// Called before EndWrite so the capacity check still sees the chunk that forced
				// the flush.
				SetInterruptBatchReason(_texture, texture, _bufferAllocator, quadCount);
				var buffer = (VertexBufferView)_bufferWriter.EndWrite(_bufferAllocator.ElementsToWrite);
				DoRender(buffer, elementsCount);

				// The allocator gets the next chunk so the incoming quads do not overwrite the
				// data just drawn.
				_bufferAllocator.SetBufferChunk(_bufferWriter.ContinueWrite());
			}

			_texture = texture;
		}
	}

	public IntPtr AllocBuffer(int quadCount)
	{
		// Returns where the caller writes the instance data for quadCount quads; PrepareBuffer
		// must have checked capacity first.
		return _bufferAllocator.Alloc(quadCount);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The writer passed to the constructor is owned here and disposed with this buffer.
			_bufferWriter.Dispose();
		}
	}

	public InterruptBatchReason InterruptBatchReason => _interruptBatchReason;

	/// <summary>
	/// Calls to this method, and to SetInterruptBatchReason, are dropped by the compiler unless
	/// PROFILE is defined.
	/// </summary>
	[Conditional("PROFILE")]
	void ResetInterruptBatchReason()
	{
		_interruptBatchReason = InterruptBatchReason.None;
	}

	[Conditional("PROFILE")]
	void SetInterruptBatchReason(Texture oldTexture, Texture texture, BufferAllocator allocator, int count)
	{
		// The reasons combine as flags, so a flush caused by both a texture change and a full
		// chunk reports both.
		_interruptBatchReason = oldTexture == texture ? InterruptBatchReason.None : InterruptBatchReason.Texture2D;
		_interruptBatchReason |= allocator.CheckCapacity(count) ? InterruptBatchReason.None : InterruptBatchReason.Vertex;
	}
}
