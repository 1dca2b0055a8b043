/*
 * Takes U, V and A textures and a scale by ref in one call.
 */
namespace Evtero.Graphics.Effects
{
    public interface IYuvConversion
    {
        void SetYuvParameters(
            Texture2D u,
            Texture2D v,
            Texture2D a,
            ref Vector2D scale);
    }
}
