/*
 * Advances a layer of particles stored as raw structs in a byte buffer, and spawns new ones each
 * frame. Update turns the frame time into seconds and ages each live particle with
 * ProcessLifeTime. It then moves the particle with StepParticle or, when a keyframe is passed,
 * calls NextKeyFrame. A particle with no keyframe left becomes an emitter on the death layer and
 * is removed by swapping in the last particle. New particles come first from per-context burst
 * counts, then from rate-based emission; InitParticle sets their start values and NextKeyFrame
 * must follow it to set the per-second rates that StepParticle applies.
 */
using Evtero;
using Evtero.Utils;
namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2127807982 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reinterprets ParticlesData as an array of this
		/// struct.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle13877320);
		
		/// <summary>
		/// delta places the emit point between the context's current and previous position: 0 gives
		/// Position, 1 gives PrevPosition. For example, Position (10,0), PrevPosition (0,0) and
		/// delta 0.25 give 10 + (-10 * 0.25) = 7.5.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			Vector2D v;
			Vector2D position;
			ref var emitter = ref layer.Emitter;
			// r spreads a unit random value symmetrically around zero, so NextFloat 0.25 gives r
			// 0.5 and a lifetime of base plus half the variance.
			float r = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * r);
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Vector2D.Subtract(emitterContext.PrevPosition, emitterContext.Position, out var deltaPosition);
			Vector2D.Multiply(deltaPosition, delta, out deltaPosition);
			Vector2D.Add(emitterContext.Position, deltaPosition, out particle->EmitPosition);
			// The emitter function supplies the local offset before jitter and the origin shift
			// are added.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);
			// v is kept because the same two random values later pick the colour-mask pixel, tying
			// the mask colour to the position jitter.
			v.X = random.NextFloat();
			position.X += (v.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			v.Y = random.NextFloat();
			position.Y += (v.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform is applied, so the offset is rotated or scaled
			// but not translated; EmitPosition carries the world placement.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The direction points from DirectionOrigin-shifted space through the offset; the zero
			// check avoids normalising a zero vector, which then leaves the particle with no base
			// direction.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;
			if (position.X != 0.0f || position.Y != 0.0f)   
				Vector2D.Normalize(position, out position);
			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
			r = 1.0f - random.NextFloat() * 2.0f;
			// Speed scales the unit direction, and the emitter's own velocity is added afterwards
			// through SpeedInheritance.
			float speed = emitter.Speed + (emitter.SpeedVariance * r);
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * r);
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * r);
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// The mask is sampled by truncating v times (size - 1), so v.X 0.5 with width 9 picks
			// column 4; pixels are read row-major as packed 32-bit ARGB values.
			int cmX = (int)(v.X * (emitter.ColorMaskImageSize.Width - 1));
			int cmY = (int)(v.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* cm = (uint*)(System.IntPtr)emitter.ColorMaskImage;
			cm += cmX + cmY * emitter.ColorMaskImageSize.Width;
			Color mask;
			mask.Argb = *cm;
			ColorF mask01;
			// Mask bytes become 0..1 factors, so 255 gives 1 and 128 gives about 0.5.
			mask01.R = ((int)mask.R) * (1f / 255f);
			mask01.G = ((int)mask.G) * (1f / 255f);
			mask01.B = ((int)mask.B) * (1f / 255f);
			mask01.A = ((int)mask.A) * (1f / 255f);
			r = 1.0f - random.NextFloat() * 2.0f;
			// Each channel is the keyframe-0 colour times the mask, blended with the context
			// colour by ColorInheritance, plus variance; colour 1, mask 0.5, inheritance 0.25 and
			// context 0 give 0.375 before variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// The mask is stored so NextKeyFrame scales every later keyframe target by the same
			// factor.
			particle->ColorMaskR = mask01.R;
			particle->ColorR *= mask01.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = mask01.G;
			particle->ColorG *= mask01.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = mask01.B;
			particle->ColorB *= mask01.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = mask01.A;
			particle->ColorA *= mask01.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			// Only the X size is tracked; RenderSizeX mirrors it for drawing.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * r;
			particle->RenderSizeX = particle->SizeX;
			r = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * r;
			r = 1.0f - random.NextFloat() * 2.0f;
			// This starting frame speed holds until NextKeyFrame replaces it.
			particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * r);
		}
		
		/// <summary>
		/// frameTime is in milliseconds; scale affects only gravity and wind.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// 16 ms gives dtime 0.016 s and idtime 62.5, which later turns leftover emission time
			// into a fraction of the frame.
			float dtime = frameTime * 0.001f;
			float idtime = 1.0f / dtime;
			layer.ElapsedTime += dtime;
			
			// The byte array stays pinned while particles are read and written through pointers.
			fixed (byte* particlesData = layer.ParticlesData)
			{
				var particles = (Particle13877320*)particlesData;
				var deathLayer = layer.DeathLayer;
				// One physics context, holding the scaled gravity and wind, is shared by every
				// particle this frame.
				var physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, 
					physicsContext);
				
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// True while the particle is still before the start time of the keyframe it is
					// heading to.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, dtime))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext,
							&particles[i], dtime);
					}
					else
					{
						// False means no keyframe is left, so the particle dies.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// The death emitter takes the particle's place, motion, colour and
							// size; setting PrevPosition equal to Position gives zero travel for
							// its first interpolation.
							ref var deathEmitter = ref deathLayer.AddEmitter();
							deathEmitter.Position = particles[i].RenderPosition;
							deathEmitter.PrevPosition = deathEmitter.Position;
							deathEmitter.Direction = particles[i].Direction;
							deathEmitter.Color.R = particles[i].ColorR;
							deathEmitter.Color.G = particles[i].ColorG;
							deathEmitter.Color.B = particles[i].ColorB;
							deathEmitter.Color.A = particles[i].ColorA;
							deathEmitter.Size.X = particles[i].RenderSizeX;
							deathEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							deathEmitter.EmitCount = 0.0f;
							deathEmitter.LifeTime = particles[i].LifeTime;
							// A roll above EmitProbability sets ElapsedTime to float.MinValue,
							// which stays negative after dtime is added.
							deathEmitter.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 
								0.0f : float.MinValue;

							
							// Swap-remove: the last particle fills slot i, so particle order is
							// not preserved.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Taking dtime back means the revisit through i-- adds it again, so
							// the particle is re-tested against its new keyframe without extra
							// ageing.
							particles[i].ElapsedTime -= dtime;
						}
						// Slot i is processed again, either for the swapped-in particle or for the
						// re-tested keyframe.
						i--;
					}
				}
				
				// Prepare runs once before any Emit call in this frame.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);
				var emitterContexts = layer.EmitterContexts;
				// Clamping to Capacity keeps writes at particles[ParticlesCount] inside the
				// buffer.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;
				// Burst emission uses delta 0, so these particles start at the context's current
				// position; any count left at the limit waits for later frames.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];
					
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform,
							&particles[layer.ParticlesCount], 0.0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}
				
				ref var emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate acts as seconds between particles: with rate 0.005, carried
				// EmitCount 0.002 and dtime 0.016, etime is 0.018 and three particles are emitted
				// with leftovers 0.013, 0.008 and 0.003.
				var emissionRate = emitterEnvironment.EmissionRate;
				if (emissionRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						float emitterTime = (emitterContext.ElapsedTime += dtime);
						// A context that failed its probability roll never emits over time.
						if (emitterTime < 0) continue;
						// A Duration of -1 means the context emits for as long as it exists.
						if (emitterEnvironment.Duration == -1.0f || 
							emitterTime <= emitterEnvironment.Duration)
						{
							// The window is a fraction of the context's lifetime; start 0.2, end
							// 0.5 and lifetime 2 allow emission only between 0.4 s and 1.0 s.
							if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
								emitterEnvironment.EndEmitTimePercent != 1.0f)
							{
								float starttime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float endtime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < starttime || emitterContext.ElapsedTime > endtime)
									continue;
							}
							
							float etime = emitterContext.EmitCount + dtime;
							while (etime >= emissionRate && layer.ParticlesCount < particleLimit)
							{
								etime -= emissionRate;
								// etime * idtime is the leftover time as a fraction of the frame,
								// so particles emitted earlier in the frame start nearer the
								// previous position.
								InitParticle(random, layer, ref emitterContext, origin, transform, 
									&particles[layer.ParticlesCount], etime * idtime);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
								// The new particle is aged by its leftover time. If that passes a
								// keyframe, it moves on to its next keyframe as a live particle
								// does, and it is not counted only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, etime);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									// The particle is moved by its leftover time, so particles
									// spawned in one frame spread along their paths.
									StepParticle(layer.PhysicsEnvironment, physicsContext, &particles[layer.ParticlesCount], etime);
									// A particle that is not kept is not counted, so its slot is
									// overwritten by the next one.
									layer.ParticlesCount++;
								}
							}
							// When the limit stops emission, whole missed intervals are dropped;
							// etime 0.012 with rate 0.005 becomes 0.002.
							if (etime >= emissionRate)
								etime %= emissionRate;
							emitterContext.EmitCount = etime;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adds the time and reports whether the particle is still before its target keyframe,
		/// which is KeyFrameIndex because NextKeyFrame has already advanced it; LifeTime 2 and
		/// StartTimePercent 0.5 give true until 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Scales gravity and wind into the frame context; the magnetic, blend and curve parameters
		/// are used unscaled.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, 
			PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}
		
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
		{
			// ProcessLifeTime has already advanced ElapsedTime, so this fraction reflects the end
			// of the step.
			var elapsedTimePercent = particle->ElapsedTime / particle->LifeTime;
			// Colour, size and frame change by the per-second rates that NextKeyFrame computed.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;
			Vector2D radial = Vector2D.Zero;
			Vector2D toMagneticPoint, toStartPoint, effectiveForce, airResistance;
			Vector2D normalizedPosition, tangential;
			// Radial and tangential accelerations need a direction from the emit point, so a
			// particle exactly at it gets neither; tangential is the unit offset turned a quarter
			// turn.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D.Normalize(particle->Position, out normalizedPosition);
				tangential = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);
				normalizedPosition.X *= particle->RadialAccel;
				normalizedPosition.Y *= particle->RadialAccel;
				tangential.X *= particle->TangentialAccel;
				tangential.Y *= particle->TangentialAccel;
				radial.X = normalizedPosition.X + tangential.X;
				radial.Y = normalizedPosition.Y + tangential.Y;
			}
			toStartPoint = Vector2D.Zero;
			radial.X += context->Gravity.X;
			radial.Y += context->Gravity.Y;
			// The magnetic pull grows with the distance from the particle's world position
			// (EmitPosition + Position) to MagneticPoint.
			toMagneticPoint.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X)
				* physicsEnvironment.MagneticForce;
			toMagneticPoint.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y)
				* physicsEnvironment.MagneticForce;
			Vector2D.Add(in radial, in toMagneticPoint, out radial);
			// Air resistance opposes the current velocity in proportion to it.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in radial, in airResistance, out radial);
			// Velocity is updated before position, so the new velocity moves the particle in this
			// step.
			particle->Direction.X += radial.X * timeInSeconds;
			particle->Direction.Y += radial.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind shifts the position directly and never builds up in Direction.
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			// RenderPosition is rebuilt from Position each step, so the blend and curve offsets
			// below never build up over frames.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			// The pull toward BlendPosition grows with the life fraction times
			// BlendAlphaMultiplier.
			float alpha = elapsedTimePercent
				* physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, alpha,
				out particle->RenderPosition);
			float time = particle->ElapsedTime / particle->LifeTime;
			// A cubic Bezier offset chosen by life fraction is added on top of the simulated
			// position.
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1,
					physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, time, out toStartPoint);
			Vector2D.Add(particle->RenderPosition, toStartPoint, out particle->RenderPosition);
		}
		
		/// <summary>
		/// Sets per-second rates that carry the particle's current values to the next keyframe's
		/// targets by that keyframe's start time, and returns false when there is no next keyframe.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, 
			KeyFrame2[] keyframes, Particle13877320* particle)
		{
			// At the last keyframe: with Loopback the particle restarts at keyframe 0 and time 0,
			// keeping its current colour and size as the start values. A particle with no lifetime
			// ends even with Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Two keyframes are needed because the next index is read after the reset.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
					return false;
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			
			ref KeyFrame2 begin = ref keyframes[particle->KeyFrameIndex];
			// Which properties change comes from the keyframe being left, not the one being
			// entered.
			ParticlesFlags flags = begin.UpdateFlags;
			
			particle->KeyFrameIndex++;
			
			float invDelta, v, frand;
			ref KeyFrame2 end = ref keyframes[particle->KeyFrameIndex];
			// invDelta is one over the seconds left until the next keyframe: LifeTime 2,
			// StartTimePercent 0.5 and ElapsedTime 0.2 give 1.25, so moving colour from 0.2 to 0.6
			// takes 0.5 per second.
			invDelta = 1.0f / (end.StartTimePercent * (particle->LifeTime)
				- particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				frand = 1.0f - random.NextFloat() * 2.0f;
				// The target is scaled by the mask stored at spawn, and variance is added after
				// masking.
				v = (end.Color.R * particle->ColorMaskR);
				particle->DeltaColorR = (v + (end.ColorVariance.R * frand) - particle->ColorR) * invDelta;
			}
			else
				particle->DeltaColorR = 0.0f;
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				frand = 1.0f - random.NextFloat() * 2.0f;
				v = (end.Color.G * particle->ColorMaskG);
				particle->DeltaColorG = (v + (end.ColorVariance.G * frand) - particle->ColorG) * invDelta;
			}
			else
				particle->DeltaColorG = 0.0f;
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				frand = 1.0f - random.NextFloat() * 2.0f;
				v = (end.Color.B * particle->ColorMaskB);
				particle->DeltaColorB = (v + (end.ColorVariance.B * frand) - particle->ColorB) * invDelta;
			}
			else
				particle->DeltaColorB = 0.0f;
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				frand = 1.0f - random.NextFloat() * 2.0f;
				v = (end.Color.A * particle->ColorMaskA);
				particle->DeltaColorA = (v + (end.ColorVariance.A * frand) - particle->ColorA) * invDelta;
			}
			else
				particle->DeltaColorA = 0.0f;
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				frand = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (end.Size.X + (end.SizeVariance.X * frand) - particle->SizeX) * invDelta;
			}
			else
				particle->DeltaSizeX = 0.0f;
			// The random value is drawn before the flag test, so the same number of values is used
			// either way.
			frand = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (end.Frame + (end.FrameVariance * frand) - particle->Frame) * invDelta;
			}
			else
				particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * frand);
			
			return true;
		}
	}
}
