/*
 * Runs one layer's particles frame by frame, with each particle a fixed-size struct packed into
 * the layer's byte buffer. Update ages and moves the live particles, advances or removes those
 * that reach a key frame, and then spawns new ones. New particles come from burst counts and from
 * a time-accumulated emission rate, up to a particle limit. InitParticle seeds a particle from the
 * emitter, the emitter context and key frame 0. NextKeyFrame sets per-second deltas so that
 * colour, size and frame reach the next key frame on time, and StepParticle applies those deltas
 * along with forces, blending, a Bezier offset and a turbulence map.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater2146682348 : LayerUpdater
	{
		/// <summary>
		/// Byte stride of one particle; Update reinterprets layer.ParticlesData as an array of this
		/// struct, so the buffer must hold ParticlesCount such records.
		/// </summary>
		public override unsafe int ParticleSize
		{
			get
			{
				return sizeof(Particle15974472);
			}
		}

		/// <summary>
		/// Fills every field a new particle needs except the deltas, which the caller sets right
		/// after through NextKeyFrame. delta places the spawn point between the emitter's current
		/// position (0) and its previous position (1), so particles spawned earlier in a frame
		/// trail behind.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
		{
			Vector2D v = default;
			Vector2D position;

			ref Emitter emitter = ref layer.Emitter;
			
			// 1 - 2r maps r = 0 to 1 and r = 1 to -1, so each property becomes base plus or minus
			// its variance; the same pattern repeats below.
			var temp = 1.0f - random.NextFloat() * 2f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * temp;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0f;
			
			Vector2D vector2D = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta; with delta 0.5 it is
			// midway between the two emitter positions.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vector2D);
			Vector2D.Multiply(in vector2D, delta, out vector2D);
			Vector2D.Add(in emitterContext.Position, in vector2D, out particle->EmitPosition);
			
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			
			// v keeps these two random values because they are reused below to pick the
			// colour-mask pixel, which ties the mask colour to the position jitter.
			v.X = random.NextFloat();
			position.X += (v.X * 2f - 1f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;

			v.Y = random.NextFloat();
			position.Y += (v.Y * 2f - 1f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position is a 2x2 transform (A B / C D) of the local offset and stays relative to
			// EmitPosition; RenderPosition is the absolute point.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;

			// A zero vector is left unnormalised, so a particle spawned exactly at
			// -DirectionOrigin gets no direction from speed and moves only through inheritance and
			// forces.
			if (position.X != 0.0f || position.Y != 0.0f)
			{
				Vector2D.Normalize(in position, out position);
			}
			
			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

			temp = 1.0f - random.NextFloat() * 2f;

			var speed = emitter.Speed + emitter.SpeedVariance * temp;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			
			temp = 1.0f - random.NextFloat() * 2f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * temp;
			
			temp = 1.0f - random.NextFloat() * 2f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * temp;

			// SpeedInheritance adds a share of the emitter context's own motion to the launch
			// velocity.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Maps the saved randoms to a mask pixel: with width 64 and v.X = 0.5, column
			// (int)(0.5 * 63) = 31; the row is offset by masky * width in 32-bit pixels.
			var maskx = (int)(v.X * (emitter.ColorMaskImageSize.Width - 1));
			var masky = (int)(v.Y * (emitter.ColorMaskImageSize.Height - 1));
			var colorptr = (uint*)(void*)(IntPtr)emitter.ColorMaskImage;
			colorptr += maskx + masky * emitter.ColorMaskImageSize.Width;

			Color maskcolor;
			maskcolor.Argb = *colorptr;

			ColorF maskcolorf;
			// 0.003921569 is 1/255, so a channel of 255 becomes 1.0 and 0 stays 0.
			maskcolorf.R = maskcolor.R * 0.003921569f;
			maskcolorf.G = maskcolor.G * 0.003921569f;
			maskcolorf.B = maskcolor.B * 0.003921569f;
			maskcolorf.A = maskcolor.A * 0.003921569f;

			temp = 1.0f - random.NextFloat() * 2f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// The mask is kept per particle because NextKeyFrame multiplies every later key-frame
			// colour target by it.
			particle->ColorMaskR = maskcolorf.R;
			particle->ColorR *= maskcolorf.R;
			// Lerp toward the emitter context's colour: ColorInheritance 0 keeps key frame 0 times
			// mask, 1 takes the context colour, and 0.5 averages the two before the variance is
			// added.
			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * temp;
			
			temp = 1.0f - random.NextFloat() * 2f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = maskcolorf.G;
			particle->ColorG *= maskcolorf.G;
			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * temp;
			
			temp = 1.0f - random.NextFloat() * 2f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = maskcolorf.B;
			particle->ColorB *= maskcolorf.B;
			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * temp;

			temp = 1.0f - random.NextFloat() * 2f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = maskcolorf.A;
			particle->ColorA *= maskcolorf.A;
			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * temp;

			temp = 1.0f - random.NextFloat() * 2f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			// Size uses the same inheritance lerp as colour but with no mask.
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * temp;
			
			temp = 1.0f - random.NextFloat() * 2f;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * temp;

			temp = 1.0f - random.NextFloat() * 2f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * temp;
			
			temp = 1.0f - random.NextFloat() * 2f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * temp;
		}

		/// <summary>
		/// Order matters: live particles are stepped first, then burst particles are spawned, then
		/// rate-based ones. New particles therefore take slots freed this frame and are not stepped
		/// twice.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is taken in milliseconds (16 becomes 0.016 s); num2 turns leftover seconds
			// into a 0..1 fraction of this frame for InitParticle.
			var ptime = frameTime * 0.001f;
			float num2 = 1f / ptime;
			layer.ElapsedTime += ptime;

			fixed(byte* particlesPtr = layer.ParticlesData)
			{
				Particle15974472* ptr2 = (Particle15974472*)particlesPtr;
				// Per-call physics context: gravity and wind scaled for this layer, plus the layer
				// clock that drives turbulence drift.
				PhysicsEnvironmentContext* physics = stackalloc PhysicsEnvironmentContext[1];
				physics->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, physics);

				for (int index = 0; index < layer.ParticlesCount; index++)
				{
					// True while the particle is still short of its current key frame's start
					// time; it is then simply integrated.
					if (ProcessLifeTime(&ptr2[index], layer.KeyFrames, ptime))
					{
						StepParticle(layer.PhysicsEnvironment, physics, &ptr2[index], ptime);
					}
					else
					{
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[index]))
						{
							// Swap-remove: the last particle fills this slot, so order is not kept
							// and the moved particle must be processed here too.
							layer.ParticlesCount--;
							ptr2[index] = ptr2[layer.ParticlesCount];
						}
						else
						{
							// Undoes the time ProcessLifeTime just added, so the re-check against
							// the new key frame does not age the particle twice.
							ptr2[index].ElapsedTime -= ptime;
						}

						// Revisits the same slot: either the swapped-in particle or this one
						// against its new key frame. A chain of key frames already passed is thus
						// walked within one frame.
						index--;
					}
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				var emitterContexts = layer.EmitterContexts;
				// pCount = min(ParticleLimit, Capacity); a negative limit wraps to a large uint
				// and so is clamped to Capacity.
				var pCount = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (pCount > layer.Capacity)
				{
					pCount = layer.Capacity;
				}

				for (int index = 0; index < layer.EmittersCount; index++)
				{
					ref var emitterContext = ref emitterContexts[index];
					// Burst emission: queued EmitParticleCount particles appear at the context's
					// current position (delta 0) and are not aged this frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < pCount)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, &ptr2[layer.ParticlesCount], 0f);
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[layer.ParticlesCount]);

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				var emitRate = emitterEnvironment.EmissionRate;

				if (emitRate > 0.0)
				{
					for (int index = 0; index < layer.EmittersCount; index++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[index];
						var time = emitterContext.ElapsedTime += ptime;
						// A context that failed its probability roll never emits over time.
						if (time < 0) continue;
						// A Duration of -1 means emit forever; otherwise emission stops once the
						// context's clock passes Duration.
						if (emitterEnvironment.Duration == -1f || time <= (double)emitterEnvironment.Duration)
						{
							// When a window other than 0..1 is set, the context emits only while
							// its ElapsedTime lies between those fractions of its LifeTime.
							if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1.0)
							{
								float val1 = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
								float val2 = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
								if (emitterContext.ElapsedTime < val1 || emitterContext.ElapsedTime > (double)val2)
								{
									continue;
								}
							}

							// EmitCount is banked time, and each emitRate seconds pays for one
							// particle. With emitRate 0.01, banked 0.005 and ptime 0.016, the
							// total of 0.021 spawns two, leaving 0.011 and then 0.001.
							float emitCount = emitterContext.EmitCount + ptime;
							while (emitCount >= emitRate && layer.ParticlesCount < pCount)
							{
								emitCount -= emitRate;
								// emitCount * num2 is the leftover as a fraction of the frame, so
								// an older spawn sits nearer PrevPosition.
								InitParticle(random, layer, ref emitterContext, in origin, transform, &ptr2[layer.ParticlesCount], emitCount * num2);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[layer.ParticlesCount]);
								
								// The new particle is aged by the leftover time at once. If that
								// passes a key frame, it moves on to its next key frame as a live
								// particle does, and it is not kept (count incremented) only when
								// NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&ptr2[layer.ParticlesCount], layer.KeyFrames, emitCount);
								// Keeps advancing through key frames with zero extra time until
								// one lies ahead or NextKeyFrame ends the particle; an unkept slot
								// is reused by the next spawn.
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr2[layer.ParticlesCount]))
									kept = ProcessLifeTime(&ptr2[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									StepParticle(layer.PhysicsEnvironment, physics, &ptr2[layer.ParticlesCount], emitCount);
									layer.ParticlesCount++;
								}
							}

							// Reached only when the particle limit stopped the loop; the modulo
							// drops the backlog so a full layer does not burst later.
							if (emitCount >= (double)emitRate)
							{
								emitCount %= emitRate;
							}

							emitterContext.EmitCount = emitCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// After NextKeyFrame, KeyFrameIndex names the key frame being approached, so this compares
		/// against that target's start time.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Only gravity and wind are scaled; magnetic point, blend point and Bezier points are
			// used unscaled in StepParticle.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Applies the key-frame deltas, then forces, then composes RenderPosition and RenderSize.
		/// Position and Direction hold the simulated state, while RenderPosition and RenderSize are
		/// rebuilt from them on every call.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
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
			
			Vector2D a = Vector2D.Zero;
			// Radial acceleration points along the offset from EmitPosition; tangential uses that
			// unit vector turned a quarter turn, (y, -x).
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D v1 = default, v2;
				Vector2D.Normalize(in particle->Position, out v1);
				v2 = new Vector2D(v1.Y, -v1.X);
				v1.X *= particle->RadialAccel;
				v1.Y *= particle->RadialAccel;
				v2.X *= particle->TangentialAccel;
				v2.Y *= particle->TangentialAccel;

				a.X = v1.X + v2.X;
				a.Y = v1.Y + v2.Y;
			}
			
			a.X += context->Gravity.X;
			a.Y += context->Gravity.Y;

			Vector2D v3;
			// Magnetic pull grows with the distance from MagneticPoint, and air resistance opposes
			// the velocity in proportion to it.
			v3.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			v3.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(in a, in v3, out a);

			Vector2D v4;
			v4.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			v4.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in a, in v4, out a);

			// Velocity is updated before position, so this step's acceleration already moves the
			// particle. Wind shifts position directly and never builds up in velocity.
			particle->Direction.X += a.X * timeInSeconds;
			particle->Direction.Y += a.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;
			
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			Vector2D v6 = default;
			// Blend weight grows with life fraction: at half its life with multiplier 1, Mix gets
			// 0.5 toward BlendPosition.
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier, out particle->RenderPosition);

			float elapsedTime = particle->ElapsedTime / particle->LifeTime;
			Vector2D v7 = new Vector2D();
			Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, elapsedTime, out v7);
			Vector2D.Add(in particle->RenderPosition, in v7, out particle->RenderPosition);

			// The map is sampled at the render point shifted by TurbulenceEvolution times the
			// layer clock, so the field drifts over time; negative coordinates are folded
			// positive.
			int x = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int y = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);
			
			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;
			
			int bx = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int by = y / physicsEnvironment.TurbulenceMapImageSize.Height;
			int mx = x - bx * physicsEnvironment.TurbulenceMapImageSize.Width;
			int my = y - by * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Mirror tiling: odd tiles are read reversed. With width 100, x = 150 gives tile 1 and
			// offset 50, which becomes 99 - 50 = 49, so adjacent tiles meet seamlessly.
			mx += ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (mx << 1)) * (bx & 1);
			my += ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (my << 1)) * (by & 1);
			
			// Turbulence fades in linearly over TurbulenceFadeInTime seconds of particle age and
			// is capped at full strength.
			float value2 = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (value2 > 1f)
			{
				value2 = 1f;
			}
			
			Vector2D v8;
			var samplerx = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			v8.X = (samplerx + mx)[my * physicsEnvironment.TurbulenceMapImageSize.Width];

			var sampler = (byte*)(void*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			// The Y component reads the same column from the vertically flipped row, giving a
			// second value from one single-channel map.
			v8.Y = (sampler + mx)[((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - my) * physicsEnvironment.TurbulenceMapImageSize.Width];
			
			// 0.007843138 is 2/255; with the subtraction, byte 0 maps to -1 and 255 to 1.
			Vector2D.Multiply(in v8, 0.007843138f, out v8);
			Vector2D.Subtract(in v8, 1f, out v8);
			Vector2D.Multiply(in v8, physicsEnvironment.TurbulenceAffectPosition * value2, out v6);
			Vector2D.Add(in particle->RenderPosition, in v6, out particle->RenderPosition);
			
			var num11 = physicsEnvironment.TurbulenceAffectSize * value2;
			particle->RenderSizeX += v8.X * num11;
			
			// Turbulence can shrink a particle but RenderSize is clamped at zero; SizeX and SizeY
			// themselves stay unclamped.
			if (particle->RenderSizeX < 0f)
			{
				particle->RenderSizeX = 0f;
			}
			
			particle->RenderSizeY += v8.Y * num11;

			if (particle->RenderSizeY < 0f)
			{
				particle->RenderSizeY = 0f;
			}
		}

		/// <summary>
		/// Moves the particle to the next key frame and returns false only when it should die. The
		/// leaving key frame's UpdateFlags decide which properties interpolate toward the target.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
		{
			// At the last key frame the particle dies unless the emitter loops and it has a
			// lifetime; looping restarts its clock and key frames.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// Looping needs at least two key frames because index 0 is incremented to 1 right
				// after.
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0f;
			}

			ParticlesFlags updateFlags = keyframes[particle->KeyFrameIndex].UpdateFlags;

			particle->KeyFrameIndex++;

			float num3;
			float num4;
			float num5;
			float num6;
			float num7;
			float num8;

			ref KeyFrame2 ptr5 = ref keyframes[particle->KeyFrameIndex];
			// num3 is one over the seconds left until the target key frame starts. With LifeTime
			// 2, target 0.5 and elapsed 0.2 it is 1/0.8 = 1.25, so a red going from 1 to 0 gets a
			// delta of -1.25 per second.
			num3 = 1f / (ptr5.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				num4 = 1f - random.NextFloat() * 2f;
				// Colour targets carry the same mask as the spawn colour, so masked particles keep
				// their tint across key frames.
				num7 = ptr5.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (num7 + ptr5.ColorVariance.R * num4 - particle->ColorR) * num3;
			}
			else
			{
				particle->DeltaColorR = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				num4 = 1f - random.NextFloat() * 2f;
				num8 = ptr5.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (num8 + ptr5.ColorVariance.G * num4 - particle->ColorG) * num3;
			}
			else
			{
				particle->DeltaColorG = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				num4 = 1f - random.NextFloat() * 2f;
				num5 = ptr5.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (num5 + ptr5.ColorVariance.B * num4 - particle->ColorB) * num3;
			}
			else
			{
				particle->DeltaColorB = 0f;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				num4 = 1f - random.NextFloat() * 2f;
				num6 = ptr5.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (num6 + ptr5.ColorVariance.A * num4 - particle->ColorA) * num3;
			}
			else
			{
				particle->DeltaColorA = 0f;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				num4 = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeX = ((ptr5.Size.X + ptr5.SizeVariance.X * num4 - particle->SizeX) * num3);
			}
			else
			{
				particle->DeltaSizeX = 0f;
			}

			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				num4 = 1f - random.NextFloat() * 2f;
				particle->DeltaSizeY = (ptr5.Size.Y + ptr5.SizeVariance.Y * num4 - particle->SizeY) * num3;
			}
			else
			{
				particle->DeltaSizeY = 0f;
			}

			// Drawn whether or not the Frame flag is set, so the random sequence advances the same
			// way in both cases.
			num4 = 1f - random.NextFloat() * 2f;
			
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (ptr5.Frame + ptr5.FrameVariance * num4 - particle->Frame) * num3;
			}
			else
			{
				// Without the flag, the frame is not driven toward a target; it runs at a fresh
				// random emitter frame speed.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * num4;
			}

			return true;
		}
	}
}
