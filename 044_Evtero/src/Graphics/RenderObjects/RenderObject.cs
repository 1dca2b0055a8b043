/*
 * Owns an index buffer and a vertex buffer on the device, along with the primitive type and vertex
 * layout needed to draw them. A render object is built either from a mesh, whose data reaches the
 * device as raw pointers when the buffers are created, or from buffers already made. In both cases
 * it disposes the buffers and forwards context restoration to them.
 */
using System;

namespace Evtero.Graphics.RenderObjects
{
    public class RenderObject : GraphicsObject
    {
        public readonly PrimitiveType PrimitiveType;
        public readonly VertexLayout.LayoutDescription LayoutDescription;
        public readonly Buffers.IndexBufferView IndexBuffer;
        public readonly Buffers.VertexBufferView VertexBuffer;

        /// <summary>
        /// Pins both arrays so their addresses stay fixed. The pointers are valid only while the
        /// fixed statements last, which is the constructor call, and an empty array pins as a null
        /// pointer.
        /// </summary>
        public static unsafe RenderObject CreateFromMesh<TIndex, TVertex>(IGraphicsDevice device, Mesh<TIndex, TVertex> mesh, Buffers.BufferUsage indexBufferUsage, Buffers.BufferUsage vertexBufferUsage) where TIndex : unmanaged where TVertex : unmanaged
        {
            fixed(TIndex* pIndex = mesh.Indices)
            fixed (TVertex* pVertex = mesh.Vertices)
                return new RenderObject(device, 
                    mesh.PrimitiveType, 
                    mesh.IndexSize,
                    mesh.LayoutDescription, 
                    mesh.IndicesCount,
                    mesh.VerticesCount,
                    new IntPtr(pIndex),
                    new IntPtr(pVertex), 
                    indexBufferUsage,
                    vertexBufferUsage);
        }

        /// <summary>
        /// The non-generic mesh already exposes its data as pointers, so they are passed through
        /// without pinning.
        /// </summary>
        public static RenderObject CreateFromMesh(IGraphicsDevice device, Mesh mesh, Buffers.BufferUsage indexBufferUsage, Buffers.BufferUsage vertexBufferUsage)
        {
            return new RenderObject(device,
                    mesh.PrimitiveType,
                    mesh.IndexSize,
                    mesh.LayoutDescription,
                    mesh.IndicesCount,
                    mesh.VerticesCount,
                    mesh.Indices,
                    mesh.Vertices,
                    indexBufferUsage,
                    vertexBufferUsage);
        }

        /// <summary>
        /// Creates both buffers immediately from the given data. The vertex stride comes from the
        /// layout's first slot only, and the index size comes from the argument.
        /// </summary>
        public RenderObject(IGraphicsDevice device, PrimitiveType primitiveType, Buffers.IndexSize indexSize, VertexLayout.LayoutDescription description, int indicesCount, int verticesCount, IntPtr indices, IntPtr vertices, Buffers.BufferUsage indexBufferUsage, Buffers.BufferUsage vertexBufferUsage) : base(device)
        {
            PrimitiveType = primitiveType;
            LayoutDescription = description;
            IndexBuffer = device.CreateIndexBuffer(indexSize, indicesCount, indexBufferUsage, indices);
            VertexBuffer = device.CreateVertexBuffer(description.Slots[0].Stride, verticesCount, vertexBufferUsage, vertices);
        }

        /// <summary>
        /// Takes over buffers already made and filled.
        /// </summary>
        public RenderObject(PrimitiveType primitiveType, VertexLayout.LayoutDescription description, Buffers.IndexBufferView indexBuffer, Buffers.VertexBufferView vertexBuffer) : base(indexBuffer.DataBuffer.GraphicsDevice)
        {
            // The device is taken from the index buffer's data buffer; the vertex buffer's device
            // is not checked.
            PrimitiveType = primitiveType;
            LayoutDescription = description;
            IndexBuffer = indexBuffer;
            VertexBuffer = vertexBuffer;
        }

        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
            // Restores the index buffer, then the vertex buffer. Their contents are not refilled
            // here; MeshGraphicsObject does that after calling this.
            IndexBuffer.DataBuffer.ContextReady();
            VertexBuffer.DataBuffer.ContextReady();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the explicit dispose path releases the buffer views.
            if (disposing)
            {
                IndexBuffer.Dispose();
                VertexBuffer.Dispose();
            }
        }
    }
}
