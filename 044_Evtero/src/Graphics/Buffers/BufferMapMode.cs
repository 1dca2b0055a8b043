namespace Evtero.Graphics.Buffers
{
    /// <summary>
    /// Read, Write and ReadWrite take 1 to 3; WriteDiscard is pinned at 4 and WriteNoOverwrite
    /// follows as 5.
    /// </summary>
    public enum BufferMapMode
    {
        Read = 1,

        Write,

        ReadWrite,

        WriteDiscard = 4,

        WriteNoOverwrite,

        // The names the OpenGL code uses.
        DiscardWire = WriteDiscard,
        DiscardWireUnsynchronized = WriteNoOverwrite
    }
}
