/*
 * Advances one particle layer by one frame, then emits new particles into it. Live particles are
 * aged by ProcessLifeTime; they are stepped by StepParticle while inside a keyframe segment and
 * handed to NextKeyFrame when they reach its end. A particle NextKeyFrame ends is removed by
 * moving the last particle into its slot. Each particle is paired with a context in the birth
 * layer at the same index, which Update refreshes from the particle's state so the particle can
 * act as an emitter. New particles come from an initial burst and from a timed rate, and
 * InitParticle is always followed by NextKeyFrame so the per-second deltas toward keyframe 1 are
 * set before the first step.
 */
using System;
using Evtero.Media;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
public class LayerUpdater2144847341 : LayerUpdater
{
/// <summary>
/// Byte size of one particle slot; Update reads layer.ParticlesData as an array of this struct.
/// </summary>
public override unsafe int ParticleSize => sizeof(Particle14139464);

/// <summary>
/// Fills a fresh particle from the emitter's base values plus signed random variance and keyframe
/// 0. Each t = 1 - 2r turns a random r into a signed factor, e.g. r = 0.25 gives t = 0.5 and r =
/// 0.75 gives t = -0.5.
/// </summary>
protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta)
{
float t;
Vector2D temp;

ref Emitter emitter = ref layer.Emitter;

/* Calculate particle's lifetime. */
t = 1.0f - random.NextFloat() * 2.0f;
(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
(*particle).KeyFrameIndex = 0;
(*particle).ElapsedTime = 0;

/* Calculate particle's start position. */
Vector2D delta2 = default;
// The emit point is moved from Position back toward PrevPosition by the fraction delta. Rate
// emission passes leftover time times frame rate: with 16 ms frames, deltaTime = 0.016, frameRate
// = 62.5, so leftover 0.008 gives delta 0.5, halfway along last frame's motion. Burst emission
// passes 0, which gives the current position.
Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out delta2);
Vector2D.Multiply(in delta2, delta, out delta2);
Vector2D.Add(in emitterContext.Position, in delta2, out (*particle).EmitPosition);

layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out var position);

/* Use texture mask to modulate random values. */
temp.X = random.NextFloat();

// Jitter of ±PositionVariance from (2r - 1), then an offset by the emitter position relative to
// origin; temp.X is kept because it also picks the color mask column.
position.X += (temp.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
position.X += emitter.EmitterPosition.X - origin.X;

temp.Y = random.NextFloat();

position.Y += (temp.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
position.Y += emitter.EmitterPosition.Y - origin.Y;

(*particle).Position.X = transform.A * position.X + transform.B * position.Y;
(*particle).Position.Y = transform.C * position.X + transform.D * position.Y;

(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

// The direction points from DirectionOrigin's shifted point through the spawn offset; a zero
// vector is left as is, and the particle then starts with no velocity from this step.
position.X += emitter.DirectionOrigin.X;
position.Y += emitter.DirectionOrigin.Y;

if (position.X != 0.0f || position.Y != 0.0f)
Vector2D.Normalize(in position, out position);

(*particle).Direction.X = transform.A * position.X + transform.B * position.Y;
(*particle).Direction.Y = transform.C * position.X + transform.D * position.Y;

/* Calculate particle's speed. */
t = 1.0f - random.NextFloat() * 2.0f;
// Speed scales the unit direction, so Direction holds a velocity from here on.
var speed = emitter.Speed + emitter.SpeedVariance * t;

(*particle).Direction.X *= speed;
(*particle).Direction.Y *= speed;

/* Calculate particle accelerations. */
t = 1.0f - random.NextFloat() * 2.0f;
(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;

/* Calculate particle's velocity coupling. */
(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

// The mask pixel uses the same random values as the position jitter, so spawn position and mask
// color are linked. With Width 64 and temp.X 0.5, x = (int)(0.5 * 63) = 31.
var x = (int)(temp.X * (emitter.ColorMaskImageSize.Width - 1));
var y = (int)(temp.Y * (emitter.ColorMaskImageSize.Height - 1));

// The mask is read as 32-bit ARGB pixels in rows of Width pixels, so ColorMaskImage must point to
// at least Width * Height pixels.
var pixelPointer = (uint*)(IntPtr)emitter.ColorMaskImage;
pixelPointer += x + y * emitter.ColorMaskImageSize.Width;

Color color;
color.Argb = *pixelPointer;

ColorF colorMask;
// Bytes are scaled to 0..1; the mask values are also stored on the particle because NextKeyFrame
// multiplies later keyframe colors by them.
colorMask.R = color.R * (1.0f / 255);
colorMask.G = color.G * (1.0f / 255);
colorMask.B = color.B * (1.0f / 255);
colorMask.A = color.A * (1.0f / 255);

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).ColorR = layer.KeyFrames[0].Color.R;
(*particle).ColorMaskR = colorMask.R;
(*particle).ColorR *= colorMask.R;
(*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) +
                     emitterContext.Color.R * emitter.ColorInheritance;
(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * t;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).ColorG = layer.KeyFrames[0].Color.G;
(*particle).ColorMaskG = colorMask.G;
(*particle).ColorG *= colorMask.G;
(*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) +
                     emitterContext.Color.G * emitter.ColorInheritance;
(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * t;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).ColorB = layer.KeyFrames[0].Color.B;
(*particle).ColorMaskB = colorMask.B;
(*particle).ColorB *= colorMask.B;
(*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) +
                     emitterContext.Color.B * emitter.ColorInheritance;
(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * t;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).ColorA = layer.KeyFrames[0].Color.A;
(*particle).ColorMaskA = colorMask.A;
(*particle).ColorA *= colorMask.A;
(*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) +
                     emitterContext.Color.A * emitter.ColorInheritance;
(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * t;

// Size follows the same inheritance blend without a mask; RenderSizeX starts equal to SizeX
// because StepParticle resets it and then adds turbulence.
t = 1.0f - random.NextFloat() * 2.0f;
(*particle).SizeX = layer.KeyFrames[0].Size.X;
(*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) +
                    emitterContext.Size.X * emitter.SizeInheritance;
(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * t;
(*particle).RenderSizeX = (*particle).SizeX;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * t;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * t;

t = 1.0f - random.NextFloat() * 2.0f;
(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
}

/// <summary>
/// frameTime is in milliseconds and becomes seconds in deltaTime. The first loop updates live
/// particles, the second emits initial bursts, and the third emits at the emission rate.
/// </summary>
public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
in Matrix2D transform, in Vector2D scale, float frameTime)
{
float t1;
float deltaTime = frameTime * 1.0e-3f;
float frameRate = 1.0f / deltaTime;

// The layer's total time drives how the turbulence map scrolls, through tContext.
layer.ElapsedTime += deltaTime;

// ParticlesData is pinned only inside this block, so every particle pointer is valid only here.
fixed (byte* layerParticlesDataPointer = layer.ParticlesData)
{
Particle14139464* particles = (Particle14139464*)layerParticlesDataPointer;
Layer birthLayer = layer.BirthLayer;

// One stack context is shared by every particle this frame; it holds gravity and wind scaled once
// by TransformPhysicsParameters.
PhysicsEnvironmentContext* tContext = stackalloc PhysicsEnvironmentContext[1];
(*tContext).ElapsedTime = layer.ElapsedTime;

TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, tContext);

var processCount = 0;
// processCount only advances for particles that stay alive and leave their current segment
// untouched. Every other branch ends in continue, so the same slot is checked again.
while (processCount < layer.ParticlesCount)
{
if (ProcessLifeTime(particles + processCount, layer.KeyFrames, deltaTime))
{
StepParticle(in layer.PhysicsEnvironment, tContext, particles + processCount, deltaTime);
}
else
{
// A false result ends the particle. A true result takes back this frame's time so the next pass
// adds it again against the new target keyframe. A particle that crosses several keyframes in one
// frame is advanced through each of them, and on loopback it ends up at elapsed time 0.
if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + processCount))
{
// The paired birth-layer context at the same index is removed with the particle.
birthLayer.RemoveEmitter(processCount);
layer.ParticlesCount--;
// The last particle fills the gap, so order is not kept, and the moved particle is processed next
// at this index.
particles[processCount] = particles[layer.ParticlesCount];
}
else
{
    particles[processCount].ElapsedTime -= deltaTime;
}
continue;
}

ref var emitterContext = ref birthLayer.EmitterContexts[processCount];
// PrevPosition is saved before the new position so the child layer's InitParticle can interpolate
// along this frame's motion.
emitterContext.PrevPosition = emitterContext.Position;
emitterContext.Position = particles[processCount].RenderPosition;
emitterContext.Direction = particles[processCount].Direction;
emitterContext.Color.R = particles[processCount].ColorR;
emitterContext.Color.G = particles[processCount].ColorG;
emitterContext.Color.B = particles[processCount].ColorB;
emitterContext.Color.A = particles[processCount].ColorA;
emitterContext.Size.X = particles[processCount].RenderSizeX;

processCount++;
}

layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

var contexts = layer.EmitterContexts;
// The configured limit is capped at Capacity so ParticlesCount never exceeds the buffer's slot
// count.
var particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

if (particleLimit > layer.Capacity)
particleLimit = layer.Capacity;

// Burst emission: each context emits its EmitParticleCount once, counted down per particle. If the
// limit stops it, the rest is emitted in later frames.
for (int j = 0; j < layer.EmittersCount; ++j)
{
ref var emitterContext = ref contexts[j];

while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
{
InitParticle(random, layer, ref emitterContext, in origin, in transform,
particles + layer.ParticlesCount, 0.0f);
// NextKeyFrame moves the new particle toward keyframe 1 and sets its deltas; its result is not
// checked here.
NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

// Each new particle gets a paired birth-layer context seeded from its state. float.MinValue marks
// a context that failed the EmitProbability roll.
ref var context = ref birthLayer.AddEmitter();
context.Position = particles[layer.ParticlesCount].RenderPosition;
context.PrevPosition = context.Position;
context.Direction = particles[layer.ParticlesCount].Direction;
context.Color.R = particles[layer.ParticlesCount].ColorR;
context.Color.G = particles[layer.ParticlesCount].ColorG;
context.Color.B = particles[layer.ParticlesCount].ColorB;
context.Color.A = particles[layer.ParticlesCount].ColorA;
context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
context.EmitCount = 0.0f;
context.LifeTime = particles[layer.ParticlesCount].LifeTime;
context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
? 0.0f
: float.MinValue;

layer.ParticlesCount++;
emitterContext.EmitParticleCount--;
}
}

ref var emitterEnvironment = ref layer.EmitterEnvironment;
// EmissionRate is used as the number of seconds between emissions: 0.035 s of accumulated time
// with a rate of 0.01 emits three particles and leaves 0.005.
t1 = emitterEnvironment.EmissionRate;
if (!(t1 > 0.0f))
return; /* Nothing to emit. */

for (int j = 0; j < layer.EmittersCount; ++j)
{
ref var emitterContext = ref contexts[j];

// The context ages by deltaTime inside the condition on every pass. It is skipped once past
// Duration, except when Duration is -1, which means no end.
if (!((emitterContext.ElapsedTime += deltaTime) <= emitterEnvironment.Duration) && emitterEnvironment.Duration != -1.0f)
continue;
// A context that failed its probability roll never emits over time.
if (emitterContext.ElapsedTime < 0) continue;

if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
emitterEnvironment.EndEmitTimePercent != 1.0f)
{
var startEmitTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
var endEmitTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

if (emitterContext.ElapsedTime < startEmitTime ||
emitterContext.ElapsedTime > endEmitTime)
continue; /* Particle life time doesn't fall inside range. */
}

// EmitCount carries the time left over from earlier frames.
var nonEmitTime = emitterContext.EmitCount + deltaTime;

while (nonEmitTime >= t1 && layer.ParticlesCount < particleLimit)
{
// After the subtraction, nonEmitTime is how long ago within this frame the particle was born.
// Particles emitted earlier get more leftover time, so they start nearer PrevPosition and are
// stepped further.
nonEmitTime -= t1;
InitParticle(random, layer, ref emitterContext, in origin, in transform,
particles + layer.ParticlesCount, nonEmitTime * frameRate);
NextKeyFrame(random, in layer.Emitter, layer.KeyFrames,
particles + layer.ParticlesCount);

// A particle that reaches a keyframe within its own leftover time moves on to its
// next keyframe as a live particle does. Only when NextKeyFrame ends it is
// ParticlesCount not advanced, so the next emission overwrites the same slot.
bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, nonEmitTime);
while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
    kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
if (!kept)
continue; /* Particle died too fast. */

ref var context = ref birthLayer.AddEmitter();
// PrevPosition is taken before the catch-up step, so the child context sees the motion between
// spawn and the stepped position.
context.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
StepParticle(in layer.PhysicsEnvironment, tContext, particles + layer.ParticlesCount,
nonEmitTime);
context.Position = particles[layer.ParticlesCount].RenderPosition;
context.Direction = particles[layer.ParticlesCount].Direction;
context.Color.R = particles[layer.ParticlesCount].ColorR;
context.Color.G = particles[layer.ParticlesCount].ColorG;
context.Color.B = particles[layer.ParticlesCount].ColorB;
context.Color.A = particles[layer.ParticlesCount].ColorA;
context.Size.X = particles[layer.ParticlesCount].RenderSizeX;
context.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
// The child accumulator starts at the leftover minus one frame, so once one frame's deltaTime is
// added it equals the time the particle has lived.
context.EmitCount = nonEmitTime - deltaTime;
context.LifeTime = particles[layer.ParticlesCount].LifeTime;
context.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability
? 0.0f
: float.MinValue;

layer.ParticlesCount++;
}

if (nonEmitTime >= t1)
nonEmitTime %= t1;

emitterContext.EmitCount = nonEmitTime;
}
}
}

/// <summary>
/// Adds time and returns true while the particle is still before the start of keyframe
/// KeyFrameIndex, which is the keyframe being approached because NextKeyFrame has already moved the
/// index past the current one. StartTimePercent 0.5 with LifeTime 2 puts the boundary at 1 s.
/// </summary>
protected unsafe bool ProcessLifeTime(Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds)
{
(*particle).ElapsedTime += timeInSeconds;

unchecked
{
return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
}
}

/// <summary>
/// Gravity and wind are scaled per component by the layer scale once per frame, outside the
/// per-particle loop.
/// </summary>
protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
PhysicsEnvironmentContext* context)
{
Vector2D scaleValue = scale;
Vector2D gravity = environment.Gravity;
Vector2D wind = environment.Wind;
Vector2D.Multiply(in scaleValue, in gravity, out (*context).Gravity);
Vector2D.Multiply(in scaleValue, in wind, out (*context).Wind);
}

/// <summary>
/// Moves color, size, rotation and frame linearly by their per-second deltas, then integrates
/// motion. Velocity is updated first and the new velocity then moves Position. Blend, Bezier and
/// turbulence change only RenderPosition, so those offsets are recomputed each step instead of
/// building up in Position.
/// </summary>
protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds)
{
(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
(*particle).RenderSizeX = (*particle).SizeX;
(*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

Vector2D directionAccel = Vector2D.Zero;

/* Calculate radial and tangential acceleration */
if ((*particle).Position.X != 0.0f || (*particle).Position.Y != 0.0f)
{
Vector2D t1 = default, t2;

Vector2D.Normalize(in (*particle).Position, out t1);
// A quarter-turn of the radial unit vector: (1, 0) becomes (0, -1), giving the tangential axis.
t2 = new Vector2D(t1.Y, -t1.X);

t1.X *= (*particle).RadialAccel;
t1.Y *= (*particle).RadialAccel;
t2.X *= (*particle).TangentialAccel;
t2.Y *= (*particle).TangentialAccel;

directionAccel.X = t1.X + t2.X;
directionAccel.Y = t1.Y + t2.Y;
}

/* Calculate direction accelerates. */
directionAccel.X += context->Gravity.X;
directionAccel.Y += context->Gravity.Y;

Vector2D t3 = default;
// The magnetic pull grows with the distance from the particle's absolute position to
// MagneticPoint.
t3.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) *
physicsEnvironment.MagneticForce;
t3.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) *
physicsEnvironment.MagneticForce;
Vector2D.Add(in directionAccel, in t3, out directionAccel);

// Air resistance acts against the current velocity in proportion to its size.
t3.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
t3.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
Vector2D.Add(in directionAccel, in t3, out directionAccel);

/* Update direction. */
(*particle).Direction.X += directionAccel.X * timeInSeconds;
(*particle).Direction.Y += directionAccel.Y * timeInSeconds;

/* Update position. */
(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

/* Apply wind physics. */
(*particle).Position.X += context->Wind.X * timeInSeconds;
(*particle).Position.Y += context->Wind.Y * timeInSeconds;

(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

/* Apply blend position */
float t4 = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
// The Mix weight is the life fraction times BlendAlphaMultiplier.
Vector2D blendPosition = physicsEnvironment.BlendPosition;
Vector2D.Mix(in (*particle).RenderPosition, in blendPosition, t4, out (*particle).RenderPosition);

/* Apply bezier position */
t4 = (*particle).ElapsedTime / (*particle).LifeTime;
// The Bezier curve is sampled at the life fraction and added as an offset, so it restarts when
// loopback resets ElapsedTime.
Vector2D startPoint = physicsEnvironment.StartPoint;
Vector2D controlPoint1 = physicsEnvironment.CPoint1;
Vector2D controlPoint2 = physicsEnvironment.CPoint2;
Vector2D endPoint = physicsEnvironment.EndPoint;
Vector2D.CubicBezierInterpolation(in startPoint,
in controlPoint1,
in controlPoint2,
in endPoint, t4, out t3);
Vector2D.Add(in (*particle).RenderPosition, in t3, out (*particle).RenderPosition);

/* Apply turbulence mapping */
var xCoord = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
var yCoord = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

/* Wrap negative integers. */
xCoord = xCoord < 0 ? -xCoord : xCoord;
yCoord = yCoord < 0 ? -yCoord : yCoord;

// xBound counts whole map widths and x is the remainder.
var xBound = xCoord / physicsEnvironment.TurbulenceMapImageSize.Width;
var yBound = yCoord / physicsEnvironment.TurbulenceMapImageSize.Height;
var x = xCoord - xBound * physicsEnvironment.TurbulenceMapImageSize.Width;
var y = yCoord - yBound * physicsEnvironment.TurbulenceMapImageSize.Height;

/* Wrap corner points */
x += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (x << 1)) * (xBound & 1);
y += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (y << 1)) * (yBound & 1);

/* Fade in displacement. */
t4 = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
if (t4 > 1.0f)
t4 = 1.0f;

Vector2D displacement;
// The map is one byte per pixel. The Y displacement reads the vertically flipped row, so one map
// gives two different components.
var pixelPointer = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
displacement.X = pixelPointer[x + y * physicsEnvironment.TurbulenceMapImageSize.Width];
displacement.Y = pixelPointer[x + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) *
physicsEnvironment.TurbulenceMapImageSize.Width];

// Bytes are mapped to -1..1: 0 gives -1, 255 gives 1.
Vector2D.Multiply(in displacement, 2.0f / 0xff, out displacement);
Vector2D.Subtract(in displacement, 1.0f, out displacement);
Vector2D.Multiply(in displacement, physicsEnvironment.TurbulenceAffectPosition * t4, out t3);

unchecked
{
Vector2D.Add(in (*particle).RenderPosition, in t3, out (*particle).RenderPosition);
}

// Size is also pushed by the X displacement and then kept at zero or above.
t4 = physicsEnvironment.TurbulenceAffectSize * t4;
(*particle).RenderSizeX += displacement.X * t4;

if ((*particle).RenderSizeX < 0)
(*particle).RenderSizeX = 0;
}

/// <summary>
/// Returns false to end the particle when it is at the last keyframe and cannot loop, which needs
/// Loopback, at least two keyframes and a positive lifetime. Otherwise it moves to the next
/// keyframe and sets per-second deltas so each flagged value reaches that keyframe's target, with
/// variance, when the keyframe starts. The flags come from the keyframe being left, and unflagged
/// values get a zero delta and stay as they are.
/// </summary>
protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes,
Particle14139464* particle)
{
/* Loop back or stop if the last key frame has been reached. */
if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
{
if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
return false;

(*particle).KeyFrameIndex = 0;
(*particle).ElapsedTime = 0.0f;
}

ref var currentKeyframe = ref keyframes[(*particle).KeyFrameIndex];
var updateFlags = currentKeyframe.UpdateFlags;

(*particle).KeyFrameIndex++;

float t2, t3, t4, t5, t6, timeAmount;
ref KeyFrame2 nextKeyFrame = ref keyframes[(*particle).KeyFrameIndex];
// The reciprocal of the seconds left until the next keyframe: start 0.5, lifetime 2 and elapsed
// 0.25 give 1 / 0.75.
timeAmount = 1.0f / (nextKeyFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

if ((updateFlags & ParticlesFlags.ColorR) != 0)
{
t4 = 1.0f - random.NextFloat() * 2.0f;

// Target colors are scaled by the mask sampled at spawn, so the tint lasts through every keyframe.
t2 = nextKeyFrame.Color.R * (*particle).ColorMaskR;
(*particle).DeltaColorR = ((t2 + nextKeyFrame.ColorVariance.R * t4) - (*particle).ColorR) * timeAmount;
}
else
{
(*particle).DeltaColorR = 0.0f;
}

if ((updateFlags & ParticlesFlags.ColorG) != 0)
{
t4 = 1.0f - random.NextFloat() * 2.0f;

t3 = nextKeyFrame.Color.G * (*particle).ColorMaskG;
(*particle).DeltaColorG = ((t3 + nextKeyFrame.ColorVariance.G * t4) - (*particle).ColorG) * timeAmount;
}
else
{
(*particle).DeltaColorG = 0.0f;
}

if ((updateFlags & ParticlesFlags.ColorB) != 0)
{
t4 = 1.0f - random.NextFloat() * 2.0f;

t6 = nextKeyFrame.Color.B * (*particle).ColorMaskB;
(*particle).DeltaColorB = ((t6 + nextKeyFrame.ColorVariance.B * t4) - (*particle).ColorB) * timeAmount;
}
else
{
(*particle).DeltaColorB = 0.0f;
}

if ((updateFlags & ParticlesFlags.ColorA) != 0)
{
t4 = 1.0f - random.NextFloat() * 2.0f;

t5 = nextKeyFrame.Color.A * (*particle).ColorMaskA;
(*particle).DeltaColorA = ((t5 + nextKeyFrame.ColorVariance.A * t4) - (*particle).ColorA) * timeAmount;
}
else
{
(*particle).DeltaColorA = 0.0f;
}

if ((updateFlags & ParticlesFlags.SizeX) != 0)
{
t4 = 1.0f - random.NextFloat() * 2.0f;
(*particle).DeltaSizeX = ((nextKeyFrame.Size.X + nextKeyFrame.SizeVariance.X * t4) - (*particle).SizeX) * timeAmount;
}
else
{
(*particle).DeltaSizeX = 0.0f;
}

if ((updateFlags & ParticlesFlags.Rotate) != 0)
{
t4 = 1.0f - random.NextFloat() * 2.0f;
(*particle).DeltaRotate = ((nextKeyFrame.Rotate + nextKeyFrame.RotateVariance * t4) - (*particle).Rotate) * timeAmount;
}
else
{
(*particle).DeltaRotate = 0.0f;
}

// This random value is drawn whether or not the Frame flag is set; without the flag the emitter's
// frame speed is rolled again instead of aiming at a keyframe frame.
t4 = 1.0f - random.NextFloat() * 2.0f;
if ((updateFlags & ParticlesFlags.Frame) != 0)
{
(*particle).FrameSpeed = ((nextKeyFrame.Frame + nextKeyFrame.FrameVariance * t4) - (*particle).Frame) * timeAmount;
}
else
{
(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t4;
}

return true;
}
}
}
