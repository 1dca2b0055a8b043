/*
 * Batches indexed primitives into two parallel streams, indices and vertices, each with its own
 * buffer writer and allocator, and draws them with one indexed call whenever a batch has to end.
 * BeginRender fixes the render states and opens chunks in both writers; PrepareBuffer then runs
 * before each allocation and flushes pending work when space runs out or the texture or primitive
 * type changes; AllocBuffer hands out matching index and vertex space; EndRender draws whatever is
 * left. Index and vertex allocators move together, because each allocation's base vertex is read
 * from the vertex allocator while its indices are drawn from the index allocator.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Graphics.VertexLayout;
using System.Diagnostics;

namespace Evtero.Graphics.Batching;

public class PrimitiveRenderBuffer : Disposable, IPrimitiveRenderBuffer
{
	private readonly RenderSupport _renderSupport;
	private readonly LayoutDescription _vertexDescription;

	private readonly IDeviceContext _context;
	private readonly IBufferWriter _indicesWriter;
	private readonly IBufferWriter _verticesWriter;

	private readonly BufferAllocator _indicesAllocator;
	private readonly BufferAllocator _verticesAllocator;

	private ProjectionState _projectionState;
	private BlendState _blendState;
	private SamplerState _samplerState;
	private RasterizerContext _rasterizerContext;
	private DepthStencilState _stencilState;
	private Effect _effect;

	private Texture _texture;
	/// <summary>
	/// Reset to Undefined by BeginRender so the first PrepareBuffer always counts as a change of
	/// primitive type.
	/// </summary>
	private PrimitiveType _primitiveType;

	private InterruptBatchReason _interruptBatchReason;

	public PrimitiveRenderBuffer(RenderSupport renderSupport, IDeviceContext context, LayoutDescription description, IBufferWriter indicesWriter,
		IBufferWriter verticesWriter)
	{
		_renderSupport = renderSupport;
		_context = context;
		_vertexDescription = description;
		_indicesWriter = indicesWriter;
		_verticesWriter = verticesWriter;

		_indicesAllocator = new BufferAllocator(1);
		_verticesAllocator = new BufferAllocator(1);
	}

	public RenderSupport RenderSupport => _renderSupport;

	public void BeginRender(BlendState blendState, SamplerState samplerState, RasterizerContext rasterizerContext, DepthStencilState stencilState, ProjectionState projectionState, Effect effect)
	{
		// Null arguments fall back to the defaults held by RenderSupport.
		_projectionState = projectionState ?? _renderSupport.DefaultProjectionState;
		_blendState = blendState ?? _renderSupport.DefaultBlendState;
		_samplerState = samplerState ?? _renderSupport.DefaultSamplerState;
		_rasterizerContext = rasterizerContext ?? _renderSupport.DefaultRasterizerContext;
		_stencilState = stencilState ?? _renderSupport.DefaultDepthStencilState;
		_effect = effect ?? _renderSupport.NullEffect;
		_texture = default;
		_primitiveType = PrimitiveType.Undefined;

		_indicesAllocator.SetBufferChunk(_indicesWriter.ContinueWrite());
		_verticesAllocator.SetBufferChunk(_verticesWriter.ContinueWrite());
	}

	public void EndRender()
	{
		// The draw size is counted in indices; vertex count only decides how much vertex data is
		// written.
		var count = _indicesAllocator.AllocatedElements;
		if (count > 0)
		{
			var indexBuffer = (IndexBufferView)_indicesWriter.EndWrite(_indicesAllocator.ElementsToWrite);
			var vertexBuffer = (VertexBufferView)_verticesWriter.EndWrite(_verticesAllocator.ElementsToWrite);

			// StartElement marks where this batch's indices begin in the index buffer.
			DoRender(indexBuffer, vertexBuffer, _indicesAllocator.StartElement, count);
		}
	}

	void DoRender(IndexBufferView indexBuffer, VertexBufferView vertexBuffer, int startIndex, int indiciesCount)
	{
		_context.PrimitiveType = _primitiveType;
		_context.ProjectionState = _projectionState;
		_context.BlendState = _blendState;
		_context.RasterizerContext = _rasterizerContext;
		_context.DepthStencilState = _stencilState;
		_context.SamplerStates[0] = _samplerState;
		_context.Textures[0] = _texture;
		_context.Indices = indexBuffer;
		_context.SetVertexBuffer(vertexBuffer);
		var vertexShader = _effect.Begin(_context, _vertexDescription.Defines);
		_context.Program = vertexShader;
		_context.LayoutDescription = _vertexDescription;
		// Draws the given count of indices from startIndex, read as the primitive type recorded
		// for this batch.
		_context.DrawIndexedPrimitives(startIndex, indiciesCount);
		_effect.End(_context);
	}

	public PrimitiveType PrimitiveType => _primitiveType;

	public void PrepareBuffer(PrimitiveType primitiveType, Texture2D texture, int indicesCount, int verticesCount)
	{
		ResetInterruptBatchReason();
		// A capacity shortfall in either stream forces a flush, and it is checked before texture
		// and type, so one flush covers all reasons.
		if (!_verticesAllocator.CheckCapacity(verticesCount)
		    || !_indicesAllocator.CheckCapacity(indicesCount))
		{
			var count = _indicesAllocator.AllocatedElements;

			// Both writes are ended even when nothing is pending, because fresh chunks are started
			// just below.
			var indexBuffer = (IndexBufferView)_indicesWriter.EndWrite(_indicesAllocator.ElementsToWrite);
			var vertexBuffer = (VertexBufferView)_verticesWriter.EndWrite(_verticesAllocator.ElementsToWrite);
			if (count > 0)
			{
				SetInterruptBatchReason(_indicesAllocator, indicesCount, _verticesAllocator, verticesCount);
				DoRender(indexBuffer, vertexBuffer,
					_indicesAllocator.StartElement, count);
			}

			// After a capacity flush the writers are asked for new chunks with BeginWrite; after a
			// state change they continue with ContinueWrite.
			_indicesAllocator.SetBufferChunk(_indicesWriter.BeginWrite());
			_verticesAllocator.SetBufferChunk(_verticesWriter.BeginWrite());

		}
		else if (_texture != texture || _primitiveType != primitiveType)
		{
			var count = _indicesAllocator.AllocatedElements;
			if (count > 0)
			{
				SetInterruptBatchReason(_primitiveType, primitiveType, _texture, texture);
				var indexBuffer = (IndexBufferView)_indicesWriter.EndWrite(_indicesAllocator.ElementsToWrite);
				var vertexBuffer = (VertexBufferView)_verticesWriter.EndWrite(_verticesAllocator.ElementsToWrite);

				DoRender(indexBuffer, vertexBuffer, _indicesAllocator.StartElement, count);

				_indicesAllocator.SetBufferChunk(_indicesWriter.ContinueWrite());
				_verticesAllocator.SetBufferChunk(_verticesWriter.ContinueWrite());
			}
		}

		// Recorded on every path, so the next draw uses the state of the mesh about to be
		// allocated.
		_texture = texture;
		_primitiveType = primitiveType;
	}

	public PrimitiveBuffer AllocBuffer(int indicesCount, int verticesCount)
	{
		// The initializer runs left to right, so BaseVertex is read before the vertex allocation
		// advances; with StartElement 100 and 20 vertices already allocated, the new mesh's
		// vertices start at 120.
		return new PrimitiveBuffer
		{
			BaseVertex = _verticesAllocator.StartElement + _verticesAllocator.AllocatedElements,
			Indices = _indicesAllocator.Alloc(indicesCount),
			Vertices = _verticesAllocator.Alloc(verticesCount)
		};
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Both writers passed to the constructor are owned and disposed here.
			_indicesWriter.Dispose();
			_verticesWriter.Dispose();
		}
	}

	public InterruptBatchReason InterruptBatchReason => _interruptBatchReason;

	/// <summary>
	/// Compiled in only when PROFILE is defined, like both SetInterruptBatchReason overloads.
	/// </summary>
	[Conditional("PROFILE")]
	void ResetInterruptBatchReason()
	{
		_interruptBatchReason = InterruptBatchReason.None;
	}

	[Conditional("PROFILE")]
	void SetInterruptBatchReason(PrimitiveType oldPrimitiveType, PrimitiveType primitiveType, Texture oldTexture, Texture texture)
	{
		// Reasons combine as flags, so a flush caused by both a primitive-type and a texture
		// change reports both.
		_interruptBatchReason = oldPrimitiveType == primitiveType ? InterruptBatchReason.None : InterruptBatchReason.PrimitiveType;
		_interruptBatchReason |= oldTexture == texture ? InterruptBatchReason.None : InterruptBatchReason.Texture2D;
	}
	
	[Conditional("PROFILE")]
	void SetInterruptBatchReason(BufferAllocator indicesAllocator, int indicesCount, BufferAllocator verticesAllocator, int verticesCount)
	{
		// Called before the chunks are replaced, so the checks still see the allocators that ran
		// out of room.
		_interruptBatchReason = indicesAllocator.CheckCapacity(indicesCount) ? InterruptBatchReason.None : InterruptBatchReason.Index;
		_interruptBatchReason |= verticesAllocator.CheckCapacity(verticesCount) ? InterruptBatchReason.None : InterruptBatchReason.Vertex;
	}
}
