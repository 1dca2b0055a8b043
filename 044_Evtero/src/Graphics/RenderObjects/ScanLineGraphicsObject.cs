/*
 * Wraps a ScanLine mesh built from a size. Both buffers are static, since no method here updates
 * the mesh.
 */
namespace Evtero.Graphics.RenderObjects
{
    public class ScanLineGraphicsObject : MeshGraphicsObject<ushort, VertexPosition2DTexture>
    {
        public ScanLineGraphicsObject(IGraphicsDevice device, Size size) : base(device, new Primitives.ScanLine(size), Buffers.BufferUsage.Static, Buffers.BufferUsage.Static)
        {
        }
    }
}
