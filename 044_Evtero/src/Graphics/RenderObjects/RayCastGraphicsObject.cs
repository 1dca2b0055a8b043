/*
 * Wraps a RayCast mesh built from light geometry. Indices go into a static buffer and vertices
 * into a dynamic one, because SetCastCenter rewrites the vertices and uploads them again.
 */
namespace Evtero.Graphics.RenderObjects
{
    public class RayCastGraphicsObject : MeshGraphicsObject<ushort, VertexPosition2DTexture>
    {
        public RayCastGraphicsObject(IGraphicsDevice device, Primitives.LightGeomerty lightGeomerty) : base(device, new Primitives.RayCast(lightGeomerty), Buffers.BufferUsage.Static, Buffers.BufferUsage.Dynamic)
        {
        }

        /// <summary>
        /// The cast cannot yield null, since the constructor always passes a RayCast as the mesh.
        /// </summary>
        public void SetCastCenter(Vector2D center)
        {
            (Mesh as Primitives.RayCast).SetCastCenter(center);
            GraphicsDevice.ImmediateContext.SetData<VertexPosition2DTexture>(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }
    }
}
