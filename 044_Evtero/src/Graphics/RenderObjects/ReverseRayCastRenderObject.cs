/*
 * Wraps a ReverseRayCast mesh built from light geometry, with static indices and dynamic vertices
 * that are recomputed and re-uploaded each time the cast center is set.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Primitives;

namespace Evtero.Graphics.RenderObjects
{
    public class ReverseRayCastRenderObject : MeshRenderObject<ushort, VertexPosition2DTexture>
    {
        public ReverseRayCastRenderObject(IGraphicsDevice device, LightGeomerty lightGeomerty) : base(device, new ReverseRayCast(lightGeomerty), BufferUsage.Static, BufferUsage.Dynamic)
        {
        }

        public void SetCastCenter(Vector2D center)
        {
            ((ReverseRayCast)(object)Mesh).SetCastCenter(center);
            // The full vertex array is sent again after each center change.
            GraphicsDevice.ImmediateContext.SetData(RenderObject.VertexBuffer.DataBuffer, Mesh.VerticesCount * RenderObject.VertexBuffer.Stride, Mesh.Vertices);
        }
    }
}
