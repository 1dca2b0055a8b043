/*
 * Wraps a RayCast mesh built from light geometry; indices stay static while vertices are dynamic
 * and are re-uploaded whenever the cast center moves.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Primitives;

namespace Evtero.Graphics.RenderObjects
{
    public class RayCastRenderObject : MeshRenderObject<ushort, VertexPosition2DTexture>
    {
        public RayCastRenderObject(IGraphicsDevice device, LightGeomerty lightGeomerty) : base(device, new RayCast(lightGeomerty), BufferUsage.Static, BufferUsage.Dynamic)
        {
        }

        public void SetCastCenter(Vector2D center)
        {
            ((RayCast)(object)Mesh).SetCastCenter(center);
            // Uploads the whole vertex array again, not just the changed part.
            GraphicsDevice.ImmediateContext.SetData(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }
    }
}
