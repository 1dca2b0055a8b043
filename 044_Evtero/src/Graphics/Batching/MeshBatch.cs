/*
 * Fills batched 2D meshes into the primitive render buffer that the batch state manager hands out
 * for the position/color/texture vertex layout. Begin or BeginBatch selects that buffer,
 * PrepareBuffer calls announce each mesh's primitive type, texture and sizes, and each AddMesh or
 * AddSkinnedMesh then allocates room and writes the indices and transformed vertices straight into
 * it through pointers. Every overload rebases the mesh's indices by the base vertex of its
 * allocation, so many meshes can share one vertex buffer and be drawn together.
 */
using System.Diagnostics;
using Evtero.Graphics.Buffers;
using Evtero.Graphics.VertexLayout;

namespace Evtero.Graphics.Batching;

public unsafe class MeshBatch : IMeshBatch
{
	private readonly BatchStateManager _batcher;
	/// <summary>
	/// Set by Begin or BeginBatch; every other method uses it, so one of those must run first.
	/// </summary>
	private IPrimitiveRenderBuffer _renderBuffer;

	public MeshBatch(BatchStateManager batcher)
	{
		_batcher = batcher;
	}

	public void Begin()
	{
		_renderBuffer = _batcher.UsePrimitiveRenderBuffer(LayoutPosition2DColorTexture.Description.IntType);
	}

	public void BeginBatch(PrimitiveType primitiveType, Texture2D texture, int indicesCount, int verticesCount)
	{
		_renderBuffer = _batcher.UsePrimitiveRenderBuffer(LayoutPosition2DColorTexture.Description.IntType);
		// Unlike Begin, this also checks room and state for the first mesh, which may draw
		// whatever was pending.
		_renderBuffer.PrepareBuffer(primitiveType, texture, indicesCount, verticesCount);
	}

	public void PrepareNextBatch(PrimitiveType primitiveType, Texture2D texture, int indicesCount, int verticesCount)
	{
		_renderBuffer.PrepareBuffer(primitiveType, texture, indicesCount, verticesCount);
	}

	public void AddMesh(ushort[] indexArray, Vector2D[] vertexArray, ref Vector2D dest, ref Vector2D origin, ref Matrix2D transform, ref Color color)
	{
		// The allocation must match the sizes passed to the preceding PrepareBuffer, which is
		// where capacity was checked.
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, vertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			// Shifts mesh-local indices to the vertices' place in the shared buffer: with
			// BaseVertex 40, source index 2 becomes 42; the ushort cast wraps any sum past 65535.
			indexPtr[i] = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition2DColorTexture*)stdBufferEx.Vertices;
		for (var i = 0; i < vertexArray.Length; i++)
		{
			// Vertices are moved so origin lies at zero, run through the 2x2 matrix, then placed
			// at dest.
			var x = vertexArray[i].X - origin.X;
			var y = vertexArray[i].Y - origin.Y;

			// Row (A, B) gives X and row (C, D) gives Y. Example: vertex (10, 0), origin (5, 0),
			// dest (100, 50) and A=0, B=-1, C=1, D=0 give x=5, y=0 and a result of (100, 55).
			vertexPtr[i].Position.X = dest.X + (transform.A * x + transform.B * y);
			vertexPtr[i].Position.Y = dest.Y + (transform.C * x + transform.D * y);
			vertexPtr[i].Color = color;
		}
	}

	public void AddMesh(ushort[] indexArray, VertexPosition2DColor[] vertexArray, ref Vector2D dest, ref Vector2D origin, ref Matrix2D transform, ref Color color)
	{
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, vertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			indexPtr[i] = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition2DColorTexture*)stdBufferEx.Vertices;
		for (var i = 0; i < vertexArray.Length; i++)
		{
			var x = vertexArray[i].Position.X - origin.X;
			var y = vertexArray[i].Position.Y - origin.Y;

			vertexPtr[i].Position.X = dest.X + (transform.A * x + transform.B * y);
			vertexPtr[i].Position.Y = dest.Y + (transform.C * x + transform.D * y);
			// The batch color is combined with each vertex's own color through Color.Multiply
			// instead of replacing it.
			Color.Multiply(ref color, ref vertexArray[i].Color, out vertexPtr[i].Color);
		}
	}

	public void AddMesh(ushort[] indexArray, VertexPosition2DColorTexture[] vertexArray, ref Vector2D dest, ref Vector2D origin, ref Matrix2D transform, ref Color color)
	{
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, vertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			indexPtr[i] = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition2DColorTexture*)stdBufferEx.Vertices;
		for (var i = 0; i < vertexArray.Length; i++)
		{
			var x = vertexArray[i].Position.X - origin.X;
			var y = vertexArray[i].Position.Y - origin.Y;

			vertexPtr[i].Position.X = dest.X + (transform.A * x + transform.B * y);
			vertexPtr[i].Position.Y = dest.Y + (transform.C * x + transform.D * y);
			// Source texture coordinates are copied unchanged; only positions are transformed.
			vertexPtr[i].TextureCoordinates = vertexArray[i].TextureCoordinates;
			Color.Multiply(ref color, ref vertexArray[i].Color, out vertexPtr[i].Color);
		}
	}

	public void AddMesh(ushort[] indexArray, VertexPosition2DTexture[] vertexArray, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color)
	{
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, vertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			indexPtr[i] = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition2DColorTexture*)stdBufferEx.Vertices;
		for (var i = 0; i < vertexArray.Length; i++)
		{
			var x = vertexArray[i].Position.X - origin.X;
			var y = vertexArray[i].Position.Y - origin.Y;

			vertexPtr[i].Position.X = position.X + (transform.A * x + transform.B * y);
			vertexPtr[i].Position.Y = position.Y + (transform.C * x + transform.D * y);
			vertexPtr[i].TextureCoordinates = vertexArray[i].TextureCoordinates;
			// This layout has no color, so the batch color alone fills that field.
			vertexPtr[i].Color = color;
		}
	}

	/// <summary>
	/// Blends each skinned vertex from several bone transforms; the mesh-wide dest/origin/transform
	/// of AddMesh is not used, only the bones' own position, matrix and origin.
	/// </summary>
	public void AddSkinnedMesh(in RenderSkinnedMesh mesh, TransformOrigin2D[] boneModels, ref Color color)
	{
		var indexArray = mesh.Indices;
		var positionArray = mesh.Positions;
		var textureArray = mesh.TextureCoordinates;
		var skinnedVertexArray = mesh.SkinnedVertices;
		var boneVertexArray = mesh.BoneVertices;

		// One output vertex is written per skinned vertex, not per bone vertex.
		var stdBufferEx = _renderBuffer.AllocBuffer(indexArray.Length, skinnedVertexArray.Length);

		var indexPtr = (ushort*)stdBufferEx.Indices;
		var offsetVertex = stdBufferEx.BaseVertex;
		for (var i = 0; i < indexArray.Length; i++)
		{
			indexPtr[i] = (ushort)(indexArray[i] + offsetVertex);
		}

		var vertexPtr = (VertexPosition2DColorTexture*)stdBufferEx.Vertices;

		// Runs across the outer loop, so the bone vertices must be stored in the order of the
		// skinned vertices that use them, each taking BoneVertexCount consecutive entries.
		var boneVertexIndex = 0;
		Vector2D temp = default;
		for (var i = 0; i < skinnedVertexArray.Length; i++)
		{
			// A skinned vertex with a BoneVertexCount of zero skips the inner loop and lands at
			// (0, 0).
			var boneVertexEnd = skinnedVertexArray[i].BoneVertexCount + boneVertexIndex;

			float resultX = 0.0f, resultY = 0.0f;
			for (; boneVertexIndex < boneVertexEnd; boneVertexIndex++)
			{
				ref var boneVertex = ref boneVertexArray[boneVertexIndex];
				ref var bone = ref boneModels[boneVertex.BoneIndex];

				ref readonly var pos = ref bone.Position;
				ref readonly var rot = ref bone.Transform;
				ref var org = ref bone.Origin;

				// Positions are indexed by bone vertex, not by skinned vertex, so each bone
				// influence carries its own source position.
				Vector2D.Subtract(ref positionArray[boneVertexIndex], ref org, out temp);

				// Each influence is the bone's transform of the position relative to its origin,
				// scaled by its weight; two influences at weight 0.5 with results (0, 0) and (10,
				// 0) give (5, 0).
				resultX += (temp.X * rot.A + temp.Y * rot.B + pos.X) * boneVertex.Weight;
				resultY += (temp.X * rot.C + temp.Y * rot.D + pos.Y) * boneVertex.Weight;
			}

			vertexPtr[i].Position.X = resultX;
			vertexPtr[i].Position.Y = resultY;
			// Texture coordinates, unlike positions, are indexed per skinned vertex.
			vertexPtr[i].TextureCoordinates = textureArray[i];
			vertexPtr[i].Color = color;
		}
	}

	[Conditional("PROFILE")]
	void CalculateOverdraw(PrimitiveType primitiveType, ushort[] indices, int indicesCount, VertexPosition2DColorTexture* vertices)
	{
		switch (primitiveType)
		{
			case PrimitiveType.TriangleList:
				for (var i = 0; i < indicesCount; i += 3)
				{
				}

				break;

		}
	}

	void IMeshBatch.AddSkinnedMesh(in RenderSkinnedMesh mesh, TransformOrigin2D[] boneModels, ref Color color)
	{
		// The explicit interface member forwards to the public method.
		AddSkinnedMesh(in mesh, boneModels, ref color);
	}
}
