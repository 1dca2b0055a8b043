/*
 * Advances one layer of a 2D particle system by one frame: it ages and moves live particles, walks
 * each through the layer's keyframes, drops those that finish, and emits new ones. Particles are
 * raw Particle7585864 records cast from the layer's byte buffer and are kept packed by moving the
 * last record into each freed slot. Each particle also feeds the emitter context at the same index
 * in the layer's BirthLayer, refreshed every frame with its position, velocity, color and size so
 * child particles can inherit them. A new particle needs InitParticle and then NextKeyFrame, which
 * sets the per-second deltas that StepParticle integrates along with forces, position blending and
 * a mirrored turbulence map.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1064551933 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads layer.ParticlesData as an array of
		/// records of this size.
		/// </summary>
		public unsafe override int ParticleSize
		{
			get
			{
				return sizeof(Particle7585864);
			}
		}

		/// <summary>
		/// Fills a new particle from the emitter settings, keyframe 0 and the emitting context.
		/// KeyFrameIndex and ElapsedTime start at zero and no deltas are set, so NextKeyFrame must
		/// run next, as every caller in Update does.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
		{
			Vector2D v, p;
			ref Emitter m = ref layer.Emitter;
			// Maps a random value r to 1 - 2r, so r = 0 gives +1 and r = 1 gives -1. Each variance
			// below is therefore a spread on both sides of its base value, with a fresh draw for
			// each property.
			float f = 1f - random.NextFloat() * 2f;
			particle->LifeTime = m.LifeTime + m.LifeTimeVariance * f;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			Vector2D c;
			// EmitPosition = Position + (PrevPosition - Position) * delta. With delta 0 the
			// particle starts at the context's current position, and with 0.5 it starts halfway
			// back toward where the context was on the previous frame.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out c);
			Vector2D.Multiply(in c, delta, out c);
			Vector2D.Add(in emitterContext.Position, in c, out particle->EmitPosition);
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out p);
			v.X = random.NextFloat();
			p.X += (v.X * 2f - 1f) * m.PositionVariance.X;
			// The shape offset is made relative to origin, so the matrix below turns it about
			// origin.
			p.X += m.EmitterPosition.X - origin.X;
			v.Y = random.NextFloat();
			p.Y += (v.Y * 2f - 1f) * m.PositionVariance.Y;
			p.Y += m.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform is applied, with no translation. Position is the
			// offset from EmitPosition, and RenderPosition is their sum.
			particle->Position.X = transform.A * p.X + transform.B * p.Y;
			particle->Position.Y = transform.C * p.X + transform.D * p.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			f = 1f - random.NextFloat() * 2f;
			// Angle and its variance are in degrees. The unit direction goes through the same
			// matrix as the position offset, so a rotated or mirrored layer fires in the matching
			// direction.
			MathHelper.CosSin(MathHelper.ToRadians(m.Angle + m.AngleVariance * f), out float ca, out float sa);
			particle->Direction.X = transform.A * ca + transform.B * sa;
			particle->Direction.Y = transform.C * ca + transform.D * sa;
			f = 1f - random.NextFloat() * 2f;
			float speed = m.Speed + m.SpeedVariance * f;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			f = 1f - random.NextFloat() * 2f;
			particle->RadialAccel = m.RadialAccel + m.RadialAccelVariance * f;
			f = 1f - random.NextFloat() * 2f;
			particle->TangentialAccel = m.TangentialAccel + m.TangentialAccelVariance * f;
			// The inherited velocity is added after the speed scaling, so SpeedInheritance alone
			// sets its weight.
			particle->Direction.X += emitterContext.Direction.X * m.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * m.SpeedInheritance;
			f = 1f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// Blends keyframe and context color by ColorInheritance: with inheritance 0.25,
			// keyframe R 1 and context R 0, R becomes 0.75 before the variance is added. Sizes
			// below follow the same rule with SizeInheritance.
			particle->ColorR = particle->ColorR * (1f - m.ColorInheritance) + emitterContext.Color.R * m.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * f;
			f = 1f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1f - m.ColorInheritance) + emitterContext.Color.G * m.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * f;
			f = 1f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1f - m.ColorInheritance) + emitterContext.Color.B * m.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * f;
			f = 1f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1f - m.ColorInheritance) + emitterContext.Color.A * m.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * f;
			f = 1f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - m.SizeInheritance) + emitterContext.Size.X * m.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * f;
			// Render size starts equal to the physical size; StepParticle later adds turbulence
			// only to the render values.
			particle->RenderSizeX = particle->SizeX;
			f = 1f - random.NextFloat() * 2f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - m.SizeInheritance) + emitterContext.Size.Y * m.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * f;
			particle->RenderSizeY = particle->SizeY;
			f = 1f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * f;
			f = 1f - random.NextFloat() * 2f;
			// NextKeyFrame replaces this value whenever it runs past its end check, either with a
			// keyframe-driven speed or a fresh draw.
			particle->FrameSpeed = m.FrameSpeed + m.FrameSpeedVariance * f;
		}

		/// <summary>
		/// frameTime is in milliseconds. Order per frame: age, step or remove live particles; emit
		/// each context's pending one-time count; then emit by rate. Particles born this frame are
		/// not aged by the first loop.
		/// </summary>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float deltaSeconds = frameTime * 0.001f;
			// The reciprocal of the frame length in seconds; multiplying a leftover time by it
			// gives the fraction of the frame that the leftover covers.
			float deltaMilliseconds = 1f / deltaSeconds;
			layer.ElapsedTime += deltaSeconds;
			fixed(byte *particleDataPtr = layer.ParticlesData)
			{
				var particles = (Particle7585864 *)particleDataPtr;
				// The birth layer's emitter contexts are indexed by particle index, so removals
				// and additions here are mirrored there.
				Layer birthdatePlacement = layer.BirthLayer;
				PhysicsEnvironmentContext physicsContext;
				physicsContext.ElapsedTime = layer.ElapsedTime;
				// Gravity and wind are scaled once per frame into the shared context that every
				// StepParticle call reads.
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, &physicsContext);
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime ages the particle and reports whether it is still short of
					// the keyframe it is heading toward; only then is it stepped.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, deltaSeconds))
						StepParticle(in layer.PhysicsEnvironment, &physicsContext, &particles[i], deltaSeconds);
					else if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[i]))
					{
						// Removal moves the last particle into slot i; --i makes the loop handle
						// that moved particle, which has not been processed yet this frame.
						birthdatePlacement.RemoveEmitter(i);
						--layer.ParticlesCount;
						particles[i] = particles[layer.ParticlesCount];
						--i;
						continue;
					}
					else
					{
						// A keyframe advance retries the same particle, so several keyframes whose
						// start times have passed can be skipped in one frame. The frame time is
						// taken back before each retry, so it is added only once.
						particles[i].ElapsedTime -= deltaSeconds;
						--i;
						continue;
					}
					ref EmitterContext birthdate = ref birthdatePlacement.EmitterContexts[i];
					// Keeping the old position lets children emitted from this context be placed
					// between the two positions.
					birthdate.PrevPosition = birthdate.Position;
					birthdate.Position = particles[i].RenderPosition;
					birthdate.Direction = particles[i].Direction;
					birthdate.Color.R = particles[i].ColorR;
					birthdate.Color.G = particles[i].ColorG;
					birthdate.Color.B = particles[i].ColorB;
					birthdate.Color.A = particles[i].ColorA;
					birthdate.Size.X = particles[i].RenderSizeX;
					birthdate.Size.Y = particles[i].RenderSizeY;
				}
				// Called once per frame, before any InitParticle call reads the emitter function.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// A negative ParticleLimit wraps to a large uint in the cast and is then capped at
				// Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					// The one-time count is spent at once; what the limit blocks stays in
					// EmitParticleCount and is tried again on later frames.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0f);
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						ref EmitterContext birthdate = ref birthdatePlacement.AddEmitter();
						birthdate.Position = particles[layer.ParticlesCount].RenderPosition;
						// A new child context starts with equal current and previous positions, so
						// its first emissions are not spread along a path.
						birthdate.PrevPosition = birthdate.Position;
						birthdate.Direction = particles[layer.ParticlesCount].Direction;
						birthdate.Color.R = particles[layer.ParticlesCount].ColorR;
						birthdate.Color.G = particles[layer.ParticlesCount].ColorG;
						birthdate.Color.B = particles[layer.ParticlesCount].ColorB;
						birthdate.Color.A = particles[layer.ParticlesCount].ColorA;
						birthdate.Size.X = particles[layer.ParticlesCount].RenderSizeX;
						birthdate.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
						birthdate.EmitParticleCount = birthdatePlacement.EmitterEnvironment.InitialParticleCount;
						birthdate.EmitCount = 0f;
						birthdate.LifeTime = particles[layer.ParticlesCount].LifeTime;
						// Failing the probability roll stores float.MinValue, about -3.4e38, which
						// frame times never bring back to zero, so that context never emits by
						// rate.
						birthdate.ElapsedTime = (random.NextFloat() <= birthdatePlacement.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				float emissionRate = environment.EmissionRate;
				// EmissionRate acts as seconds between particles; zero or less turns timed
				// emission off.
				if (emissionRate > 0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTime = (emitterContext.ElapsedTime += deltaSeconds);
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// A Duration of -1 means the context emits for as long as it exists.
						if (environment.Duration == -1 || elapsedTime <= environment.Duration)
						{
							// The emit window is a fraction of the context's LifeTime; with 0 and
							// 1 it covers the whole life and the check is skipped.
							if (environment.StartEmitTimePercent != 0f || environment.EndEmitTimePercent != 1f)
							{
								float start = environment.StartEmitTimePercent * emitterContext.LifeTime;
								float end = environment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
								{
									// Leaving here also skips storing EmitCount, so time spent
									// outside the window does not build up a backlog.
									continue;
								}
							}
							// Example: rate 0.05 s, stored 0.04 and a 0.016 s frame give 0.056, so
							// one particle is emitted and 0.006 s is left over.
							float emitCount = emitterContext.EmitCount + deltaSeconds;
							while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								emitCount -= emissionRate;
								// The leftover is how long ago the particle was born: 0.006 s of a
								// 0.016 s frame gives 0.375, placing it that far back toward the
								// previous position.
								InitParticle(random, layer, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * deltaMilliseconds);
								NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								// The newly emitted particle is aged by its leftover time. If that
								// time passes a keyframe, the particle moves on to its next
								// keyframe as a live particle does, and it is not counted only when
								// NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext birthdate = ref birthdatePlacement.AddEmitter();
									// The previous position is taken before the step and the
									// current one after, so the child context sees the motion of
									// the leftover time.
									birthdate.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
									StepParticle(in layer.PhysicsEnvironment, &physicsContext, &particles[layer.ParticlesCount], emitCount);
									birthdate.Position = particles[layer.ParticlesCount].RenderPosition;
									birthdate.Direction = particles[layer.ParticlesCount].Direction;
									birthdate.Color.R = particles[layer.ParticlesCount].ColorR;
									birthdate.Color.G = particles[layer.ParticlesCount].ColorG;
									birthdate.Color.B = particles[layer.ParticlesCount].ColorB;
									birthdate.Color.A = particles[layer.ParticlesCount].ColorA;
									birthdate.Size.X = particles[layer.ParticlesCount].RenderSizeX;
									birthdate.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
									birthdate.EmitParticleCount = birthdatePlacement.EmitterEnvironment.InitialParticleCount;
									// Starts one frame behind: with leftover 0.006 and frame 0.016
									// it holds -0.010, which becomes 0.006 once the next frame's
									// time is added.
									birthdate.EmitCount = emitCount - deltaSeconds;
									birthdate.LifeTime = particles[layer.ParticlesCount].LifeTime;
									birthdate.ElapsedTime = (random.NextFloat() <= birthdatePlacement.EmitterEnvironment.EmitProbability) ? 0f : float.MinValue;
									layer.ParticlesCount++;
								}
							}
							// When the particle limit stopped emission, whole intervals are
							// dropped: 0.12 with rate 0.05 becomes 0.02, so no burst follows once
							// room frees up.
							if (emitCount >= emissionRate) emitCount %= emissionRate;
							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and compares the age with the start of the target keyframe. With LifeTime
		/// 2 and StartTimePercent 0.5, it returns true until the age reaches 1 second.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle7585864 *particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			float startTime = keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
			return (particle->ElapsedTime < startTime);
		}

		/// <summary>
		/// Scales gravity and wind by the layer's scale into the shared per-frame context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext *context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds using explicit integration. Color, size and frame
		/// change by their per-second rates. The physical motion is kept in Position, while
		/// blending and turbulence change only the render position and size.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D acceleration = Vector2D.Zero;
			// Radial and tangential acceleration act about the emit point; a particle exactly on
			// it has no direction to normalize, so it gets neither.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D.Normalize(in particle->Position, out Vector2D dir);
				// (y, -x) is perpendicular to the radial direction, so TangentialAccel turns the
				// particle around the emit point.
				Vector2D tangential = new Vector2D(dir.Y, -dir.X);
				dir.X *= particle->RadialAccel;
				dir.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				acceleration.X = dir.X + tangential.X;
				acceleration.Y = dir.Y + tangential.Y;
			}
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;
			Vector2D magneticForce;
			// Pulls toward MagneticPoint in proportion to the distance from it, like a spring.
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in acceleration, in magneticForce, out acceleration);
			Vector2D repel;
			// Drag opposes the velocity and grows with speed.
			repel.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			repel.Y = -particle->Direction.Y * physicsEnvironment.AirResistance; 
			Vector2D.Add(in acceleration, in repel, out acceleration);
			// Velocity is updated first and the new velocity moves the position.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts the position directly and does not change the velocity.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The blend weight grows with age relative to LifeTime. Because the result goes only
			// into RenderPosition, it is worked out again from Position each step.
			float blendStrategy = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendStrategy, out particle->RenderPosition);
			// The turbulence sample point drifts with the layer's total elapsed time, so the field
			// moves even under a particle at rest.
			int sampleX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int sampleY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			sampleX = (sampleX < 0) ? -sampleX : sampleX;
			sampleY = (sampleY < 0) ? -sampleY : sampleY;
			int quoX = sampleX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int quoY = sampleY / physicsEnvironment.TurbulenceMapImageSize.Height;
			sampleX -= quoX * physicsEnvironment.TurbulenceMapImageSize.Width;
			sampleY -= quoY * physicsEnvironment.TurbulenceMapImageSize.Height;
			// Odd tiles are mirrored so neighboring tiles meet without a seam. With Width 64, x =
			// 70 gives tile 1 and remainder 6, and is read at 57; x = 130 gives tile 2 and is read
			// at 2.
			sampleX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (sampleX << 1)) * (quoX & 1);
			sampleY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (sampleY << 1)) * (quoY & 1);
			// Turbulence fades in linearly over TurbulenceFadeInTime seconds of the particle's age
			// and then stays at full strength.
			float turbulenceFadeScale = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if(turbulenceFadeScale > 1f) turbulenceFadeScale = 1f;
			byte *pixels = (byte *)( physicsEnvironment.TurbulenceMapImage);
			Vector2D sampleColor;
			// The map is one byte per pixel. The X offset reads row sampleY and the Y offset reads
			// the vertically flipped row, so one map gives two different values.
			sampleColor.X = pixels[sampleX + sampleY * physicsEnvironment.TurbulenceMapImageSize.Width];
			sampleColor.Y = pixels[sampleX + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - sampleY) * physicsEnvironment.TurbulenceMapImageSize.Width];
			// Maps byte b to b / 127.5 - 1: 0 gives -1 and 255 gives +1.
			Vector2D.Multiply(in sampleColor, 1f / 127.5f, out sampleColor);
			Vector2D.Subtract(in sampleColor, 1f, out sampleColor);
			Vector2D.Multiply(in sampleColor, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeScale, out Vector2D positionOffset);
			Vector2D.Add(in particle->RenderPosition, in positionOffset, out particle->RenderPosition);
			float turbulenceAffectSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeScale;
			particle->RenderSizeX += sampleColor.X * turbulenceAffectSize;
			// Turbulence can shrink the render size, but never below zero.
			if (particle->RenderSizeX < 0f) particle->RenderSizeX = 0f;
			particle->RenderSizeY += sampleColor.Y * turbulenceAffectSize;	
			if (particle->RenderSizeY < 0f) particle->RenderSizeY = 0f;
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets the per-second rates that make color,
		/// size and frame reach that keyframe's values, plus variance, at its start time. Returns
		/// false when the particle has ended.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
		{
			// At the last keyframe there is no next one to interpolate toward: without Loopback,
			// or with no lifetime, the particle ends (false), otherwise it restarts its keyframes
			// and its age from zero.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// With a single keyframe there is no index 1 to loop toward, so the particle ends
				// even with Loopback set.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f) return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which properties change on the way to
			// the next one; a cleared flag holds that property still.
			ParticlesFlags flags = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];
			// One over the seconds left until the next keyframe starts. Example: LifeTime 2, next
			// start 0.75 and age 1 give 1 / 0.5 = 2.
			float nf = 1f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			float v;
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				v = 1f - random.NextFloat() * 2f;
				float n = nextFrame.Color.R;
				// Example: ColorR 1 moving to 0 with nf 2 gives -2 per second, which reaches 0
				// exactly at the next keyframe.
				particle->DeltaColorR = (n + nextFrame.ColorVariance.R * v - particle->ColorR) * nf;
			}
			else particle->DeltaColorR = 0f;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				v = 1f - random.NextFloat() * 2f;
				float n = nextFrame.Color.G;
				particle->DeltaColorG = (n + nextFrame.ColorVariance.G * v - particle->ColorG) * nf;
			}
			else particle->DeltaColorG = 0f;
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				v = 1f - random.NextFloat() * 2f;
				float n = nextFrame.Color.B;
				particle->DeltaColorB = (n + nextFrame.ColorVariance.B * v - particle->ColorB) * nf;
			}
			else particle->DeltaColorB = 0f;
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				v = 1f - random.NextFloat() * 2f;
				float n = nextFrame.Color.A;
				particle->DeltaColorA = (n + nextFrame.ColorVariance.A * v - particle->ColorA) * nf;
			}
			else particle->DeltaColorA = 0f;
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				v = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * v - particle->SizeX) * nf;
			}
			else particle->DeltaSizeX = 0f;
			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				v = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * v - particle->SizeY) * nf;
			}
			else particle->DeltaSizeY = 0f;
			// Drawn before the flag test because both branches use it.
			v = 1f - random.NextFloat() * 2f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				float nextFrameDelta = nextFrame.Frame + nextFrame.FrameVariance * v;
				particle->FrameSpeed = (nextFrameDelta - particle->Frame) * nf;
			}
			else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v;
			return true;
		}
	}
}
