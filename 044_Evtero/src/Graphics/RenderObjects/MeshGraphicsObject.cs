/*
 * Ties a CPU-side mesh to the render object built from it: one version for typed meshes and one
 * for meshes that expose raw pointers. The mesh reference is kept so that, when the graphics
 * context becomes ready, the render object's buffers can be readied first and then refilled from
 * the mesh's index and vertex data.
 */
namespace Evtero.Graphics.RenderObjects
{
    public class MeshGraphicsObject<TIndex, TVertex> : RenderGraphicsObject where TIndex : unmanaged where TVertex : unmanaged
    {
        public readonly Mesh<TIndex, TVertex> Mesh;

        /// <summary>
        /// The render object is created with the mesh's initial data before the base constructor
        /// runs and before Mesh is assigned.
        /// </summary>
        public MeshGraphicsObject(IGraphicsDevice device, Mesh<TIndex, TVertex> mesh, Buffers.BufferUsage indexBufferUsage, Buffers.BufferUsage vertexBufferUsage) : base(device, RenderObject.CreateFromMesh<TIndex, TVertex>(device, mesh, indexBufferUsage, vertexBufferUsage))
        {
            Mesh = mesh;
        }

        protected override void OnContextReady()
        {
            base.OnContextReady();
            
            // Uploads IndicesCount times the index stride from the mesh array, and the same
            // pattern follows for vertices. This must come after base.OnContextReady so the
            // buffers have had ContextReady first.
            GraphicsDevice.ImmediateContext.SetData<TIndex>(RenderObject.IndexBuffer.DataBuffer, Mesh.IndicesCount * RenderObject.IndexBuffer.Stride, Mesh.Indices);

            GraphicsDevice.ImmediateContext.SetData<TVertex>(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }
    }

    public class MeshGraphicsObject : RenderGraphicsObject
    {
        public readonly Mesh Mesh;

        public MeshGraphicsObject(IGraphicsDevice device, Mesh mesh, Buffers.BufferUsage indexBufferUsage, Buffers.BufferUsage vertexBufferUsage) : base(device, RenderObject.CreateFromMesh(device, mesh, indexBufferUsage, vertexBufferUsage))
        {
            Mesh = mesh;
        }

        protected override void OnContextReady()
        {
            base.OnContextReady();

            // Does the same refill as the typed version, using the mesh's pointer data.
            GraphicsDevice.ImmediateContext.SetData(RenderObject.IndexBuffer.DataBuffer, Mesh.IndicesCount * RenderObject.IndexBuffer.Stride, Mesh.Indices);

            GraphicsDevice.ImmediateContext.SetData(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }
    }
}
