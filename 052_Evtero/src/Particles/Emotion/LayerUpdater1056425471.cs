/*
 * Runs one particle layer each frame, storing its particles as Particle16236616 structs packed
 * into the layer's byte buffer. Update moves living particles through their keyframes with
 * StepParticle and ProcessLifeTime, and NextKeyFrame either sets up the next keyframe or reports
 * the end of a particle's life. Particles that end are swapped out and passed to the death layer
 * as new emitter contexts. Update then spawns new particles through InitParticle, first as bursts
 * and then at a steady rate. Each living particle keeps an emitter context on the birth layer that
 * shares its index, and Update copies the particle's position, direction, colour and size into
 * that context.
 */
namespace Evtero.Particles.Emotion
{
	using System;
	using System.Runtime.CompilerServices;

	using Evtero.Components;
	using Evtero.Utils;

	/// <summary>
	/// Layer updater whose keyframed particles can feed child emitters on a birth layer and a death
	/// layer.
	/// </summary>
	public class LayerUpdater1056425471 : LayerUpdater
	{
		/// <summary>
		/// Size in bytes of one particle record, so a layer's ParticlesData holds capacity times
		/// this many bytes.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle16236616);

		/// <summary>
		/// Fills a new particle from the emitter settings, keyframe 0 and the emitting context.
		/// delta is the fraction of the frame that has passed since the particle was spawned: 0
		/// places it at the context's current position and 1 at its previous position.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// The expression 1 - 2r turns r from the 0..1 range into the 1..-1 range, so each
			// variance is applied both up and down around its base value.
			float num3 = 1 - (random.NextFloat() * 2);
			(*particle).LifeTime = emitter.LifeTime + (emitter.LifeTimeVariance * num3);
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0;
			// EmitPosition = Position + (PrevPosition - Position) * delta, which places the
			// particle along the path the context moved during this frame.
			Vector2D vectord3 = default(Vector2D);
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out vectord3);
			Vector2D.Multiply(in vectord3, delta, out vectord3);
			Vector2D.Add(in emitterContext.Position, in vectord3, out (*particle).EmitPosition);
			// The emitter function supplies a local offset, and position jitter and the emitter's
			// offset from origin are added to it before the transform is applied.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D result);
			Vector2D vectord4 = default(Vector2D);
			// The same random pair sets the position jitter and picks the colour-mask pixel, so a
			// particle's place within the jitter box matches where it samples the mask.
			vectord4.X = random.NextFloat();
			result.X += ((vectord4.X * 2) - 1) * emitter.PositionVariance.X;
			result.X += emitter.EmitterPosition.X - origin.X;
			vectord4.Y = random.NextFloat();
			result.Y += ((vectord4.Y * 2) - 1) * emitter.PositionVariance.Y;
			result.Y += emitter.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = (transform.A * result.X) + (transform.B * result.Y);
			(*particle).Position.Y = (transform.C * result.X) + (transform.D * result.Y);
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			// Angle is given in degrees. The unit direction is rotated by the transform and then
			// scaled by a randomised speed.
			float num4 = MathHelper.ToRadians(emitter.Angle + (emitter.AngleVariance * (1 - (random.NextFloat() * 2))));
			MathHelper.CosSin(num4, out float num5, out float num6);
			(*particle).Direction.X = (transform.A * num5) + (transform.B * num6);
			(*particle).Direction.Y = (transform.C * num5) + (transform.D * num6);
			float num7 = emitter.Speed + (emitter.SpeedVariance * (1 - (random.NextFloat() * 2)));
			(*particle).Direction.X *= num7;
			(*particle).Direction.Y *= num7;
			(*particle).RadialAccel = emitter.RadialAccel + (emitter.RadialAccelVariance * (1 - (random.NextFloat() * 2)));
			(*particle).TangentialAccel = emitter.TangentialAccel + (emitter.TangentialAccelVariance * (1 - (random.NextFloat() * 2)));
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Maps the random pair to pixel coordinates from 0 to size-1. With a width of 64 and
			// an X of 0.5, the column is (int)(0.5 * 63) = 31.
			int num8 = (int)(vectord4.X * (emitter.ColorMaskImageSize.Width - 1));
			int num9 = (int)(vectord4.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* numPtr1 = (uint*)(void*)emitter.ColorMaskImage;
			// Row-major addressing, so the pixel offset is column + row * width.
			numPtr1 += num8 + (num9 * emitter.ColorMaskImageSize.Width);
			Color color = new Color { Argb = *numPtr1 };
			ColorF tf;
			// Multiplying by 1/255 turns each 0-255 channel into the 0..1 range.
			tf.R = color.R * 0.003921569f;
			tf.G = color.G * 0.003921569f;
			tf.B = color.B * 0.003921569f;
			tf.A = color.A * 0.003921569f;
			// Each channel is keyframe 0's colour times the mask, blended with the context's
			// colour by ColorInheritance, with variance added after. With key 1, mask 0.5,
			// inheritance 0.25 and context 0.8, the result is 0.5 * 0.75 + 0.8 * 0.25 = 0.575
			// before variance.
			num3 = 1 - (random.NextFloat() * 2);
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorMaskR = tf.R;
			(*particle).ColorR *= tf.R;
			(*particle).ColorR = ((*particle).ColorR * (1 - emitter.ColorInheritance)) + (emitterContext.Color.R * emitter.ColorInheritance);
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * num3;
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorMaskG = tf.G;
			(*particle).ColorG *= tf.G;
			(*particle).ColorG = ((*particle).ColorG * (1f - emitter.ColorInheritance)) + (emitterContext.Color.G * emitter.ColorInheritance);
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * num3;
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorMaskB = tf.B;
			(*particle).ColorB *= tf.B;
			(*particle).ColorB = ((*particle).ColorB * (1f - emitter.ColorInheritance)) + (emitterContext.Color.B * emitter.ColorInheritance);
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * num3;
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorMaskA = tf.A;
			(*particle).ColorA *= tf.A;
			(*particle).ColorA = ((*particle).ColorA * (1f - emitter.ColorInheritance)) + (emitterContext.Color.A * emitter.ColorInheritance);
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * num3;
			// Size follows the same inheritance blend as colour but does not use the mask. The
			// render size starts equal to the size.
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX = ((*particle).SizeX * (1f - emitter.SizeInheritance)) + (emitterContext.Size.X * emitter.SizeInheritance);
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * num3;
			(*particle).RenderSizeX = (*particle).SizeX;
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).SizeY = layer.KeyFrames[0].Size.Y;
			(*particle).SizeY = ((*particle).SizeY * (1f - emitter.SizeInheritance)) + (emitterContext.Size.Y * emitter.SizeInheritance);
			(*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * num3;
			(*particle).RenderSizeY = (*particle).SizeY;
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).Rotate = layer.KeyFrames[0].Rotate + (layer.KeyFrames[0].RotateVariance * num3);
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).Frame = layer.KeyFrames[0].Frame + (layer.KeyFrames[0].FrameVariance * num3);
			num3 = 1f - (random.NextFloat() * 2f);
			(*particle).FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * num3);
		}

		/// <summary>
		/// Updates a whole layer for one frame. frameTime is in milliseconds. Living particles are
		/// processed first, then burst emission, then rate-based emission, and all three work on
		/// the same particle buffer and ParticlesCount.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// num is the frame time in seconds and num2 is its inverse, which later turns leftover
			// time into a frame fraction.
			float num = frameTime * 0.001f;
			float num2 = 1 / num;
			layer.ElapsedTime += num;
			// Pins the byte buffer so the typed particle pointer stays valid for the whole update.
			fixed (byte* numRef = layer.ParticlesData)
			{
				Particle16236616* particlePtr = (Particle16236616*)numRef;
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;
				// The scaled gravity and wind are computed once per frame in this stack buffer and
				// shared by every StepParticle call.
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				(*context).ElapsedTime = layer.ElapsedTime;
				this.TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, context);
				int index = 0;
				// index advances only when a particle stays in its slot. A slot refilled by a
				// swap, or a particle moved on to a new keyframe, is examined again.
				while (index < layer.ParticlesCount)
				{
					// True while the particle has not yet reached the start time of its current
					// target keyframe.
					if (this.ProcessLifeTime(&particlePtr[index], layer.KeyFrames, num))
					{
						this.StepParticle(in layer.PhysicsEnvironment, context, &particlePtr[index], num);
					}
					else
					{
						// NextKeyFrame returns false when the particle's life ends. The particle's
						// last state then seeds a new context on the death layer.
						if (!this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[index]))
						{
							// Removes the birth-layer context that shares this particle's index.
							birthLayer.RemoveEmitter(index);
							ref EmitterContext local1 = ref deathLayer.AddEmitter();
							local1.Position = particlePtr[index].RenderPosition;
							local1.PrevPosition = local1.Position;
							local1.Direction = particlePtr[index].Direction;
							local1.Color.R = particlePtr[index].ColorR;
							local1.Color.G = particlePtr[index].ColorG;
							local1.Color.B = particlePtr[index].ColorB;
							local1.Color.A = particlePtr[index].ColorA;
							local1.Size.X = particlePtr[index].RenderSizeX;
							local1.Size.Y = particlePtr[index].RenderSizeY;
							local1.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							local1.EmitCount = 0;
							local1.LifeTime = particlePtr[index].LifeTime;
							// A failed EmitProbability roll sets ElapsedTime to float.MinValue.
							// Adding frame time never brings that back above zero, so rate
							// emission skips this context.
							local1.ElapsedTime = (random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;
							layer.ParticlesCount--;
							// Swap-remove: the last particle moves into this slot, so particle
							// order is not kept.
							particlePtr[index] = particlePtr[layer.ParticlesCount];
						}
						else
						{
							// Takes back the time that ProcessLifeTime just added, so the retry
							// does not count it twice. The particle is then checked again against
							// its new keyframe's start time.
							particlePtr[index].ElapsedTime -= num;
						}
						continue;
					}
					// Copies the particle's state into the birth-layer context at the same index.
					// PrevPosition keeps last frame's position for the next spawn interpolation.
					ref EmitterContext local2 = ref birthLayer.EmitterContexts[index];
					local2.PrevPosition = local2.Position;
					local2.Position = particlePtr[index].RenderPosition;
					local2.Direction = particlePtr[index].Direction;
					local2.Color.R = particlePtr[index].ColorR;
					local2.Color.G = particlePtr[index].ColorG;
					local2.Color.B = particlePtr[index].ColorB;
					local2.Color.A = particlePtr[index].ColorA;
					local2.Size.X = particlePtr[index].RenderSizeX;
					local2.Size.Y = particlePtr[index].RenderSizeY;
					index++;
				}
				// Called once before any spawning in this frame.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// New particles are capped by whichever is smaller, the environment limit or the
				// buffer capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				// Burst pass: each context spends its EmitParticleCount in a single frame, with
				// delta 0, until the cap is reached. Any count left over stays for a later frame.
				index = 0;
				while (index < layer.EmittersCount)
				{
					ref EmitterContext local3 = ref emitterContexts[index];
					while (local3.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						this.InitParticle(random, layer, ref local3, in origin, in transform, &particlePtr[(int)layer.ParticlesCount], 0f);
						// Sets up the change rates toward keyframe 1 straight after
						// initialisation, so StepParticle has deltas to use.
						this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[(int)layer.ParticlesCount]);
						// Every new particle gets its own birth-layer context, added in the same
						// order as ParticlesCount grows, which keeps the indices paired.
						ref EmitterContext local4 = ref birthLayer.AddEmitter();
						local4.Position = particlePtr[(int)layer.ParticlesCount].RenderPosition;
						local4.PrevPosition = local4.Position;
						local4.Direction = particlePtr[(int)layer.ParticlesCount].Direction;
						local4.Color.R = particlePtr[(int)layer.ParticlesCount].ColorR;
						local4.Color.G = particlePtr[(int)layer.ParticlesCount].ColorG;
						local4.Color.B = particlePtr[(int)layer.ParticlesCount].ColorB;
						local4.Color.A = particlePtr[(int)layer.ParticlesCount].ColorA;
						local4.Size.X = particlePtr[(int)layer.ParticlesCount].RenderSizeX;
						local4.Size.Y = particlePtr[(int)layer.ParticlesCount].RenderSizeY;
						local4.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						local4.EmitCount = 0;
						local4.LifeTime = particlePtr[(int)layer.ParticlesCount].LifeTime;
						local4.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;
						layer.ParticlesCount++;
						local3.EmitParticleCount--;
					}
					index++;
				}
				ref EmitterEnvironment local5 = ref layer.EmitterEnvironment;
				// EmissionRate is compared with accumulated seconds, so it acts as the time
				// between spawns. A value of 0 or less turns rate emission off.
				float emissionRate = local5.EmissionRate;
				if (emissionRate > 0)
				{
					for (index = 0; index < layer.EmittersCount; index++)
					{
						ref EmitterContext local6 = ref emitterContexts[index];
						// Advances the context's age by this frame's time and keeps that age for
						// the checks below.
						float num3 = local6.ElapsedTime += num;
						// A context that failed its probability roll never emits over time.
						if (num3 < 0) continue;
						// A Duration of -1 means no limit. Otherwise emission stops once the
						// context is older than Duration.
						if ((local5.Duration == -1f) || (num3 <= local5.Duration))
						{
							float num5;
							// When a sub-window is set, emission happens only between
							// StartEmitTimePercent and EndEmitTimePercent of the context's
							// LifeTime. Accumulated time is not kept while the context is outside
							// that window.
							if ((local5.StartEmitTimePercent != 0) || (local5.EndEmitTimePercent != 1))
							{
								float num4 = local5.StartEmitTimePercent * local6.LifeTime;
								float num6 = local5.EndEmitTimePercent * local6.LifeTime;
								if ((local6.ElapsedTime < num4) || (local6.ElapsedTime > num6))
								{
									continue;
								}
							}
							// EmitCount carries unspent time from one frame to the next.
							num5 = local6.EmitCount + num;
							// With a frame of 0.016 s, a rate of 0.005 s and a carry of 0.002 s,
							// the total is 0.018 s. Spawns happen with leftovers of 0.013, 0.008
							// and 0.003, and 0.003 is carried to the next frame.
							while ((num5 >= emissionRate) && (layer.ParticlesCount < particleLimit))
							{
								num5 -= emissionRate;
								// num5 * num2 is the frame fraction passed since this spawn. In
								// the example above the deltas are 0.8125, 0.5 and 0.1875, so
								// earlier spawns start closer to PrevPosition.
								this.InitParticle(random, layer, ref local6, in origin, in transform, &particlePtr[layer.ParticlesCount], num5 * num2);
								this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[layer.ParticlesCount]);
								// The new particle is advanced by its leftover time so spawns
								// within one frame don't bunch together. If that time passes a
								// keyframe, the particle moves on to its next keyframe as a live
								// particle does, and it is not counted only when NextKeyFrame ends
								// it.
								bool kept = this.ProcessLifeTime(&particlePtr[(int)layer.ParticlesCount], layer.KeyFrames, num5);
								while (!kept && this.NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, &particlePtr[layer.ParticlesCount]))
									kept = this.ProcessLifeTime(&particlePtr[(int)layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext local7 = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the leftover step and Position
									// after it, so the child context's motion covers that leftover
									// time.
									local7.PrevPosition = particlePtr[layer.ParticlesCount].RenderPosition;
									this.StepParticle(in layer.PhysicsEnvironment, context, &particlePtr[layer.ParticlesCount], num5);
									local7.Position = particlePtr[layer.ParticlesCount].RenderPosition;
									local7.Direction = particlePtr[layer.ParticlesCount].Direction;
									local7.Color.R = particlePtr[layer.ParticlesCount].ColorR;
									local7.Color.G = particlePtr[layer.ParticlesCount].ColorG;
									local7.Color.B = particlePtr[layer.ParticlesCount].ColorB;
									local7.Color.A = particlePtr[layer.ParticlesCount].ColorA;
									local7.Size.X = particlePtr[layer.ParticlesCount].RenderSizeX;
									local7.Size.Y = particlePtr[layer.ParticlesCount].RenderSizeY;
									local7.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// Set to the leftover time minus this frame's time, so adding
									// one frame's time to it later gives back the leftover time.
									local7.EmitCount = num5 - num;
									local7.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
									local7.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0 : float.MinValue;
									layer.ParticlesCount++;
								}
							}
							// The total is only still at or above the rate when the cap stopped
							// the loop. The modulo then drops the backlog, so there is no burst of
							// catch-up spawns once room frees up.
							if (num5 >= emissionRate)
							{
								num5 %= emissionRate;
							}
							local6.EmitCount = num5;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds time to the particle's age and reports whether it is still before its current
		/// keyframe's start. With a LifeTime of 2 s and StartTimePercent 0.5, that start is 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			return ((*particle).ElapsedTime < (keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime));
		}

		/// <summary>
		/// Scales gravity and wind by the layer's scale into the per-frame context.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out (*context).Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out (*context).Wind);
		}

		/// <summary>
		/// Moves the particle forward by one explicit time step. Colour, size, rotation and frame
		/// change at their stored rates. Velocity is updated from the summed accelerations before
		/// position, and wind moves position directly without changing velocity.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			(*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
			(*particle).RenderSizeY = (*particle).SizeY;
			(*particle).Rotate += (*particle).DeltaRotate * timeInSeconds;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
			Vector2D gravity = Vector2D.Zero;
			// Radial and tangential acceleration are applied only away from the emit point,
			// because a zero offset has no direction to normalise.
			if (((*particle).Position.X != 0) || ((*particle).Position.Y != 0))
			{
				Vector2D vectord2 = default(Vector2D);
				Vector2D.Normalize(in (*particle).Position, out vectord2);
				// (y, -x) is perpendicular to the radial direction and is used as the tangential
				// axis.
				Vector2D vectord3 = new Vector2D(vectord2.Y, -vectord2.X);
				vectord2.X *= (*particle).RadialAccel;
				vectord2.Y *= (*particle).RadialAccel;
				vectord3.X *= (*particle).TangentialAccel;
				vectord3.Y *= (*particle).TangentialAccel;
				gravity.X = vectord2.X + vectord3.X;
				gravity.Y = vectord2.Y + vectord3.Y;
			}
			gravity.X += (*context).Gravity.X;
			gravity.Y += (*context).Gravity.Y;
			// Pulls toward MagneticPoint in proportion to the distance from the particle's
			// absolute position, EmitPosition + Position.
			Vector2D vectord4 = new Vector2D((physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X) - (*particle).Position.X, (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y) - (*particle).Position.Y);
			vectord4.X *= physicsEnvironment.MagneticForce;
			vectord4.Y *= physicsEnvironment.MagneticForce;
			Vector2D.Add(in gravity, in vectord4, out gravity);
			// Air resistance works against velocity in proportion to speed.
			Vector2D vectord5 = new Vector2D(-(*particle).Direction.X * physicsEnvironment.AirResistance, -(*particle).Direction.Y * physicsEnvironment.AirResistance);
			Vector2D.Add(in gravity, in vectord5, out gravity);
			(*particle).Direction.X += gravity.X * timeInSeconds;
			(*particle).Direction.Y += gravity.Y * timeInSeconds;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			// The render position is pulled toward BlendPosition by a weight that grows with the
			// fraction of life elapsed. ElapsedTime resets on loopback, so this weight restarts
			// with each loop.
			float num = (((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier);
			Vector2D.Mix(in (*particle).RenderPosition, in physicsEnvironment.BlendPosition, num, out (*particle).RenderPosition);
		}

		/// <summary>
		/// Moves the particle's target to the next keyframe and sets rates so that each flagged
		/// property arrives at that keyframe's value (with variance) at its start time. Returns
		/// false only when the particle's life ends.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
		{
			float num4;
			// At the last keyframe, a non-looping particle, or one with no lifetime, dies. A
			// looping one restarts at keyframe 0 with its elapsed time reset.
			if ((*particle).KeyFrameIndex >= (keyframes.Length - 1))
			{
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f)
				{
					return false;
				}
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0f;
			}
			ref KeyFrame2 local1 = ref keyframes[(int)(*particle).KeyFrameIndex];
			// Flags are read from the keyframe being left, and they decide which properties change
			// during the next segment.
			ParticlesFlags updateFlags = local1.UpdateFlags;
			(*particle).KeyFrameIndex++;
			ref KeyFrame2 local2 = ref keyframes[(int)(*particle).KeyFrameIndex];
			// num is the inverse of the time left until the target keyframe starts. If ColorA is
			// 1, the target is 0 and 0.5 s remain, the rate is (0 - 1) * 2 = -2 per second.
			float num = 1 / ((local2.StartTimePercent * (*particle).LifeTime) - (*particle).ElapsedTime);
			// The target colour is scaled by the particle's mask, so tinting from the mask lasts
			// through every keyframe. A cleared flag sets the rate to 0 and holds the current
			// value.
			if ((updateFlags & ParticlesFlags.ColorR) != 0)
			{
				float num2 = 1 - (random.NextFloat() * 2);
				float num3 = local2.Color.R * (*particle).ColorMaskR;
				(*particle).DeltaColorR = (((num3 + (local2.ColorVariance.R * num2)) - (*particle).ColorR) * num);
			}
			else
			{
				(*particle).DeltaColorR = 0;
			}
			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				num4 = 1 - (random.NextFloat() * 2);
				float num5 = local2.Color.G * (*particle).ColorMaskG;
				(*particle).DeltaColorG = (((num5 + (local2.ColorVariance.G * num4)) - (*particle).ColorG) * num);
			}
			else
			{
				(*particle).DeltaColorG = 0;
			}
			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				num4 = 1 - (random.NextFloat() * 2);
				float num7 = local2.Color.B * (*particle).ColorMaskB;
				(*particle).DeltaColorB = (((num7 + (local2.ColorVariance.B * num4)) - (*particle).ColorB) * num);
			}
			else
			{
				(*particle).DeltaColorB = 0;
			}
			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				num4 = 1 - (random.NextFloat() * 2);
				float num9 = local2.Color.A * (*particle).ColorMaskA;
				(*particle).DeltaColorA = (((num9 + (local2.ColorVariance.A * num4)) - (*particle).ColorA) * num);
			}
			else
			{
				(*particle).DeltaColorA = 0;
			}
			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				num4 = 1 - (random.NextFloat() * 2);
				(*particle).DeltaSizeX = ((local2.Size.X + (local2.SizeVariance.X * num4)) - (*particle).SizeX) * num;
			}
			else
			{
				(*particle).DeltaSizeX = 0;
			}
			if ((updateFlags & ParticlesFlags.SizeY) != 0)
			{
				num4 = 1 - (random.NextFloat() * 2);
				(*particle).DeltaSizeY = ((local2.Size.Y + (local2.SizeVariance.Y * num4)) - (*particle).SizeY) * num;
			}
			else
			{
				(*particle).DeltaSizeY = 0;
			}
			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				num4 = 1 - (random.NextFloat() * 2);
				(*particle).DeltaRotate = ((local2.Rotate + (local2.RotateVariance * num4)) - (*particle).Rotate) * num;
			}
			else
			{
				(*particle).DeltaRotate = 0;
			}
			// This random value is drawn whether or not the Frame flag is set. When the flag is
			// set, FrameSpeed is chosen to reach the target frame; otherwise a fresh emitter frame
			// speed is picked.
			num4 = 1 - (random.NextFloat() * 2);
			if ((updateFlags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (local2.Frame + (local2.FrameVariance * num4) - (*particle).Frame) * num;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * num4);
			}
			return true;
		}
	}
}
