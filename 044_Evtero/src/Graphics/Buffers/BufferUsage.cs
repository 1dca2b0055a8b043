namespace Evtero.Graphics.Buffers
{
    public enum BufferUsage
    {
        Static,

        Dynamic,

        // The names the OpenGL code uses.
        StaticDraw = Static,
        DynamicDraw = Dynamic
    }
}
