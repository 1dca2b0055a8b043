namespace Evtero.Graphics.VertexLayout
{
    public enum VertexFormat
    {
        Vector2D,
        
        Vector3D,
        
        Color,
        
        ColorF,
        
        Matrix2D,
        
        Vector4D,

        HalfVector4,

        // The names the OpenGL input layout uses for the same formats.
        Vector2 = Vector2D,
        Vector3 = Vector3D,
        Vector4 = Vector4D,
        Matrix = Matrix2D
    }
}
