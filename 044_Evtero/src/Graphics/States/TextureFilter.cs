namespace Evtero.Graphics.States
{
    public enum TextureFilter
    {
        NearestMipNearest,

        NearestMipLinear,

        LinearMipNearest,

        LinearMipLinear
    }
}
