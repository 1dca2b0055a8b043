namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// OpenGL ES's constants by their C names, as the shared slots' renderer state reads them.
    /// </summary>
    public static class GL
    {
        public const int GL_TEXTURE0 = 0x84C0;
    }
}
