/*
 * Advances one particle layer per frame over a pinned buffer of fixed-size particle structs.
 * Update first ages each live particle, integrating it with StepParticle while it stays inside its
 * current keyframe span and calling NextKeyFrame when it crosses one, then emits new particles in
 * bursts and at a steady rate. InitParticle sets a new particle's starting state from the emitter,
 * its context and the transform, and NextKeyFrame turns the gap to the next keyframe into
 * per-second deltas that StepParticle applies. Particles whose keyframes run out are removed by
 * moving the last particle into their slot, and each one adds an emitter context to the layer's
 * DeathLayer. Every new particle goes through NextKeyFrame once after InitParticle so that its
 * deltas are set.
 */
using System;
using Evtero.Utils;
using static System.Math;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2144585198 : LayerUpdater
	{
		/// <summary>
		/// Byte size of one particle record; Update reads ParticlesData as a packed array of such
		/// records.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle13877320);

		/// <summary>
		/// Fills a new particle at the given slot. delta places its emit point along the emitter's
		/// last movement: 0 uses the current Position and 1 uses PrevPosition; Update passes 0 for
		/// bursts and the leftover fraction of the frame for rate emission.
		/// </summary>
		protected unsafe
		void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle13877320* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			Vector2D offset;
			Vector2D probability;

			// If NextFloat returns values in [0,1), each v0 of this form lies in (-1,1], so every
			// variance spreads symmetrically around its base value.
			float v0 = 1f - (random.NextFloat() * 2f);
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * v0;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;

			Vector2D v1;
			// EmitPosition = Position + (PrevPosition - Position) * delta; e.g. Position (10,0),
			// PrevPosition (0,0) and delta 0.25 give (7.5,0).
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out v1);
			Vector2D.Multiply(in v1, delta, out v1);
			Vector2D.Add(in emitterContext.Position, in v1, out particle->EmitPosition);

			// The offset sums the emitter function's shape sample, a uniform jitter within
			// PositionVariance and the emitter position relative to origin; probability keeps the
			// jitter draws for the colour mask lookup below.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out offset);
			probability.X = random.NextFloat();
			offset.X += (probability.X * 2f - 1f) * emitter.PositionVariance.X;
			offset.X += emitter.EmitterPosition.X - origin.X;

			probability.Y = random.NextFloat();
			offset.Y += (probability.Y * 2f - 1f) * emitter.PositionVariance.Y;
			offset.Y += emitter.EmitterPosition.Y - origin.Y;

			// Only the 2x2 part of the transform is applied, so the offset is rotated and scaled
			// but not translated, and Position stays relative to EmitPosition.
			particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
			particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction points from -DirectionOrigin towards the spawn offset; a zero vector
			// is left unnormalized, which avoids a division by zero and leaves only the inherited
			// speed.
			offset.X += emitter.DirectionOrigin.X;
			offset.Y += emitter.DirectionOrigin.Y;

			if (offset.X != 0f || offset.Y != 0f)
			{
				Vector2D.Normalize(in offset, out offset);
			}

			// The transform is applied after normalizing, so any scale in it also multiplies the
			// speed.
			particle->Direction.X = transform.A * offset.X + transform.B * offset.Y;
			particle->Direction.Y = transform.C * offset.X + transform.D * offset.Y;

			v0 = 1f - (random.NextFloat() * 2f);
			float v2 = emitter.Speed + emitter.SpeedVariance * v0;
			particle->Direction.X *= v2;
			particle->Direction.Y *= v2;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * v0;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * v0;


			// SpeedInheritance adds a share of the emitter context's own Direction, e.g. 0.5 adds
			// half of it.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			Color colorMask;
			 
			// The mask is sampled at the same random fractions as the position jitter, so position
			// and mask colour are linked; e.g. probability.X 0.5 on a mask 64 pixels wide gives u
			// = 31.
			int u = (int)(probability.X * (emitter.ColorMaskImageSize.Width - 1));
			int v = (int)(probability.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* ptr;

			unsafe
			{
				// ColorMaskImage is read as row-major 32-bit ARGB pixels, so it must point to at
				// least Width*Height of them.
				ptr = (uint*)emitter.ColorMaskImage;
				ptr += u + v * emitter.ColorMaskImageSize.Width;
				colorMask.Argb = * ptr;
			}

			ColorF colorMaskF;

			const float v3 = 1.0f / 255.0f;
			colorMaskF.R = colorMask.R * v3;
			colorMaskF.G = colorMask.G * v3;
			colorMaskF.B = colorMask.B * v3;
			colorMaskF.A = colorMask.A * v3;

			 
			v0 = 1f - (random.NextFloat() * 2f);
			// Each channel starts at keyframe 0's colour times the mask, is blended toward the
			// context colour by ColorInheritance (0 keeps its own, 1 takes the context's), then
			// gets its variance; the stored mask is applied by NextKeyFrame to later targets as
			// well.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMaskF.R;
			particle->ColorR *= colorMaskF.R;
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * v0;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMaskF.G;
			particle->ColorG *= colorMaskF.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * v0;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMaskF.B;
			particle->ColorB *= colorMaskF.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * v0;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMaskF.A;
			particle->ColorA *= colorMaskF.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * v0;


			v0 = 1f - (random.NextFloat() * 2f);
			// Only the X size is tracked; RenderSizeX starts equal to it, and StepParticle later
			// adds turbulence to it.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * v0;
			particle->RenderSizeX = particle->SizeX;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * v0;

			v0 = 1f - (random.NextFloat() * 2f);
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * v0;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds; step turns a leftover time into a fraction of this
			// frame, e.g. frameTime 16 gives 0.016 s and step 62.5.
			float timeInSeconds = frameTime * 0.001f;
			float step = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			// The buffer stays pinned for the whole update, so the particle pointers stay valid;
			// live particles occupy slots 0 to ParticlesCount - 1 with no gaps.
			fixed(byte* particlesData = layer.ParticlesData)
			{
				Particle13877320* pParticle = (Particle13877320* )particlesData;
				Layer deathNodule = layer.DeathLayer;

				// Gravity and wind are scaled once per frame and shared by every StepParticle
				// call.
				PhysicsEnvironmentContext* physicsContext = stackalloc PhysicsEnvironmentContext[1];
				physicsContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physicsContext);

				for(int i = 0; i < layer.ParticlesCount; ++i)
				{
					// While the particle has not yet reached the keyframe it is heading for, it is
					// integrated over the whole frame.
					if(ProcessLifeTime(pParticle + i, layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, physicsContext, pParticle + i, timeInSeconds);
					}
					else
					{
						// NextKeyFrame returns false only when the keyframes are used up and no
						// loop applies; the particle then dies and hands its final render state to
						// a new emitter context on the death layer.
						if(!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticle + i))
						{
							ref EmitterContext emitterContext = ref deathNodule.AddEmitter();
							emitterContext.Position = pParticle[i].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = pParticle[i].Direction;
							emitterContext.Color.R = pParticle[i].ColorR;
							emitterContext.Color.G = pParticle[i].ColorG;
							emitterContext.Color.B = pParticle[i].ColorB;
							emitterContext.Color.A = pParticle[i].ColorA;
							emitterContext.Size.X = pParticle[i].RenderSizeX;
							// The burst count is set whatever the probability roll gives; a failed
							// roll sets ElapsedTime to float.MinValue, which adding frame times
							// keeps negative.
							emitterContext.EmitParticleCount = deathNodule.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0f;
							emitterContext.LifeTime = pParticle[i].LifeTime;
							emitterContext.ElapsedTime = random.NextFloat() <= deathNodule.EmitterEnvironment.EmitProbability? 0f: float.MinValue;

							// Swap-remove: the last particle takes slot i and the count shrinks,
							// so particle order is not kept; if i was the last slot, the particle
							// is copied onto itself.
							--layer.ParticlesCount;
							pParticle[i] = pParticle[layer.ParticlesCount];
						}
						else
						{
							// The frame time is taken back so that rechecking this slot does not
							// add it twice.
							pParticle[i].ElapsedTime -= timeInSeconds;
						}

						// Slot i is processed again, either with the particle moved into it or
						// with the same particle under its new keyframe, which may cross further
						// keyframes in the same frame.
						--i;
					}
				}
				
				// never call it within the emitter processing loop
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The cap is the smaller of ParticleLimit and Capacity; a negative ParticleLimit
				// becomes a large uint here and so yields Capacity.
				uint emitterMaximumParticlesCount = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (emitterMaximumParticlesCount > layer.Capacity)
				{
					emitterMaximumParticlesCount = layer.Capacity;
				}

				for(int i = 0; i < layer.EmittersCount; ++i)
				{
					ref EmitterContext context = ref emitterContexts[i];
					// Burst emission drains the context's pending count until the cap is hit;
					// whatever remains is emitted on later updates.
					while (context.EmitParticleCount > 0 &&
						layer.ParticlesCount < emitterMaximumParticlesCount)
					{
						// Burst particles start at the current emitter position with no time
						// advanced; they are first aged on the next update.
						InitParticle(random, layer, ref context, origin, transform, pParticle + layer.ParticlesCount, 0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticle + layer.ParticlesCount);
						++layer.ParticlesCount;
						--context.EmitParticleCount;
					}
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emitRate = emitterEnvironment.EmissionRate;
				
				// EmissionRate is the interval in seconds between particles, since it is compared
				// with accumulated time; zero or less turns rate emission off.
				if (emitRate > 0f)
				{
					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref EmitterContext context = ref emitterContexts[i];

						// update emitter context 
						context.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (context.ElapsedTime < 0) continue;

						// Duration -1 means no end; otherwise emission stops once the context is
						// older than Duration seconds.
						if (emitterEnvironment.Duration == -1f || context.ElapsedTime <= emitterEnvironment.Duration)
						{
							// The window is checked only when it differs from the full 0..1 span
							// and is measured as fractions of the context's LifeTime; e.g. 0.2 and
							// 0.8 with LifeTime 2 allow emission from 0.4 s to 1.6 s.
							if (emitterEnvironment.StartEmitTimePercent != 0f ||
								emitterEnvironment.EndEmitTimePercent != 1f)
							{
								float emissionStartPercent = emitterEnvironment.StartEmitTimePercent * context.LifeTime;
								float emissionEndPercent = emitterEnvironment.EndEmitTimePercent * context.LifeTime;
								if (context.ElapsedTime < emissionStartPercent || context.ElapsedTime > emissionEndPercent)
									continue;
							}

							// EmitCount carries time left over from earlier frames. Example: rate
							// 0.005, carry 0 and frame 0.016 s emit three particles with leftovers
							// 0.011, 0.006 and 0.001; the first gets delta 0.011 * 62.5 = 0.6875,
							// nearer PrevPosition, matching its earlier birth.
							float emitCount = context.EmitCount + timeInSeconds;
							while (emitCount >= emitRate && layer.ParticlesCount < emitterMaximumParticlesCount)
							{
								emitCount -= emitRate;
								InitParticle(random, layer, ref context, origin, transform, pParticle + layer.ParticlesCount, emitCount * step);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticle + layer.ParticlesCount);

								// If that catch-up time passes a keyframe, it moves on to its
								// next keyframe as a live particle does, and it is not counted
								// only when NextKeyFrame ends it.
								bool kept = ProcessLifeTime(pParticle + layer.ParticlesCount, layer.KeyFrames, emitCount);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, pParticle + layer.ParticlesCount))
									kept = ProcessLifeTime(pParticle + layer.ParticlesCount, layer.KeyFrames, 0);
								if (kept)
								{
									// The leftover time is integrated too, so a particle born
									// earlier in the frame has already moved that far.
									StepParticle(layer.PhysicsEnvironment, physicsContext, pParticle + layer.ParticlesCount, emitCount);
									++layer.ParticlesCount;
								}
							}
							// Reached only when the cap stopped the loop; the backlog beyond one
							// interval is dropped, e.g. 0.013 with rate 0.005 keeps 0.003.
							if (emitCount >= emitRate)
							{
								emitCount = emitCount % emitRate;
							}
							context.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the time and returns true while the particle is before the start of the keyframe at
		/// KeyFrameIndex, which NextKeyFrame has already advanced to the target; e.g. LifeTime 2
		/// and StartTimePercent 0.5 switch at 1 s.
		/// </summary>
		protected unsafe
		bool ProcessLifeTime(Particle13877320* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe
		void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds in explicit steps: keyframe deltas first, then
		/// acceleration into Direction, then Direction and wind into Position, and finally
		/// RenderPosition from blending, the Bezier path and turbulence, none of which feed back
		/// into Position.
		/// </summary>
		protected unsafe
		void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle13877320* particle, float timeInSeconds)
		{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			particle->RenderSizeX = particle->SizeX;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D sum = Vector2D.Zero;

			// Radial acceleration acts along the offset from the emit point and tangential
			// acceleration at right angles to it; at the emit point itself both are skipped
			// because that direction is undefined.
			if (particle->Position.X != 0f || particle->Position.Y != 0f)
			{
				Vector2D normalizedPosition;
				Vector2D.Normalize(in particle->Position, out normalizedPosition);
				Vector2D tangentialPoint = new Vector2D(normalizedPosition.Y, -normalizedPosition.X);

				normalizedPosition.X *= particle->RadialAccel;
				normalizedPosition.Y *= particle->RadialAccel;
				tangentialPoint.X *= particle->TangentialAccel;
				tangentialPoint.Y *= particle->TangentialAccel;
				sum.X = normalizedPosition.X + tangentialPoint.X;
				sum.Y = normalizedPosition.Y + tangentialPoint.Y;
			}

			sum.X += context->Gravity.X;
			sum.Y += context->Gravity.Y;

			Vector2D magneticDirection;
			// The magnetic pull grows linearly with the distance from the particle's unblended
			// position to MagneticPoint.
			magneticDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in sum, in magneticDirection, out sum);

			Vector2D resistanceAmount;
			// Air resistance is a drag proportional to the current velocity.
			resistanceAmount.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			resistanceAmount.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in sum, in resistanceAmount, out sum);

			// Velocity is updated before position, so the new velocity moves the particle in this
			// step; wind moves the position directly, so air resistance does not slow it.
			particle->Direction.X += sum.X * timeInSeconds;
			particle->Direction.Y += sum.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// ElapsedTime is reset only on loopback, so this weight is the fraction of life used
			// times BlendAlphaMultiplier, and the Bezier offset below uses the same fraction.
			float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition);
			

			float t = particle->ElapsedTime / particle->LifeTime;
			Vector2D offset;
			Vector2D.CubicBezierInterpolation(v0: physicsEnvironment.StartPoint, v1: physicsEnvironment.CPoint1, v2: physicsEnvironment.CPoint2, v3: physicsEnvironment.EndPoint, t: t, result: out offset);
			Vector2D.Add(particle->RenderPosition, offset, out particle->RenderPosition);


			// Turbulence map coordinates come from the render position drifted by
			// TurbulenceEvolution times the layer's elapsed time, truncated to whole pixels and
			// made non-negative.
			int u = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int v = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			u = u < 0 ? - u: u;
			v = v < 0 ? - v: v;

			// The map is tiled with every odd tile mirrored, so neighbouring tiles join without a
			// seam: with Width 64, u 70 falls in tile 1 at column 6, which mirrors to 63 - 6 = 57.
			int uAtlas = u / physicsEnvironment.TurbulenceMapImageSize.Width;
			int vAtlas = v / physicsEnvironment.TurbulenceMapImageSize.Height;
			int uc = u - uAtlas * physicsEnvironment.TurbulenceMapImageSize.Width;
			int vc = v - vAtlas * physicsEnvironment.TurbulenceMapImageSize.Height;

			uc += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (uc << 1)) * (uAtlas & 1);
			vc += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (vc << 1)) * (vAtlas & 1);

			// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of the particle's
			// life and then stays at full strength.
			float turbulenceFadeInPercent = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if(turbulenceFadeInPercent > 1f)
			{
				turbulenceFadeInPercent = 1f;
			}

			Vector2D offsetL;
			unsafe
			{
				// The map holds one byte per pixel, row-major; X is read at row vc and Y at the
				// vertically mirrored row Height - 1 - vc of the same column.
				byte* pOffset = (byte* )physicsEnvironment.TurbulenceMapImage;
				offsetL.X = (pOffset + uc)[vc * physicsEnvironment.TurbulenceMapImageSize.Width];
				offsetL.Y = (pOffset + uc)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - vc) * physicsEnvironment.TurbulenceMapImageSize.Width];
			}


			// Bytes map to -1..1: 0 gives -1 and 255 gives 1.
			const float _2over255 = 2.0f / 255.0f;
			Vector2D.Multiply(in offsetL, _2over255, out offsetL);
			Vector2D.Subtract(in offsetL, 1f, out offsetL);
			Vector2D.Multiply(in offsetL, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInPercent, out Vector2D tmpV);
			Vector2D.Add(in particle->RenderPosition, in tmpV, out particle->RenderPosition);

			float tmpT = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInPercent;

			// Only the X sample affects size, and the size is not allowed to go below zero.
			particle->RenderSizeX += offsetL.X * tmpT;
			if(particle->RenderSizeX < 0)
			{
				particle->RenderSizeX = 0;
			}
		}

		/// <summary>
		/// Moves the particle to its next keyframe and sets per-second deltas so that each flagged
		/// value reaches the new target just as that keyframe's start time arrives. At the last
		/// keyframe it returns false unless Loopback is on, there are at least two keyframes and
		/// LifeTime is positive; in that case it restarts from keyframe 0 with ElapsedTime 0.
		/// </summary>
		protected unsafe
		bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle13877320* particle)
		{
			if(particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if(!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ref KeyFrame2 keyFrameFrom = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which values animate over this span;
			// colour and size channels without a flag get a zero delta and hold their value.
			ParticlesFlags flags = keyFrameFrom.UpdateFlags;
			++particle->KeyFrameIndex;
			ref KeyFrame2 keyFrameTo = ref keyframes[particle->KeyFrameIndex];


			// v0 is one over the time remaining; e.g. ColorR 0.2 aiming at 0.8 with 0.5 s left
			// gives DeltaColorR 1.2 per second.
			float v0 = 1f / (keyFrameTo.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if((flags & ParticlesFlags.ColorR) != 0)
			{
				float variance = 1f - (random.NextFloat() * 2f);
				float colorTo = keyFrameTo.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (colorTo + (keyFrameTo.ColorVariance.R * variance) - particle->ColorR) * v0;
			}
			else
			{
				particle->DeltaColorR = 0f;
			}

			if((flags & ParticlesFlags.ColorG) != 0)
			{
				float variance = 1f - (random.NextFloat() * 2f);
				float colorTo = keyFrameTo.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (colorTo + (keyFrameTo.ColorVariance.G * variance) - particle->ColorG) * v0;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}

			if((flags & ParticlesFlags.ColorB) != 0)
			{
				float variance = 1f - (random.NextFloat() * 2f);
				float colorTo = keyFrameTo.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (colorTo + (keyFrameTo.ColorVariance.B * variance) - particle->ColorB) * v0;
			}
			else
			{
				particle->DeltaColorB = 0f;
			}

			if((flags & ParticlesFlags.ColorA) != 0)
			{
				float variance = 1f - (random.NextFloat() * 2f);
				float colorTo = keyFrameTo.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (colorTo + (keyFrameTo.ColorVariance.A * variance) - particle->ColorA) * v0;
			}
			else
			{
				particle->DeltaColorA = 0f;
			}

			if((flags & ParticlesFlags.SizeX) != 0)
			{
				float variance = 1f - (random.NextFloat() * 2f);
				particle->DeltaSizeX = (keyFrameTo.Size.X + (keyFrameTo.SizeVariance.X * variance) - particle->SizeX) * v0;
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}

			// This draw happens whether or not Frame is flagged; without the flag, FrameSpeed is
			// rerolled from the emitter instead of aiming at the target frame.
			float tmp = 1f - (random.NextFloat() * 2f);
			if((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (keyFrameTo.Frame + keyFrameTo.FrameVariance * tmp - particle->Frame) * v0;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * tmp;
			}

			return true;
		}
	}
}
