namespace Evtero.Graphics.VertexLayout
{
    public enum VertexFormat
    {
        Vector2D,
        
        Vector3D,
        
        Color,
        
        ColorF,
        
        Matrix2D,
        
        Vector4D
    }
}
