/*
 * Stores one emitter's settings as public fields with no logic: spawn timing and rate, position
 * and forces, per-shape emitter data, particle motion values with their variances, turbulence
 * settings, and the names of sprite and colour-mask assets.
 */
namespace Evtero.Particles.Emotion
{
    public class EmitterResource
    {
        public int ParticleLimit;

        /// <summary>
        /// The EmitterFunctions constants are also the positions of the emitters in
        /// EmitterFunctions.Functions.
        /// </summary>
        public int EmitterFunction;
        public int InitialParticleCount;
        public float EmitProbability;

        public float Duration;
        public float StartEmitTimePercent;
        public float EndEmitTimePercent;
        public float EmissionRate;

        public Vector2D EmitterPosition;
        public Vector2D PositionVariance;
        public Vector2D DirectionOrigin;

        public Vector2D MagneticPoint;
        public float MagneticForce;

        public Vector2D Gravity;
        public Vector2D Wind;

        public Vector2D BlendPosition;
        public float BlendAlphaMultiplier;

        public float CircleEmitterRadius;

        public int GridColumnCount;
        public int GridRowCount;

        public int GridEmitterWidth;
        public int GridEmitterHeight;

        public float AirResistance;
        public float SpeedInheritance;
        public float ColorInheritance;
        public float SizeInheritance;

        public float LifeTime;
        public float LifeTimeVariance;

        public float Angle;
        public float AngleVariance;
        public float Speed;
        public float SpeedVariance;

        public float TangentialAccel;
        public float TangentialAccelVariance;
        public float RadialAccel;
        public float RadialAccelVariance;

        public float FrameSpeed;
        public float FrameSpeedVariance;

        public bool Loopback;

        public string TurbulenceMapName;
        public Vector2D TurbulenceEvolution;
        public float TurbulenceAffectPosition;
        public float TurbulenceAffectSize;
        public float TurbulenceFadeInTime;

        public Vector2D StartPoint;
        public Vector2D CPoint1;
        public Vector2D CPoint2;
        public Vector2D EndPoint;

        public string SpriteName;
        public string ColorMaskName;

        /// <summary>
        /// When handed to PointLineEmitter, the points are read as consecutive pairs, one segment
        /// per pair.
        /// </summary>
        public Vector2D[] PointLines;
        /// <summary>
        /// When handed to CubicBezierEmitter, the points are read in groups of four control points,
        /// one curve per group.
        /// </summary>
        public Vector2D[] CubicBezier;
    }
}
