/*
 * Wraps a ReverseRayCast mesh built from light geometry. Indices are static and vertices dynamic,
 * because SetCastCenter rewrites and re-uploads the vertices.
 */
namespace Evtero.Graphics.RenderObjects
{
    public class ReverseRayCastGraphicsObject : MeshGraphicsObject<ushort, VertexPosition2DTexture>
    {
        public ReverseRayCastGraphicsObject(IGraphicsDevice device, Primitives.LightGeomerty lightGeomerty) : base(device, new Primitives.ReverseRayCast(lightGeomerty), Buffers.BufferUsage.Static, Buffers.BufferUsage.Dynamic)
        {
        }

        /// <summary>
        /// The cast cannot yield null, since the constructor always passes a ReverseRayCast as the
        /// mesh.
        /// </summary>
        public void SetCastCenter(Vector2D center)
        {
            (Mesh as Primitives.ReverseRayCast).SetCastCenter(center);
            GraphicsDevice.ImmediateContext.SetData<VertexPosition2DTexture>(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }
    }
}
