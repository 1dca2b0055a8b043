/*
 * Holds particle system settings as wrapper objects rather than plain numbers, with one wrapper
 * class per kind of value: texture name, float, int, 2D vector and RGBA colour. Most settings come
 * in pairs of a base value and a matching Variance value, such as Speed and SpeedVariance. The
 * vector and colour wrappers convert themselves into the engine's Vector2D and ColorF types.
 */
namespace Evtero.Resource.Scene.V1
{
    /// <summary>
    /// No member here carries a JSONValue attribute. BlendFuncSource and BlendFuncDestination are
    /// plain ints, not BlendFactor values as on BlendEffect.
    /// </summary>
    public class ParticleDescription
    {
        public TextureElement Texture { get; set; }
        public VectorElement SourcePosition { get; set; }
        public VectorElement SourcePositionVariance { get; set; }
        public FloatElement Speed { get; set; }
        public FloatElement SpeedVariance { get; set; }
        public FloatElement LifeSpan { get; set; }
        public FloatElement LifeSpanVariance { get; set; }
        public FloatElement Angle { get; set; }
        public FloatElement AngleVariance { get; set; }
        public VectorElement Gravity { get; set; }
        public FloatElement RadialAcceleration { get; set; }
        public FloatElement TangentialAcceleration { get; set; }
        public FloatElement RadialAccelVariance { get; set; }
        public FloatElement TangentialAccelVariance { get; set; }
        public ColorElement StartColor { get; set; }
        public ColorElement StartColorVariance { get; set; }
        public ColorElement FinishColor { get; set; }
        public ColorElement FinishColorVariance { get; set; }
        public IntElement MaxParticles { get; set; }
        public FloatElement StartParticleSize { get; set; }
        public FloatElement StartParticleSizeVariance { get; set; }
        public FloatElement FinishParticleSize { get; set; }
        public FloatElement FinishParticleSizeVariance { get; set; }
        public FloatElement Duration { get; set; }
        public IntElement BlendFuncSource { get; set; }
        public IntElement BlendFuncDestination { get; set; }
        public FloatElement RotationStart { get; set; }
        public FloatElement RotationStartVariance { get; set; }
        public FloatElement RotationEnd { get; set; }
        public FloatElement RotationEndVariance { get; set; }
    }

    public class TextureElement
    {
        public string Name { get; set; }
    }

    public class FloatElement
    {
        public float Value { get; set; }
    }

    public class IntElement
    {
        public int Value { get; set; }
    }

    public class VectorElement
    {
        public float X { get; set; }
        public float Y { get; set; }

        /// <summary>
        /// Builds a new Vector2D from X and Y on each call.
        /// </summary>
        public Vector2D ToVector2D()
        {
            return new Vector2D(X, Y);
        }
    }

    public class ColorElement
    {
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
        public float Alpha { get; set; }

        /// <summary>
        /// Passes the four floats straight to ColorF without scaling, so a red of 0.5 stays 0.5.
        /// Unlike ColorDescription, the components here are floats, not bytes.
        /// </summary>
        public ColorF ToColorF()
        {
            return new ColorF(Red, Green, Blue, Alpha);
        }
    }
}
