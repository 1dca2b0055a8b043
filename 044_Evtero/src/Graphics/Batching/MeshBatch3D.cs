/*
 * Writes 2D meshes into the primitive render buffer for the 3D position/color/texture layout,
 * placing them in 3D space with a 4x4 matrix. The flow matches the 2D mesh batch: Begin or
 * BeginBatch picks the buffer from the batch state manager, PrepareNextBatch checks each mesh's
 * state and size, and AddMesh allocates and fills indices and vertices through pointers.
 */
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Batching;

public unsafe class MeshBatch3D
{
	private readonly BatchStateManager _batcher;
	private IPrimitiveRenderBuffer _renderBuffer;

	public MeshBatch3D(BatchStateManager batcher)
	{
		_batcher = batcher;
	}

	public void Begin()
	{
		_renderBuffer = _batcher.UsePrimitiveRenderBuffer(LayoutPosition3DColorTexture.Description.IntType);
	}

	public void BeginBatch(PrimitiveType primitiveType, Texture2D texture, int indicesCount, int verticesCount)
	{
		_renderBuffer = _batcher.UsePrimitiveRenderBuffer(LayoutPosition3DColorTexture.Description.IntType);
		_renderBuffer.PrepareBuffer(primitiveType, texture, indicesCount, verticesCount);
	}

	public void PrepareNextBatch(PrimitiveType primitiveType, Texture2D texture, int indicesCount, int verticesCount)
	{
		_renderBuffer.PrepareBuffer(primitiveType, texture, indicesCount, verticesCount);
	}

	public void AddMesh(ushort[] indexArray, Vector2D[] vertexArray, Matrix4D transform, Color color)
	{
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, vertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			*indexPtr++ = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition3DColorTexture*)stdBufferEx.Vertices;
		for (var i = 0; i < vertexArray.Length; i++)
		{
			ref var m = ref vertexArray[i];
			
			// Treats the 2D point as (x, y, 0, 1) times the matrix in row-vector form, so the
			// third matrix row drops out and the fourth adds translation; with an identity matrix
			// and M41 = 3, (2, 5) becomes (5, 5, 0).
			vertexPtr[i].Position.X = (m.X*transform.M11) + (m.Y*transform.M21) + transform.M41;
			vertexPtr[i].Position.Y = (m.X*transform.M12) + (m.Y*transform.M22) + transform.M42;
			vertexPtr[i].Position.Z = (m.X*transform.M13) + (m.Y*transform.M23) + transform.M43;
			vertexPtr[i].Color = color;
		}
	}

	public void AddMesh(ushort[] indexArray, VertexPosition2DColorTexture[] vertexArray, Matrix4D transform, Color color)
	{
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, vertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			*indexPtr++ = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition3DColorTexture*)stdBufferEx.Vertices;
		for (var i = 0; i < vertexArray.Length; i++)
		{
			ref var m = ref vertexArray[i];
			
			vertexPtr[i].Position.X = (m.Position.X*transform.M11) + (m.Position.Y*transform.M21) + transform.M41;
			vertexPtr[i].Position.Y = (m.Position.X*transform.M12) + (m.Position.Y*transform.M22) + transform.M42;
			vertexPtr[i].Position.Z = (m.Position.X*transform.M13) + (m.Position.Y*transform.M23) + transform.M43;
			// Texture coordinates pass through; the batch color is combined with the vertex color
			// through Color.Multiply.
			vertexPtr[i].TextureCoordinates = m.TextureCoordinates;
			Color.Multiply(ref color, ref vertexArray[i].Color, out vertexPtr[i].Color);
		}
	}
}
