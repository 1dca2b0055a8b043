namespace Evtero.Graphics
{
    public enum TextureFunction
    {
        Add,

        Modulate,

        Blend,

        Replace,

        Keep,

        // The name scene V1 uses.
        VertexColorTimesTextureColor = Modulate
    }
}
