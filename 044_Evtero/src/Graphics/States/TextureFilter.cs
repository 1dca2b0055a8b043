namespace Evtero.Graphics.States
{
    public enum TextureFilter
    {
        NearestMipNearest,

        NearestMipLinear,

        LinearMipNearest,

        LinearMipLinear,

        // The names the OpenGL code and the scene resources use.
        Linear = LinearMipLinear,
        LinearMipPoint = LinearMipNearest,
        MipLinear = NearestMipLinear,
        Point = NearestMipNearest
    }
}
