namespace Evtero.Graphics.Buffers
{
    /// <summary>
    /// Values equal the index size in bytes.
    /// </summary>
    public enum IndexSize
    {
        UnsignedByte = 1,
        
        UnsignedShort = 2,

        // The names the OpenGL code uses.
        ByteIndex = UnsignedByte,
        WordIndex = UnsignedShort,
    }
}
