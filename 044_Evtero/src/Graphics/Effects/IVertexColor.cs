/*
 * Exposes one read-write TextureFunction for a vertex color effect.
 */
namespace Evtero.Graphics.Effects
{
    public interface IVertexColor
    {
        Graphics.TextureFunction TextureFunction { get; set; }
    }
}
