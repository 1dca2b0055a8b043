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
        VertexColorTimesTextureColor = Modulate,

        // Scene V1's alpha-texture tint: the vertex colour times the texture, as Modulate.
        AlphaTexture = Modulate,

        // The glow scene objects' names: the blurred copy times the glow colour (Multiply), or
        // the glow colour over the blurred alpha (Glow, Reference), which the blur calls Replace.
        Multiply = Modulate,
        Glow = Replace,
        Reference = Replace
    }
}
