/*
 * Sets a second, third and fourth texture, each with its own texture function, all readable and
 * writable.
 */
namespace Evtero.Graphics.Effects
{
    public interface IMultiTexture
    {
        Graphics.TextureFunction SecondTextureFunction { get; set; }

        Graphics.TextureFunction ThirdTextureFunction { get; set; }

        Graphics.TextureFunction FourthTextureFunction { get; set; }

        Texture2D SecondTexture { get; set; }

        Texture2D ThirdTexture { get; set; }

        Texture2D FourthTexture { get; set; }
    }
}
