/*
 * Advances one particle layer by a frame, then spawns new particles from its emitter contexts.
 * Particles live in the layer's raw ParticlesData bytes, pinned and read as Particle5488712
 * structs, with ParticlesCount marking the live prefix. Each live particle is mirrored into an
 * emitter context of layer.BirthLayer at the same index, so that layer's particles can be emitted
 * from it. Spawning runs InitParticle and then NextKeyFrame, which sets the per-second deltas.
 * ProcessLifeTime and StepParticle then age and move the particle.
 */
using Evtero.Particles.Emotion;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
public class LayerUpdater1062454765:LayerUpdater
{
/// <summary>
/// Byte size of one particle struct, which is the stride Update uses when it reads ParticlesData as
/// a Particle5488712 array.
/// </summary>
public override unsafe int ParticleSize{get{return sizeof(Particle5488712);}}
/// <summary>
/// delta selects the emit point between the emitter's current position (0) and its previous
/// position (1), so particles born earlier in the frame trail behind a moving emitter.
/// </summary>
protected unsafe void InitParticle(XorshiftRandom random,Layer layer,ref EmitterContext emitterContext,in Vector2D origin,in Matrix2D transform,Particle5488712*particle,float delta)
{
Vector2D emitPosition;
Vector2D position;
ref Emitter emitter=ref layer.Emitter;
// Maps a NextFloat value in 0..1 to a symmetric factor from 1 to -1. Every property below draws
// its own factor, so reordering the draws changes which random value each property gets.
float randomness=1f-random.NextFloat()*2f;
particle->LifeTime=emitter.LifeTime+emitter.LifeTimeVariance*randomness;
particle->KeyFrameIndex=0;
particle->ElapsedTime=0f;
Vector2D v=default;
// EmitPosition = Position + (PrevPosition - Position) * delta; for example, delta 0.5 puts the
// particle halfway between the two positions.
Vector2D.Subtract(in emitterContext.PrevPosition,in emitterContext.Position,out v);
Vector2D.Multiply(in v,delta,out v);
Vector2D.Add(in emitterContext.Position,in v,out particle->EmitPosition);
// Position is an offset from EmitPosition: the emitter shape's point, plus jitter within
// PositionVariance, plus the emitter offset from origin.
layer.EmitterFunction.Emit(random,in layer.EmitterFunctionParameters,out position);
emitPosition.X=random.NextFloat();
position.X+=(emitPosition.X*2f-1f)*emitter.PositionVariance.X;
position.X+=emitter.EmitterPosition.X-origin.X;
emitPosition.Y=random.NextFloat();
position.Y+=(emitPosition.Y*2f-1f)*emitter.PositionVariance.Y;
position.Y+=emitter.EmitterPosition.Y-origin.Y;
// Only the 2x2 part of transform (A B / C D) is applied, because translation is already carried by
// EmitPosition.
particle->Position.X=transform.A*position.X+transform.B*position.Y;
particle->Position.Y=transform.C*position.X+transform.D*position.Y;
particle->RenderPosition.X=particle->EmitPosition.X+particle->Position.X;
particle->RenderPosition.Y=particle->EmitPosition.Y+particle->Position.Y;
// The launch direction points from -DirectionOrigin through the spawn offset. The zero check
// avoids normalizing a zero vector, which leaves Direction at zero for that particle.
position.X+=emitter.DirectionOrigin.X;
position.Y+=emitter.DirectionOrigin.Y;
if(position.X!=0||position.Y!=0)
{
Vector2D.Normalize(in position,out position);
}
particle->Direction.X=transform.A*position.X+transform.B*position.Y;
particle->Direction.Y=transform.C*position.X+transform.D*position.Y;
randomness=1f-random.NextFloat()*2f;
float speed=emitter.Speed+emitter.SpeedVariance*randomness;
particle->Direction.X*=speed;
particle->Direction.Y*=speed;
randomness=1f-random.NextFloat()*2f;
particle->RadialAccel=emitter.RadialAccel+emitter.RadialAccelVariance*randomness;
randomness=1f-random.NextFloat()*2f;
particle->TangentialAccel=emitter.TangentialAccel+emitter.TangentialAccelVariance*randomness;
// Added after scaling by speed, so the inherited share of the emitter's velocity is not itself
// randomized.
particle->Direction.X+=emitterContext.Direction.X*emitter.SpeedInheritance;
particle->Direction.Y+=emitterContext.Direction.Y*emitter.SpeedInheritance;
randomness=1f-random.NextFloat()*2f;
particle->ColorR=layer.KeyFrames[0].Color.R;
// Linear mix between keyframe 0 and the emitter's color. For example, ColorInheritance 0.25 with a
// key R of 1 and an emitter R of 0 gives 0.75 before variance.
particle->ColorR=particle->ColorR*(1f-emitter.ColorInheritance)+emitterContext.Color.R*emitter.ColorInheritance;
particle->ColorR+=layer.KeyFrames[0].ColorVariance.R*randomness;
randomness=1f-random.NextFloat()*2f;
particle->ColorG=layer.KeyFrames[0].Color.G;
particle->ColorG=particle->ColorG*(1f-emitter.ColorInheritance)+emitterContext.Color.G*emitter.ColorInheritance;
particle->ColorG+=layer.KeyFrames[0].ColorVariance.G*randomness;
randomness=1f-random.NextFloat()*2f;
particle->ColorB=layer.KeyFrames[0].Color.B;
particle->ColorB=particle->ColorB*(1f-emitter.ColorInheritance)+emitterContext.Color.B*emitter.ColorInheritance;
particle->ColorB+=layer.KeyFrames[0].ColorVariance.B*randomness;
randomness=1f-random.NextFloat()*2f;
particle->ColorA=layer.KeyFrames[0].Color.A;
particle->ColorA=particle->ColorA*(1f-emitter.ColorInheritance)+emitterContext.Color.A*emitter.ColorInheritance;
particle->ColorA+=layer.KeyFrames[0].ColorVariance.A*randomness;
randomness=1f-random.NextFloat()*2f;
particle->SizeX=layer.KeyFrames[0].Size.X;
particle->SizeX=particle->SizeX*(1f-emitter.SizeInheritance)+emitterContext.Size.X*emitter.SizeInheritance;
particle->SizeX+=layer.KeyFrames[0].SizeVariance.X*randomness;
particle->RenderSizeX=particle->SizeX;
randomness=1f-random.NextFloat()*2f;
particle->Frame=layer.KeyFrames[0].Frame+layer.KeyFrames[0].FrameVariance*randomness;
randomness=1f-random.NextFloat()*2f;
particle->FrameSpeed=emitter.FrameSpeed+emitter.FrameSpeedVariance*randomness;
}
/// <summary>
/// frameTime is in milliseconds. For 16 ms, timeInSeconds is 0.016 and rateOfFrameTime is 62.5,
/// which later turns leftover seconds into the fraction of a frame used as InitParticle's delta.
/// </summary>
public override unsafe void Update(Layer layer,XorshiftRandom random,in Vector2D origin,in Matrix2D transform,in Vector2D scale,float frameTime)
{
float timeInSeconds=frameTime*0.001f;
float rateOfFrameTime=1f/timeInSeconds;
layer.ElapsedTime+=timeInSeconds;
// Pinning keeps the particle pointers valid while particles are read, written, swapped and
// appended in place.
fixed(byte*bytes=layer.ParticlesData)
{
Particle5488712*particles=(Particle5488712*)bytes;
Layer prevLayer=layer.BirthLayer;
// Gravity and wind are scaled once per call into this stack context and shared by every
// StepParticle call below.
PhysicsEnvironmentContext*context=stackalloc PhysicsEnvironmentContext[1];
context->ElapsedTime=layer.ElapsedTime;
TransformPhysicsParameters(in layer.PhysicsEnvironment,in scale,context);
for(int i=0;i<layer.ParticlesCount;i++)
{
// While the particle is still short of its target keyframe's start time, it is only stepped.
// Otherwise it either advances to the next keyframe or dies.
if(ProcessLifeTime(&particles[i],layer.KeyFrames,timeInSeconds))
{
StepParticle(in layer.PhysicsEnvironment,context,&particles[i],timeInSeconds);
}
else 
{
if(!NextKeyFrame(random,in layer.Emitter,layer.KeyFrames,&particles[i]))
{
// Removal swaps the last live particle into slot i. The i-- below makes the loop process that
// swapped-in particle, which has not been updated yet this frame.
prevLayer.RemoveEmitter(i);
layer.ParticlesCount--;
particles[i]=particles[layer.ParticlesCount];
}
else
{
    // Takes back the time ProcessLifeTime just added, so re-running slot i against the new
    // keyframe ages the particle only once this frame.
    particles[i].ElapsedTime -= timeInSeconds;
}
i--;
continue;
}
ref EmitterContext prevEmitterContext=ref prevLayer.EmitterContexts[i];
// Keeping the old position as PrevPosition lets the birth layer's InitParticle interpolate spawn
// points along this particle's movement over the frame.
prevEmitterContext.PrevPosition=prevEmitterContext.Position;
prevEmitterContext.Position=particles[i].RenderPosition;
prevEmitterContext.Direction=particles[i].Direction;
prevEmitterContext.Color.R=particles[i].ColorR;
prevEmitterContext.Color.G=particles[i].ColorG;
prevEmitterContext.Color.B=particles[i].ColorB;
prevEmitterContext.Color.A=particles[i].ColorA;
prevEmitterContext.Size.X=particles[i].RenderSizeX;
}
layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
var emitterContexts=layer.EmitterContexts;
// The limit is clamped to Capacity, so the appends at particles[ParticlesCount] never go past that
// count.
uint particleLimit=(uint)layer.EmitterEnvironment.ParticleLimit;
if(particleLimit>layer.Capacity)
{
particleLimit=layer.Capacity;
}
for(int i=0;i<layer.EmittersCount;i++)
{
ref EmitterContext emitterContext=ref emitterContexts[i];
// Burst emission: a context spawns its remaining EmitParticleCount at once at its current position
// (delta 0). Whatever the limit blocks stays counted and is retried next frame.
while(emitterContext.EmitParticleCount>0&&layer.ParticlesCount<particleLimit)
{
InitParticle(random,layer,ref emitterContext,in origin,in transform,&particles[layer.ParticlesCount],0f);
NextKeyFrame(random,in layer.Emitter,layer.KeyFrames,&particles[layer.ParticlesCount]);
ref EmitterContext newEmitterContext=ref prevLayer.AddEmitter();
newEmitterContext.Position=particles[layer.ParticlesCount].RenderPosition;
// A fresh context has not moved yet, so its previous position equals its current one.
newEmitterContext.PrevPosition=newEmitterContext.Position;
newEmitterContext.Direction=particles[layer.ParticlesCount].Direction;
newEmitterContext.Color.R=particles[layer.ParticlesCount].ColorR;
newEmitterContext.Color.G=particles[layer.ParticlesCount].ColorG;
newEmitterContext.Color.B=particles[layer.ParticlesCount].ColorB;
newEmitterContext.Color.A=particles[layer.ParticlesCount].ColorA;
newEmitterContext.Size.X=particles[layer.ParticlesCount].RenderSizeX;
// The burst count is set whatever the probability roll gives; the roll below only gates rate-based
// emission through ElapsedTime.
newEmitterContext.EmitParticleCount=prevLayer.EmitterEnvironment.InitialParticleCount;
newEmitterContext.EmitCount=0f;
newEmitterContext.LifeTime=particles[layer.ParticlesCount].LifeTime;
newEmitterContext.ElapsedTime=random.NextFloat()<=prevLayer.EmitterEnvironment.EmitProbability?0f:float.MinValue;
layer.ParticlesCount++;
emitterContext.EmitParticleCount--;
}
}
ref EmitterEnvironment emitterEnvironment=ref layer.EmitterEnvironment;
float emissionRate=emitterEnvironment.EmissionRate;
// emissionRate acts as the interval in seconds between emissions, because the accumulator is
// compared against it.
if(emissionRate>0f)
{
for(int i=0;i<layer.EmittersCount;i++)
{
ref EmitterContext emitterContext=ref emitterContexts[i];
float elapsedTime=emitterContext.ElapsedTime+=timeInSeconds;
// A context that failed its probability roll never emits over time.
if(elapsedTime < 0) continue;
// A Duration of -1 means the context emits for its whole age.
if(emitterEnvironment.Duration==-1f||elapsedTime<=emitterEnvironment.Duration)
{
// The emission window is a share of the context's LifeTime. For example, LifeTime 2 with 0.25 and
// 0.75 emits only between 0.5 s and 1.5 s. Frames skipped here leave EmitCount unchanged, so no
// time builds up outside the window.
if(emitterEnvironment.StartEmitTimePercent!=0f||emitterEnvironment.EndEmitTimePercent!=1f)
{
float start=emitterEnvironment.StartEmitTimePercent*emitterContext.LifeTime;
float end=emitterEnvironment.EndEmitTimePercent*emitterContext.LifeTime;
if(emitterContext.ElapsedTime<start||emitterContext.ElapsedTime>end)
{
continue;
}
}
// Example: interval 0.01, carried EmitCount 0.005 and a 0.016 s frame give 0.021. That emits
// twice, with 0.011 and then 0.001 s left over, so delta is 0.6875 and then 0.0625.
float currentTimeInSeconds=emitterContext.EmitCount+timeInSeconds;
while(currentTimeInSeconds>=emissionRate&&layer.ParticlesCount<particleLimit)
{
currentTimeInSeconds-=emissionRate;
// currentTimeInSeconds is the time since this particle's birth within the frame. It places the
// particle along the emitter's path and then ages and steps it by the same amount.
InitParticle(random,layer,ref emitterContext,in origin,in transform,&particles[layer.ParticlesCount],currentTimeInSeconds*rateOfFrameTime);
NextKeyFrame(random,in layer.Emitter,layer.KeyFrames,&particles[layer.ParticlesCount]);
// A newly spawned particle is aged and stepped by the time left over since its birth. If that time
// passes a keyframe, the particle moves on to its next keyframe as a live particle does, and it is
// not counted only when NextKeyFrame ends it.
bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, currentTimeInSeconds);
while (!kept && NextKeyFrame(random,in layer.Emitter,layer.KeyFrames,&particles[layer.ParticlesCount]))
    kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
if(kept)
{
ref EmitterContext newEmitterContext=ref prevLayer.AddEmitter();
// PrevPosition is taken before the catch-up step and Position after it, so the birth layer sees
// the movement over the leftover time.
newEmitterContext.PrevPosition=particles[layer.ParticlesCount].RenderPosition;
StepParticle(in layer.PhysicsEnvironment,context,&particles[layer.ParticlesCount],currentTimeInSeconds);
newEmitterContext.Position=particles[layer.ParticlesCount].RenderPosition;
newEmitterContext.Direction=particles[layer.ParticlesCount].Direction;
newEmitterContext.Color.R=particles[layer.ParticlesCount].ColorR;
newEmitterContext.Color.G=particles[layer.ParticlesCount].ColorG;
newEmitterContext.Color.B=particles[layer.ParticlesCount].ColorB;
newEmitterContext.Color.A=particles[layer.ParticlesCount].ColorA;
newEmitterContext.Size.X=particles[layer.ParticlesCount].RenderSizeX;
newEmitterContext.EmitParticleCount=prevLayer.EmitterEnvironment.InitialParticleCount;
newEmitterContext.EmitCount=currentTimeInSeconds-timeInSeconds;
newEmitterContext.LifeTime=particles[layer.ParticlesCount].LifeTime;
newEmitterContext.ElapsedTime=random.NextFloat()<=prevLayer.EmitterEnvironment.EmitProbability?0f:float.MinValue;
layer.ParticlesCount++;
}
}
// Reached when the particle limit stopped the loop early. Dropping whole intervals keeps a backlog
// from bursting out once room frees up. For example, 0.035 with interval 0.01 becomes 0.005.
if(currentTimeInSeconds>=emissionRate)
{
currentTimeInSeconds%=emissionRate;
}
emitterContext.EmitCount=currentTimeInSeconds;
}
}
}
}
}
/// <summary>
/// KeyFrameIndex names the keyframe the particle is heading to. With LifeTime 2 and a target
/// StartTimePercent of 0.5, this returns true until the particle's age reaches 1.0 s.
/// </summary>
protected unsafe bool ProcessLifeTime(Particle5488712*particle,KeyFrame2[]keyFrames,float timeInSeconds)
{
particle->ElapsedTime+=timeInSeconds;
return particle->ElapsedTime<keyFrames[particle->KeyFrameIndex].StartTimePercent*particle->LifeTime;
}
protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment,in Vector2D scale,PhysicsEnvironmentContext*context)
{
Vector2D.Multiply(in scale,in environment.Gravity,out context->Gravity);
Vector2D.Multiply(in scale,in environment.Wind,out context->Wind);
}
/// <summary>
/// Color, size and frame advance linearly by the rates NextKeyFrame set. Forces then update
/// Direction before Position is moved with the new Direction.
/// </summary>
protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,PhysicsEnvironmentContext*context,Particle5488712*particle,float timeInSeconds)
{
particle->ColorR+=particle->DeltaColorR*timeInSeconds;
particle->ColorG+=particle->DeltaColorG*timeInSeconds;
particle->ColorB+=particle->DeltaColorB*timeInSeconds;
particle->ColorA+=particle->DeltaColorA*timeInSeconds;
particle->SizeX+=particle->DeltaSizeX*timeInSeconds;
particle->RenderSizeX=particle->SizeX;
particle->Frame+=timeInSeconds*particle->FrameSpeed;
Vector2D force=Vector2D.Zero;
// Radial and tangential accelerations are taken relative to the emit point. The tangent is the
// outward normal turned a quarter turn, and a particle sitting exactly on the emit point gets
// neither.
if(particle->Position.X!=0f||particle->Position.Y!=0f)
{
Vector2D normal;
Vector2D.Normalize(in particle->Position,out normal);
Vector2D tangent=new Vector2D(normal.Y,-normal.X);
normal.X*=particle->RadialAccel;
normal.Y*=particle->RadialAccel;
tangent.X*=particle->TangentialAccel;
tangent.Y*=particle->TangentialAccel;
force.X=normal.X+tangent.X;
force.Y=normal.Y+tangent.Y;
}
force.X+=context->Gravity.X;
force.Y+=context->Gravity.Y;
Vector2D magnetic;
// Pull toward MagneticPoint grows with distance and uses the unblended position (EmitPosition +
// Position), not RenderPosition.
magnetic.X=(physicsEnvironment.MagneticPoint.X-particle->EmitPosition.X-particle->Position.X)*physicsEnvironment.MagneticForce;
magnetic.Y=(physicsEnvironment.MagneticPoint.Y-particle->EmitPosition.Y-particle->Position.Y)*physicsEnvironment.MagneticForce;
Vector2D.Add(in force,in magnetic,out force);
Vector2D speedAccel;
speedAccel.X=-particle->Direction.X*physicsEnvironment.AirResistance;
speedAccel.Y=-particle->Direction.Y*physicsEnvironment.AirResistance;
Vector2D.Add(in force,in speedAccel,out force);
particle->Direction.X+=force.X*timeInSeconds;
particle->Direction.Y+=force.Y*timeInSeconds;
particle->Position.X+=particle->Direction.X*timeInSeconds;
particle->Position.Y+=particle->Direction.Y*timeInSeconds;
// Wind shifts the position directly and does not build up in Direction.
particle->Position.X+=context->Wind.X*timeInSeconds;
particle->Position.Y+=context->Wind.Y*timeInSeconds;
particle->RenderPosition.X=particle->EmitPosition.X+particle->Position.X;
particle->RenderPosition.Y=particle->EmitPosition.Y+particle->Position.Y;
// Blend grows with age. At half of LifeTime with BlendAlphaMultiplier 0.5 it is 0.25, which mixes
// RenderPosition toward BlendPosition.
float blend=particle->ElapsedTime/particle->LifeTime*physicsEnvironment.BlendAlphaMultiplier;
Vector2D.Mix(in particle->RenderPosition,in physicsEnvironment.BlendPosition,blend,out particle->RenderPosition);
// Turbulence sampling coordinates drift with the layer's total elapsed time, and the absolute
// value mirrors negative coordinates.
int turbulenceX=(int)(particle->RenderPosition.X+physicsEnvironment.TurbulenceEvolution.X*context->ElapsedTime);
int turbulenceY=(int)(particle->RenderPosition.Y+physicsEnvironment.TurbulenceEvolution.Y*context->ElapsedTime);
turbulenceX=turbulenceX<0?-turbulenceX:turbulenceX;
turbulenceY=turbulenceY<0?-turbulenceY:turbulenceY;
// u and v count map tiles, and odd tiles are read mirrored. With Width 64 and x 70, u is 1, the
// remainder is 6, and the flip gives 63 - 6 = 57, so the map repeats without seams.
int u=turbulenceX/physicsEnvironment.TurbulenceMapImageSize.Width;
int v=turbulenceY/physicsEnvironment.TurbulenceMapImageSize.Height;
turbulenceX-=u*physicsEnvironment.TurbulenceMapImageSize.Width;
turbulenceY-=v*physicsEnvironment.TurbulenceMapImageSize.Height;
turbulenceX+=(physicsEnvironment.TurbulenceMapImageSize.Width-1-(turbulenceX<<1))*(u&1);
turbulenceY+=(physicsEnvironment.TurbulenceMapImageSize.Height-1-(turbulenceY<<1))*(v&1);
// Turbulence fades in linearly over TurbulenceFadeInTime and holds at full strength after that.
float turbulenceBlend=particle->ElapsedTime/physicsEnvironment.TurbulenceFadeInTime;
turbulenceBlend=turbulenceBlend>1f?1f:turbulenceBlend;
byte* pixels=(byte*)physicsEnvironment.TurbulenceMapImage;
Vector2D turbulenceDeltaPosition;
// One byte per pixel with a row stride of Width. X is read from row y and Y from the vertically
// flipped row, both in the same column.
turbulenceDeltaPosition.X=(pixels+turbulenceX)[turbulenceY*physicsEnvironment.TurbulenceMapImageSize.Width];
turbulenceDeltaPosition.Y=(pixels+turbulenceX)[(physicsEnvironment.TurbulenceMapImageSize.Height-1-turbulenceY)*physicsEnvironment.TurbulenceMapImageSize.Width];
// Maps a byte from 0..255 to -1..1, so 0 gives -1 and 255 gives 1.
Vector2D.Multiply(in turbulenceDeltaPosition,1f/127.5f,out turbulenceDeltaPosition);
Vector2D.Subtract(in turbulenceDeltaPosition,1f,out turbulenceDeltaPosition);
Vector2D turbulenceOffset;
Vector2D.Multiply(in turbulenceDeltaPosition,physicsEnvironment.TurbulenceAffectPosition*turbulenceBlend,out turbulenceOffset);
Vector2D.Add(in particle->RenderPosition,in turbulenceOffset,out particle->RenderPosition);
float turbulenceAffectSize=physicsEnvironment.TurbulenceAffectSize*turbulenceBlend;
particle->RenderSizeX+=turbulenceDeltaPosition.X*turbulenceAffectSize;
// Negative turbulence can shrink the rendered size, but it is clamped at zero.
if(particle->RenderSizeX<0)
{
particle->RenderSizeX=0;
}
}
protected unsafe bool NextKeyFrame(XorshiftRandom random,in Emitter emitter,KeyFrame2[]keyframes,Particle5488712*particle)
{
// When the particle already sits on the last keyframe, it either ends its life (false, with no
// deltas touched) or restarts at keyframe 0 with its age reset, if the emitter loops back. A
// particle with no lifetime ends even with Loopback.
if(particle->KeyFrameIndex>=keyframes.Length-1)
{
if(!emitter.Loopback||keyframes.Length<2||particle->LifeTime<=0f)
{
return false;
}
particle->KeyFrameIndex=0;
particle->ElapsedTime=0f;
}
// The outgoing keyframe's UpdateFlags choose which channels move toward the next keyframe.
// Unflagged channels get a zero delta and hold their value.
ref KeyFrame2 currentKeyFrame=ref keyframes[particle->KeyFrameIndex];
ParticlesFlags flags=currentKeyFrame.UpdateFlags;
particle->KeyFrameIndex++;
ref KeyFrame2 nextKeyFrame=ref keyframes[particle->KeyFrameIndex];
// Reciprocal of the seconds left until the next keyframe. With LifeTime 2, a next start of 0.5 and
// age 0.2, the 0.8 s left gives 1.25, so a color going from 0.2 to 1.0 changes by 1.0 per second.
float timeToNext=1f/(nextKeyFrame.StartTimePercent*particle->LifeTime-particle->ElapsedTime);
if((flags&ParticlesFlags.ColorR)!=0)
{
float seed=1f-random.NextFloat()*2f;
float baseColor=nextKeyFrame.Color.R;
particle->DeltaColorR=(baseColor+nextKeyFrame.ColorVariance.R*seed-particle->ColorR)*timeToNext;
}
else 
{
particle->DeltaColorR=0f;
}
if((flags&ParticlesFlags.ColorG)!=0)
{
float seed=1f-random.NextFloat()*2f;
float baseColor=nextKeyFrame.Color.G;
particle->DeltaColorG=(baseColor+nextKeyFrame.ColorVariance.G*seed-particle->ColorG)*timeToNext;
}
else 
{
particle->DeltaColorG=0f;
}
if((flags&ParticlesFlags.ColorB)!=0)
{
float seed=1f-random.NextFloat()*2f;
float baseColor=nextKeyFrame.Color.B;
particle->DeltaColorB=(baseColor+nextKeyFrame.ColorVariance.B*seed-particle->ColorB)*timeToNext;
}
else 
{
particle->DeltaColorB=0f;
}
if((flags&ParticlesFlags.ColorA)!=0)
{
float seed=1f-random.NextFloat()*2f;
float baseColor=nextKeyFrame.Color.A;
particle->DeltaColorA=(baseColor+nextKeyFrame.ColorVariance.A*seed-particle->ColorA)*timeToNext;
}
else 
{
particle->DeltaColorA=0f;
}
if((flags&ParticlesFlags.SizeX)!=0)
{
float seed=1f-random.NextFloat()*2f;
particle->DeltaSizeX=(nextKeyFrame.Size.X+nextKeyFrame.SizeVariance.X*seed-particle->SizeX)*timeToNext;
}
else 
{
particle->DeltaSizeX=0f;
}
// Drawn whether or not Frame is flagged. Unflagged, it re-randomizes the emitter's base frame
// speed instead of aiming at the keyframe's frame.
float randomness=1f-random.NextFloat()*2f;
if((flags&ParticlesFlags.Frame)!=0)
{
particle->FrameSpeed=(nextKeyFrame.Frame+nextKeyFrame.FrameVariance*randomness-particle->Frame)*timeToNext;
}
else 
{
particle->FrameSpeed=emitter.FrameSpeed+emitter.FrameSpeedVariance*randomness;
}
return true;
}
}
}
