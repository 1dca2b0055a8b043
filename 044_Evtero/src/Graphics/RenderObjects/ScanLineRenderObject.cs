/*
 * Wraps a ScanLine mesh built from a size; both buffers are static, since nothing here changes the
 * mesh after it is built.
 */
using Evtero.Graphics.Buffers;
using Evtero.Graphics.Primitives;

namespace Evtero.Graphics.RenderObjects
{
    public class ScanLineRenderObject : MeshRenderObject<ushort, VertexPosition2DTexture>
    {
        public ScanLineRenderObject(IGraphicsDevice device, Size size) : base(device, new ScanLine(size), BufferUsage.Static, BufferUsage.Static)
        {
        }
    }
}
