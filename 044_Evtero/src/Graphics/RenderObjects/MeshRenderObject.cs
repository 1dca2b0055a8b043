/*
 * Pairs a mesh with an index buffer and a vertex buffer inside a RenderObject, created from the
 * mesh's counts, sizes and data. When the graphics context becomes ready again, both buffers are
 * restored and refilled from the mesh. Disposing releases the RenderObject.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Primitives;

namespace Evtero.Graphics.RenderObjects
{
    public class MeshRenderObject<U, T> : GraphicsObject
        where U : unmanaged 
        where T : unmanaged
    {
        public readonly RenderObject RenderObject;
        public readonly Mesh<U, T> Mesh;

        public MeshRenderObject(IGraphicsDevice device, Mesh<U, T> mesh, BufferUsage indexBufferUsage, BufferUsage vertexBufferUsage) : base(device)
        {
            Mesh = mesh;
            // The vertex stride comes from the layout's first slot only, so the mesh's vertices
            // are expected in one interleaved stream.
            RenderObject = new RenderObject(Mesh.PrimitiveType, Mesh.LayoutDescription, device.CreateIndexBuffer(Mesh.IndexSize, Mesh.IndicesCount, indexBufferUsage, mesh.Indices), device.CreateVertexBuffer(Mesh.LayoutDescription.Slots[0].Stride, Mesh.VerticesCount, vertexBufferUsage, mesh.Vertices));
        }

        /// <summary>
        /// Nothing is kept on loss; all restoring happens in OnContextReady.
        /// </summary>
        protected override void OnContextLost()
        {
        }

        protected override void OnContextReady()
        {
            // The buffers are readied before the uploads below, which then write into them.
            RenderObject.IndexBuffer.DataBuffer.ContextReady();
            RenderObject.VertexBuffer.DataBuffer.ContextReady();


            // Byte counts are element count times stride.
            GraphicsDevice.ImmediateContext.SetData(RenderObject.IndexBuffer.DataBuffer, Mesh.IndicesCount * RenderObject.IndexBuffer.Stride, Mesh.Indices);
            GraphicsDevice.ImmediateContext.SetData(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the RenderObject is disposed; the Mesh is left to its owner.
            if (disposing)
            {
                RenderObject.Dispose();
            }
        }
    }
}
