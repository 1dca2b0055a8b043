/*
 * Simulates one particle layer each frame over a raw byte buffer of fixed-size particle records.
 * It also keeps a birth layer whose emitter contexts are written from the particles by index, so
 * each live particle can feed emission in that layer. Update first advances every live particle
 * through its keyframe segments, drops those that run past their last keyframe, and copies each
 * survivor's position, velocity, color and size into its birth-layer context. It then spawns
 * particles from this layer's own emitter contexts, first as pending bursts and then one per fixed
 * time interval, and adds a birth-layer context for each. NextKeyFrame sets per-second deltas that
 * reach the next keyframe's values at its start time, and ProcessLifeTime reports when that time
 * has passed.
 */
using Evtero.Utils;
using System;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1064551917 : LayerUpdater
	{
		/// <summary>
		/// Gets a value representing the size of the particle.
		/// </summary>
		public override unsafe int ParticleSize
		{
			// Byte size of one particle record; Update reads ParticlesData as a packed array of
			// records of this size.
			get { return sizeof(Particle7585864); }
		}

		/// <summary>
		/// Initializes a specified particle.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle7585864* particle, float delta)
		{
			Vector2D rand = default, direction;
			Emitter emitter = layer.Emitter;
			float variance;

			// Each variance draw maps a NextFloat value r to 1 - 2r, so r in [0,1] gives a factor
			// in [-1,1] around the base value; e.g. LifeTime 2, LifeTimeVariance 0.5 and r 0.25
			// give 2 + 0.5 * 0.5 = 2.25.
			variance = 1f - random.NextFloat() * 2f;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;
			Vector2D emit = default;
			// EmitPosition is moved from the context's current position back toward its previous
			// one by delta; e.g. Position (10,0), PrevPosition (0,0), delta 0.25 give (7.5,0), and
			// delta 0 gives the current position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emit);
			Vector2D.Multiply(in emit, delta, out emit);
			Vector2D.Add(in emitterContext.Position, in emit, out (*particle).EmitPosition);
			// The emitter function's output is an offset, not yet a unit vector; position variance
			// and the emitter position relative to origin are added, and the transformed result
			// becomes Position, the offset from EmitPosition.
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out direction);
			rand.X = random.NextFloat();
			direction.X += (rand.X * 2f - 1f) * emitter.PositionVariance.X;
			direction.X += emitter.EmitterPosition.X - origin.X;
			rand.Y = random.NextFloat();
			direction.Y += (rand.Y * 2f - 1f) * emitter.PositionVariance.Y;
			direction.Y += emitter.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = transform.A * direction.X + transform.B * direction.Y;
			(*particle).Position.Y = transform.C * direction.X + transform.D * direction.Y;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			// DirectionOrigin is added only after Position is set, so it changes the launch
			// direction but not the start offset; the zero check skips normalizing a zero vector,
			// leaving a zero direction and only inherited speed.
			direction.X += emitter.DirectionOrigin.X;
			direction.Y += emitter.DirectionOrigin.Y;
			if (direction.X != 0f || direction.Y != 0f)
			{
				Vector2D.Normalize(in direction, out direction);
			}
			(*particle).Direction.X = transform.A * direction.X + transform.B * direction.Y;
			(*particle).Direction.Y = transform.C * direction.X + transform.D * direction.Y;
			// Scaling the unit direction by speed turns Direction into a velocity, which
			// StepParticle integrates and the speed inheritance below adds to.
			variance = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + emitter.SpeedVariance * variance;
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Each color channel blends keyframe 0 with the context color by ColorInheritance,
			// then adds variance; e.g. keyframe R 1, context R 0, inheritance 0.25 and variance 0
			// give 0.75.
			variance = 1f - random.NextFloat() * 2f;
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance)
				+ emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * variance;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance)
				+ emitterContext.Color.G * emitter.ColorInheritance;
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * variance;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance)
				+ emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * variance;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance)
				+ emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * variance;
			// Size follows the same blend; RenderSize starts equal to Size because turbulence
			// changes only RenderSize, inside StepParticle.
			variance = 1f - random.NextFloat() * 2f;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * variance;
			(*particle).RenderSizeX = (*particle).SizeX;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).SizeY = layer.KeyFrames[0].Size.Y;
			(*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			(*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;
			(*particle).RenderSizeY = (*particle).SizeY;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;
			variance = 1f - random.NextFloat() * 2f;
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		/// <summary>
		/// Performs update.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			Particle7585864* particle, particleEnd;
			Layer birthLayer;
			float timeInSeconds, timeInSeconds_R;
			PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
			EmitterContext[] emitterContexts;
			uint maximum;
			float countInSeconds;

			// frameTime is taken in milliseconds; the reciprocal is used to turn a spawn's age
			// into the delta fraction InitParticle interpolates with.
			timeInSeconds = frameTime * .001f;
			timeInSeconds_R = 1f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			// Pinning keeps the particle pointer valid for the whole update; slots 0 to
			// ParticlesCount - 1 hold live particles and the rest are free space.
			fixed (byte* buffer = layer.ParticlesData)
			{
				particle = (Particle7585864*)buffer;
				birthLayer = layer.BirthLayer;

				(*context).ElapsedTime = layer.ElapsedTime;

				// Gravity and wind are combined with scale once per update and stored in the
				// shared context that every StepParticle call reads.
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

				// Evolutes all particles
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// True means the particle has not yet reached its target keyframe's start
					// time, so it is moved by the full frame.
					if (ProcessLifeTime(&particle[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, context, &particle[i], timeInSeconds);
					}
					else
					{
						// Moves to the next key frame
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[i]))
						{
							// Dies
							birthLayer.RemoveEmitter(i);

							// Removal copies the last particle into slot i, so the order of
							// particles is not kept.
							layer.ParticlesCount--;
							particle[i] = particle[layer.ParticlesCount];
						}
						else
						{
							// Subtracting the frame time cancels the addition ProcessLifeTime
							// made, because the slot is processed again with the same frame time.
							particle[i].ElapsedTime -= timeInSeconds;
						}

						// Slot i is rerun so a moved-in particle, or one that just changed
						// keyframe, is handled this frame.
						i--; continue;
					}

					// Context i is written from particle i, so adding and removing birth contexts
					// must keep the same order as the particles.
					ref EmitterContext emitter = ref birthLayer.EmitterContexts[i];

					// Keeping the previous position lets spawns in the birth layer be spread along
					// this frame's movement.
					emitter.PrevPosition = emitter.Position;
					emitter.Position = particle[i].RenderPosition;
					emitter.Direction = particle[i].Direction;
					emitter.Color.R = particle[i].ColorR;
					emitter.Color.G = particle[i].ColorG;
					emitter.Color.B = particle[i].ColorB;
					emitter.Color.A = particle[i].ColorA;
					emitter.Size.X = particle[i].RenderSizeX;
					emitter.Size.Y = particle[i].RenderSizeY;
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				// Spawns a new particle
				emitterContexts = layer.EmitterContexts;
				// The cast to uint makes a negative ParticleLimit huge, so the cap then falls back
				// to Capacity.
				maximum = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (maximum > layer.Capacity) { maximum = layer.Capacity; }
				// Pending bursts come first; each context spawns until its EmitParticleCount
				// reaches zero or the cap is hit, and the rest stays pending for a later frame.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitter = ref emitterContexts[i];

					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < maximum)
					{
						InitParticle(random, layer, ref emitter, origin, transform, &particle[layer.ParticlesCount], 0f);
						// This sets the deltas toward keyframe 1; its result is not checked here,
						// and the particle is checked against its lifetime on the next update.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

						ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();
						birthEmitter.Position = particle[layer.ParticlesCount].RenderPosition;
						// Equal positions give a birth-layer spawn in the next frame no spread
						// along a path.
						birthEmitter.PrevPosition = birthEmitter.Position;
						birthEmitter.Direction = particle[layer.ParticlesCount].Direction;
						birthEmitter.Color.R = particle[layer.ParticlesCount].ColorR;
						birthEmitter.Color.G = particle[layer.ParticlesCount].ColorG;
						birthEmitter.Color.B = particle[layer.ParticlesCount].ColorB;
						birthEmitter.Color.A = particle[layer.ParticlesCount].ColorA;
						birthEmitter.Size.X = particle[layer.ParticlesCount].RenderSizeX;
						birthEmitter.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
						birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						birthEmitter.EmitCount = 0f;
						birthEmitter.LifeTime = particle[layer.ParticlesCount].LifeTime;
						// A failed roll sets float.MinValue, which adding frame times cannot bring
						// up to zero, so that context never emits over time.
						birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

						layer.ParticlesCount++;
						emitter.EmitParticleCount--;
					}
				}

				// Spawns a new particle
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is used as the seconds between spawns, not a count per second: one
				// particle per whole interval in the accumulator.
				countInSeconds = emitterEnvironment.EmissionRate;
				if (countInSeconds > 0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitter = ref emitterContexts[i];
						
						float elapsedTime = emitter.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;
						// A Duration of -1 means the context emits for as long as it exists.
						if (emitterEnvironment.Duration == -1f || elapsedTime <= emitterEnvironment.Duration)
						{
							float timeOffset;
							// The emit window is a share of the context's LifeTime, which comes
							// from its parent particle; when the window is skipped, EmitCount
							// keeps its old value.
							if (emitterEnvironment.StartEmitTimePercent != 0f || emitterEnvironment.EndEmitTimePercent != 1f)
							{
								float startEmitTime = emitterEnvironment.StartEmitTimePercent * emitter.LifeTime;
								float endEmitTime = emitterEnvironment.EndEmitTimePercent * emitter.LifeTime;
								if (emitter.ElapsedTime < startEmitTime || emitter.ElapsedTime > endEmitTime) { continue; }
							}

							// Example: interval 0.1, EmitCount 0.05 and frame 0.2 give 0.25, so
							// spawns happen at offsets 0.15 and 0.05 and 0.05 is carried over.
							timeOffset = emitter.EmitCount + timeInSeconds;
							while (timeOffset >= countInSeconds && layer.ParticlesCount < maximum)
							{
								timeOffset -= countInSeconds;

								// The offset left after a spawn is that particle's age, so with
								// offset 0.15 and frame 0.2 it starts 75% of the way back toward
								// the previous position.
								InitParticle(random, layer, ref emitter, origin, transform, &particle[layer.ParticlesCount], timeOffset * timeInSeconds_R);
								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

								// Determines if must live yet
								bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, timeOffset);
								// A spawn older than its first segment is moved through later
								// keyframes; if it runs out of keyframes, ParticlesCount is not
								// raised and the slot is reused.
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext birthEmitter = ref birthLayer.AddEmitter();
									// PrevPosition is taken before the particle is aged and
									// Position after, so birth-layer spawns spread over the
									// distance it covered.
									birthEmitter.PrevPosition = particle[layer.ParticlesCount].RenderPosition;
									StepParticle(layer.PhysicsEnvironment, context, &particle[layer.ParticlesCount], timeOffset);
									birthEmitter.Position = particle[layer.ParticlesCount].RenderPosition;
									birthEmitter.Direction = particle[layer.ParticlesCount].Direction;
									birthEmitter.Color.R = particle[layer.ParticlesCount].ColorR;
									birthEmitter.Color.G = particle[layer.ParticlesCount].ColorG;
									birthEmitter.Color.B = particle[layer.ParticlesCount].ColorB;
									birthEmitter.Color.A = particle[layer.ParticlesCount].ColorA;
									birthEmitter.Size.X = particle[layer.ParticlesCount].RenderSizeX;
									birthEmitter.Size.Y = particle[layer.ParticlesCount].RenderSizeY;
									birthEmitter.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
									// The next frame adds its own time, so with equal frame times
									// the child's accumulator starts at this particle's age; e.g.
									// 0.15 - 0.2 = -0.05, then +0.2 = 0.15.
									birthEmitter.EmitCount = timeOffset - timeInSeconds;
									birthEmitter.LifeTime = particle[layer.ParticlesCount].LifeTime;
									birthEmitter.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0f : float.MinValue;

									layer.ParticlesCount++;
								}
							}

							// When the cap stops spawning, the modulo keeps less than one
							// interval; e.g. 0.35 with interval 0.1 becomes about 0.05, so no
							// backlog builds up.
							if (timeOffset >= countInSeconds) { timeOffset %= countInSeconds; }
							emitter.EmitCount = timeOffset;
						}
					}
				}
			}
		}

		/// <summary>
		/// Processes life time.
		/// </summary>
		/// <returns>True if good for living, otherwise false.</returns>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			(*particle).ElapsedTime += timeInSeconds;
			// KeyFrameIndex points at the target keyframe after NextKeyFrame; e.g. LifeTime 2 and
			// StartTimePercent 0.5 keep the particle in its segment while ElapsedTime is under 1.
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}

		/// <summary>
		/// Transforms the physics parameters.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
			Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
		}

		/// <summary>
		/// Steps the particle.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle7585864* particle, float timeInSeconds)
		{
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			(*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
			(*particle).RenderSizeY = (*particle).SizeY;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

			// Color, size and frame above change linearly by the deltas set in NextKeyFrame;
			// below, acceleration adds radial, tangential, gravity, magnetic and air terms.
			Vector2D acceleration = Vector2D.Zero, gravity, air;
			float blendAlpha;
			Vector2D.Normalize((*particle).Position, out Vector2D normal);
			if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
			{
				// The tangent is the unit offset turned a quarter turn, so TangentialAccel curves
				// the path around EmitPosition while RadialAccel pushes along the offset.
				Vector2D tangent = new Vector2D(normal.Y, -normal.X);
				normal.X *= (*particle).RadialAccel;
				normal.Y *= (*particle).RadialAccel;
				tangent.X *= (*particle).TangentialAccel;
				tangent.Y *= (*particle).TangentialAccel;
				acceleration.X = normal.X + tangent.X;
				acceleration.Y = normal.Y + tangent.Y;
			}
			acceleration.X += (*context).Gravity.X;
			acceleration.Y += (*context).Gravity.Y;
			// The magnetic pull grows with distance from the particle's absolute position,
			// EmitPosition plus Position, to MagneticPoint.
			gravity.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
			gravity.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;
			Vector2D.Add(acceleration, gravity, out acceleration);
			// Air resistance acts against the current velocity.
			air.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
			air.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;
			// Velocity is updated before position and the new velocity moves the particle; wind
			// shifts position without changing velocity.
			Vector2D.Add(acceleration, air, out acceleration);
			(*particle).Direction.X += acceleration.X * timeInSeconds;
			(*particle).Direction.Y += acceleration.Y * timeInSeconds;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			// blendAlpha grows with the particle's age; e.g. age 1 of LifeTime 2 with multiplier
			// 0.5 gives 0.25 toward BlendPosition.
			blendAlpha = (*particle).ElapsedTime / (*particle).LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendAlpha, out (*particle).RenderPosition);

			// The map is sampled at the render position, moved by TurbulenceEvolution times the
			// layer's elapsed time, then truncated to int and made non-negative.
			int xx = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
			int yy = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);
			xx = xx < 0 ? -xx : xx;
			yy = yy < 0 ? -yy : yy;
			// The map repeats with every odd tile mirrored so tile edges match; e.g. Width 4 and
			// xx 5 give tile 1 and xm 1, mirrored to 2.
			int xi = xx / physicsEnvironment.TurbulenceMapImageSize.Width;
			int yi = yy / physicsEnvironment.TurbulenceMapImageSize.Height;
			int xm = xx - xi * physicsEnvironment.TurbulenceMapImageSize.Width;
			int ym = yy - yi * physicsEnvironment.TurbulenceMapImageSize.Height;
			xm += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (xm << 1)) * (xi & 1);
			ym += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (ym << 1)) * (yi & 1);

			// Turbulence fades in over TurbulenceFadeInTime seconds of particle age and stays at
			// full strength after that.
			float turbulenceFadeInAlpha = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbulenceFadeInAlpha > 1f) { turbulenceFadeInAlpha = 1f; }
			byte* values = (byte*)(IntPtr)physicsEnvironment.TurbulenceMapImage;
			Vector2D c;
			// The map is read as one byte per sample, Width bytes per row; X comes from row ym and
			// Y from the vertically mirrored row.
			c.X = (values + xm)[ym * physicsEnvironment.TurbulenceMapImageSize.Width];
			c.Y = (values + xm)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - ym) * physicsEnvironment.TurbulenceMapImageSize.Width];
			// Bytes 0 to 255 map to -1 to 1, with 127.5 as zero.
			Vector2D.Multiply(c, 1f / 127.5f, out c);
			Vector2D.Subtract(c, 1f, out c);
			Vector2D.Multiply(c, physicsEnvironment.TurbulenceAffectPosition * turbulenceFadeInAlpha, out Vector2D p);
			Vector2D.Add((*particle).RenderPosition, p, out (*particle).RenderPosition);
			float turbulenceSize = physicsEnvironment.TurbulenceAffectSize * turbulenceFadeInAlpha;
			(*particle).RenderSizeX += c.X * turbulenceSize;
			// Turbulence can push a render size below zero, so it is clamped at zero.
			if ((*particle).RenderSizeX < 0f) { (*particle).RenderSizeX = 0f; }
			(*particle).RenderSizeY += c.Y * turbulenceSize;
			if ((*particle).RenderSizeY < 0f) { (*particle).RenderSizeY = 0f; }
		}

		/// <summary>
		/// Jumps to the next keyframe.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle7585864* particle)
		{
			// At the last keyframe the particle dies unless Loopback is set and it has a lifetime,
			// in which case it restarts at keyframe 0 with its age reset.
			if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0f) { return false; }
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0f;
			}

			// The flags of the keyframe being left decide which properties move during the segment
			// toward the next keyframe.
			ref KeyFrame2 currentFrame = ref keyframes[(*particle).KeyFrameIndex];
			ParticlesFlags flags = currentFrame.UpdateFlags;
			(*particle).KeyFrameIndex++;

			ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];
			// This is one over the seconds left until the next keyframe; e.g. LifeTime 2, next
			// start 0.5 and ElapsedTime 0.4 leave 0.6, so ColorR from 0.2 toward 1 changes by
			// about 1.333 per second.
			float floatLifeTime = 1f / (nextFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
			float variance;
			float x;
			// Each flagged property takes one random draw and a delta that reaches the next
			// keyframe's value with variance; unflagged properties get a zero delta and keep their
			// value.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				x = nextFrame.Color.R;
				(*particle).DeltaColorR = (x + nextFrame.ColorVariance.R * variance - (*particle).ColorR) * floatLifeTime;
			}
			else
			{
				(*particle).DeltaColorR = 0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				float y = nextFrame.Color.G;
				(*particle).DeltaColorG = (y + nextFrame.ColorVariance.G * variance - (*particle).ColorG) * floatLifeTime;
			}
			else
			{
				(*particle).DeltaColorG = 0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				float z = nextFrame.Color.B;
				(*particle).DeltaColorB = (z + nextFrame.ColorVariance.B * variance - (*particle).ColorB) * floatLifeTime;
			}
			else
			{
				(*particle).DeltaColorB = 0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				float w = nextFrame.Color.A;
				(*particle).DeltaColorA = (w + nextFrame.ColorVariance.A * variance - (*particle).ColorA) * floatLifeTime;
			}
			else
			{
				(*particle).DeltaColorA = 0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				(*particle).DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * variance - (*particle).SizeX)
				  * floatLifeTime;
			}
			else
			{
				(*particle).DeltaSizeX = 0f;
			}
			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				variance = 1f - random.NextFloat() * 2f;
				(*particle).DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * variance - (*particle).SizeY)
				  * floatLifeTime;
			}
			else
			{
				(*particle).DeltaSizeY = 0f;
			}

			// This draw happens whether or not Frame is flagged, so the number of draws per call
			// depends on the color and size flags only.
			variance = 1f - random.NextFloat() * 2f;
			// With Frame flagged, FrameSpeed is set to reach the next keyframe's frame; without
			// it, a random speed is drawn from the emitter.
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * variance - (*particle).Frame)
				  * floatLifeTime;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			}

			return true;
		}
	}
}
