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

        Count
    }
}
