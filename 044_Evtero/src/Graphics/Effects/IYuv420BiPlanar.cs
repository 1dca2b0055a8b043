/*
 * Exposes one read-write UvTexture as a Texture2D.
 */
namespace Evtero.Graphics.Effects
{
    public interface IYuv420BiPlanar
    {
        Texture2D UvTexture { get; set; }
    }
}
