/*
 * Shader parameters for a blur pass, plus the define bits that select blur program variants.
 */
namespace Evtero.Graphics
{
    public struct BlurParameters
    {
        public ColorF Color;
        public Vector2D BlurSize;
        public float AlphaMultiplier;
    }

    public static class BlurProgramDefines
    {
        /// <summary>
        /// These bits start at CommonDefines.User, which is 1 &lt;&lt; 13, so they can be OR-ed
        /// with the common flags; Replace ends up as 1 &lt;&lt; 20.
        /// </summary>
        public const ulong Radius1 = CommonDefines.User << 0;
        public const ulong Radius2 = CommonDefines.User << 1;
        public const ulong Radius3 = CommonDefines.User << 2;
        public const ulong Radius4 = CommonDefines.User << 3;
        public const ulong Radius5 = CommonDefines.User << 4;
        public const ulong Radius6 = CommonDefines.User << 5;
        public const ulong Radius7 = CommonDefines.User << 6;
        public const ulong Replace = CommonDefines.User << 7;
    }
}
