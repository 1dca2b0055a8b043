/*
 * Shader parameters for a light-map pass, plus its blur radius define bits.
 */
namespace Evtero.Graphics
{
    public struct LightMapParameters
    {
        public Vector2D Center;
        public Vector2D SpotSize;
        public ColorF DiffuseColor;
        public ColorF AmbientColor;
        public float InvLength;
        public float InvWidth;
        public float BlurMultiplier;
    }

    public static class LightMapProgramDefines
    {
        /// <summary>
        /// These use the same User-based bits as BlurProgramDefines Radius1 to Radius3, so the
        /// values coincide across the two programs.
        /// </summary>
        public const ulong BlurRadius1 = CommonDefines.User << 0;
        public const ulong BlurRadius2 = CommonDefines.User << 1;
        public const ulong BlurRadius3 = CommonDefines.User << 2;
    }
}
