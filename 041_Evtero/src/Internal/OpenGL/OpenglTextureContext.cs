namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// Contains information relating to the state of a texture.
    /// </summary>
    public struct OpenglTextureContext
    {
        /// <summary>
        /// The ID of the texture in OpenGL.
        /// </summary>
        public int TextureId;
        /// <summary>
        /// The last texture unit used to apply this texture. Set to -1 by stack allocators of this object.
        /// </summary>
        public int LastUnitUsed;
    }
}
