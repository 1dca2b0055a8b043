/*
 * Declares the particle option bit flags on a 64-bit base, and the physics data that goes with
 * them. Single bits name one option each. The named composites OR those bits into groups:
 * defaults, per-particle properties, emit parameters and environment forces. Masks group the
 * options that affect the particle struct, rendering or the whole system. Two plain structs carry
 * the environment settings and a smaller per-update context of gravity, wind and elapsed time.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Utils;
using Evtero.Renderers;

namespace Evtero.Particles.Emotion;

[Flags]
public enum ParticlesFlags : ulong
{
    None = 0,
    BirthLayer = 1uL,
    DeathLayer = 2uL,
    EmitParticleCount = 4uL,
    Direction = 8uL,
    Angle = 0x10uL,
    Speed = 0x20uL,
    Acceleration = 0x40uL,
    Gravity = 0x80uL,
    Magnetic = 0x100uL,
    Unused = 0x200uL,
    SizeInheritance = 0x400uL,
    ColorR = 0x4000uL,
    ColorG = 0x8000uL,
    ColorB = 0x10000uL,
    ColorA = 0x20000uL,
    /// <summary>
    /// Covers all four channel bits: 0x4000|0x8000|0x10000|0x20000 = 0x3C000.
    /// </summary>
    Color = ColorR | ColorG | ColorB | ColorA,
    Rotate = 0x40000uL,
    RotateByDirection = 0x80000uL,
    SizeX = 0x100000uL,
    SizeY = 0x200000uL,
    Size = SizeX | SizeY,
    Frame = 0x400000uL,
    /// <summary>
    /// Includes SizeX only, not SizeY, so the default size is one-axis.
    /// </summary>
    Default = Direction | Angle | Speed | Acceleration | Gravity | Color | Rotate | SizeX | Frame,
    ParticleProperties = Direction | Angle | Speed | Acceleration | Color | Size | Frame,
    ColorMask = 0x800000uL,
    ParticleStructAffectFlagsMask = Direction | Acceleration | Color | Rotate | Size | Frame | ColorMask,
    /// <summary>
    /// Equals the struct mask plus RotateByDirection.
    /// </summary>
    RenderAffectFlagsMask = ParticleStructAffectFlagsMask | RotateByDirection,
    Turbulence = 0x1000000uL,
    Wind = 0x2000000uL,
    AirResistance = 0x4000000uL,
    SpeedInheritance = 0x8000000uL,
    ColorInheritance = 0x10000000uL,
    EmitParameters = BirthLayer | DeathLayer | EmitParticleCount | SizeInheritance | ColorMask | SpeedInheritance | ColorInheritance,
    BlendPosition = 0x20000000uL,
    MoveByShape = 0x40000000uL,
    Environment = Turbulence | Wind | Gravity | AirResistance | Magnetic | BlendPosition | MoveByShape,
    All = EmitParameters | ParticleProperties | Environment,
    /// <summary>
    /// Rotate lies outside All, because none of its three groups contains it, so it is ORed in
    /// here.
    /// </summary>
    SystemAffectFlagsMask = All | Rotate
}
public struct PhysicsEnvironment
{
    public Vector2D Gravity;
    public Vector2D Wind;
    public Vector2D StartPoint;
    public Vector2D CPoint1;
    public Vector2D CPoint2;
    public Vector2D EndPoint;
    public Vector2D BlendPosition;
    public Vector2D MagneticPoint;
    public nint TurbulenceMapImage;
    public Size TurbulenceMapImageSize;
    public Vector2D TurbulenceEvolution;
    public float MagneticForce;
    public float BlendAlphaMultiplier;
    public float AirResistance;
    public float TurbulenceAffectPosition;
    public float TurbulenceAffectSize;
    public float TurbulenceFadeInTime;
}
public struct PhysicsEnvironmentContext
{
    public Vector2D Gravity;
    public Vector2D Wind;
    public float ElapsedTime;
}
