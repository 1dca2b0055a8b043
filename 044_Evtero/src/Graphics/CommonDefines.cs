/*
 * Bit flags that select shader program variants, combined with OR into one ulong.
 */
namespace Evtero.Graphics
{
    public static class CommonDefines
    {
        public const ulong None = 0;
        public const ulong Texturing = 1UL << 0;    //00001
        public const ulong Coloring = 1UL << 1;    //00010
        public const ulong PremultAlpha = 1UL << 2;    //00100
        public const ulong AlphaTexture = 1UL << 3;    //01000
        public const ulong Mips = 1UL << 4;
        public const ulong Instancing = 1UL << 5;
        public const ulong RenderTarget = 1UL << 6;
        /// <summary>
        /// Mask covers only bits 0 to 6, value 127; the vertex attribute bits and the debug bit
        /// fall outside it.
        /// </summary>
        public const ulong Mask = Texturing | Coloring | PremultAlpha | AlphaTexture | Mips | Instancing | RenderTarget;  //1111 111

        public const ulong Position3D = 1UL << 7;
        public const ulong Uv = 1UL << 8;
        public const ulong Normals = 1UL << 9;
        public const ulong Tangent = 1UL << 10;
        public const ulong Color = 1UL << 11;

        public const ulong DebugPixelColor = 1UL << 12;

        /// <summary>
        /// First bit free for program-specific defines; the Blur, LightMap and Program3D defines
        /// all shift up from it.
        /// </summary>
        public const ulong User = 1UL << 13;
    }
}
