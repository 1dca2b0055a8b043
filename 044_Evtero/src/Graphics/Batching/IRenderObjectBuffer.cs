/*
 * Render buffer that draws a RenderObject with a texture, from startIndex for primitiveCount
 * primitives.
 */
namespace Evtero.Graphics.Batching
{
    public interface IRenderObjectBuffer : IRenderBuffer
    {
        void Render(
            Texture texture,
            RenderObjects.RenderObject renderObject,
            int startIndex,
            int primitiveCount);
    }
}
