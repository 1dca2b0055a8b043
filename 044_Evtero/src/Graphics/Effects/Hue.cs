/*
 * Applies a hue rotation: Begin picks a Hue program whose defines follow the sampling mode of the
 * texture in slot 0, then uploads the single hue angle as that program's data. Three static
 * builders make 3x3 color matrices that rotate hue, scale saturation and scale contrast; they
 * share one formula shape and differ only in their coefficient tables.
 */
using Evtero.Utils;

namespace Evtero.Graphics.Effects
{
    public class Hue : Effect, IHue
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.HueInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.HueIntType;
        private float _hueAngle;

        /// <summary>
        /// The angle is negated before cosine and sine, both are scaled by saturation, and every
        /// entry is multiplied by contrast. Example: hue 0, saturation 1, contrast 1 gives c=1,
        /// s=0, so M11=0.299+0.701=1 and M21=0.299-0.299=0, which yields the identity. With
        /// saturation 0 all three rows become the same constants, so every output channel gets one
        /// shared mix.
        /// </summary>
        public static void CreateHueTransformYiqColorSpace(float hue, float saturation, float contrast, out Matrix3D hueMatrix)
        {
            MathHelper.CosSin(MathHelper.ToRadians(-hue), out float c, out float s);
            c *= saturation;
            s *= saturation;

            hueMatrix.M11 = (0.299f + 0.701f * c + 0.168f * s) * contrast;
            hueMatrix.M21 = (0.299f - 0.299f * c - 0.328f * s) * contrast;
            hueMatrix.M31 = (0.299f - 0.299f * c + 1.250f * s) * contrast;
            hueMatrix.M12 = (0.587f - 0.587f * c + 0.330f * s) * contrast;
            hueMatrix.M22 = (0.587f + 0.413f * c + 0.035f * s) * contrast;
            hueMatrix.M32 = (0.587f - 0.587f * c - 1.050f * s) * contrast;
            hueMatrix.M13 = (0.114f - 0.114f * c - 0.497f * s) * contrast;
            hueMatrix.M23 = (0.114f - 0.114f * c + 0.292f * s) * contrast;
            hueMatrix.M33 = (0.114f + 0.886f * c - 0.203f * s) * contrast;
        }
        /// <summary>
        /// Same construction with another table; at hue 0 and saturation 1 the diagonal sums, such
        /// as 0.715+0.285, are 1 and the off-diagonals cancel.
        /// </summary>
        public static void CreateHueTransformYPbPrColorSpace(float hue, float saturation, float contrast, out Matrix3D hueMatrix)
        {
            MathHelper.CosSin(MathHelper.ToRadians(-hue), out float c, out float s);
            c *= saturation;
            s *= saturation;

            hueMatrix.M11 = (0.213f + 0.787f * c + 0.181f * s) * contrast;
            hueMatrix.M21 = (0.213f - 0.213f * c - 0.147f * s) * contrast;
            hueMatrix.M31 = (0.213f - 0.213f * c + 0.928f * s) * contrast;
            hueMatrix.M12 = (0.715f - 0.715f * c + 0.606f * s) * contrast;
            hueMatrix.M22 = (0.715f + 0.285f * c - 0.095f * s) * contrast;
            hueMatrix.M32 = (0.715f - 0.715f * c - 0.843f * s) * contrast;
            hueMatrix.M13 = (0.072f - 0.072f * c - 0.788f * s) * contrast;
            hueMatrix.M23 = (0.072f - 0.072f * c + 0.243f * s) * contrast;
            hueMatrix.M33 = (0.072f + 0.928f * c - 0.085f * s) * contrast;
        }
        /// <summary>
        /// Same shape again, with longer constants whose diagonal sums, such as 0.21296+0.78704,
        /// still give 1 at hue 0 and saturation 1.
        /// </summary>
        public static void CreateHueTransformFlashColorSpace(float hue, float saturation, float contrast, out Matrix3D hueMatrix)
        {
            MathHelper.CosSin(MathHelper.ToRadians(-hue), out float c, out float s);
            c *= saturation;
            s *= saturation;

            hueMatrix.M11 = (0.21296f + 0.78704f * c + 0.21294765f * s) * contrast;
            hueMatrix.M21 = (0.21303949f - 0.21303949f * c - 0.14297277f * s) * contrast;
            hueMatrix.M31 = (0.21285541f - 0.21285541f * c + 0.78692025f * s) * contrast;
            hueMatrix.M12 = (0.7148965f - 0.7148965f * c + 0.71495414f * s) * contrast;
            hueMatrix.M22 = (0.715012f + 0.284988f * c - 0.13999861f * s) * contrast;
            hueMatrix.M32 = (0.7151793f - 0.7151793f * c - 0.71488136f * s) * contrast;
            hueMatrix.M13 = (0.07218747f - 0.07218747f * c - 0.9278895f * s) * contrast;
            hueMatrix.M23 = (0.07194794f - 0.07194794f * c + 0.28297114f * s) * contrast;
            hueMatrix.M33 = (0.0719647f + 0.9280353f * c - 0.072038926f * s) * contrast;
        }

        public Hue(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask) => _hueAngle = 0;

        public float HueAngle { get => _hueAngle; set => _hueAngle = value; }

        /// <summary>
        /// Uses nearest-sampling defines when slot 0 is empty, and uploads the angle by reference.
        /// </summary>
        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            Texture texture = context.Textures[0];
            AbstractProgram program = GetProgram(ProgramType.Hue, (ulong)(texture != null ? texture.ProgramDefines : TextureProgramDefine.Nearest) | defs);
            context.SetData(program, ref _hueAngle);
            return program;
        }

        public override void End(IDeviceContext context) { }

        /// <summary>
        /// Plain float equality, so a NaN angle makes an effect unequal even to itself.
        /// </summary>
        public override bool Equals(Effect other) => other is Hue ef && ef._hueAngle == _hueAngle;
    }
}
