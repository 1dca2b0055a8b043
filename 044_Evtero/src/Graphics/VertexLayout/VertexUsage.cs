namespace Evtero.Graphics.VertexLayout
{
    public enum VertexUsage
    {
        Position,

        Color,

        TextureCoordinate,

        Origin,

        Transform,

        Normals,

        Tangent,

        Color1,

        Count,

        // The names the OpenGL programs use for the same inputs.
        TintOffset = Color1,
        BlendIndices = Origin,
        BlendWeights = Transform,
        Normal = Normals,
        PrimaryColor = Color,
        TexCoords0 = TextureCoordinate
    }
}
