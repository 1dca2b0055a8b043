namespace Evtero.Graphics.Buffers
{
    public enum BufferUsage
    {
        Static,

        Dynamic
    }
}
