/*
 * Runs one particle layer whose particles also act as moving emitters for the layer's birth layer,
 * keeping the two in step each frame. Update first ages every live particle with ProcessLifeTime,
 * then either moves it with StepParticle or passes it to NextKeyFrame, which sets per-second
 * deltas toward the next keyframe or ends the particle. After each pass it copies the particle's
 * position, velocity, color and size into the birth layer's emitter context of the same index, so
 * particles and those contexts must stay in the same order. It then creates new particles from
 * this layer's own emitter contexts, first as pending bursts and then at a fixed time interval.
 * Each new particle goes through InitParticle and then NextKeyFrame, and gets a matching context
 * in the birth layer.
 */
using Evtero.Particles;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Particle records are stored as raw bytes in the layer's ParticlesData and read through
	/// Particle5488712 pointers, so every helper here takes a pointer into the buffer that Update
	/// pins.
	/// </summary>
	public class LayerUpdater1045677549 : LayerUpdater
	{
		#region Propeties
		/// <summary>
		/// Gets the particle memory size in bytes.
		/// </summary>
		/// <returns>
		/// Value of sizeof(Particle).
		/// </returns>
		public override unsafe int ParticleSize => sizeof(Particle5488712);
		#endregion

		#region Protected methods
		/// <summary>
		/// Initializes particle.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle5488712* particle, float delta)
		{
			Vector2D position = new Vector2D();
			Vector2D position2;

			ref Emitter emitter = ref layer.Emitter;

			// a maps a random draw to a symmetric factor, so a draw of 0.25 gives 0.5 and 0.75
			// gives -0.5, and each variance spreads both above and below its base; reordering
			// these draws changes which value each property gets for a given seed.
			float a = 1.0f - random.NextFloat() * 2.0f;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * a;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			// The emit point is pulled back from the current position toward the previous one by
			// delta, the fraction of the frame since birth: with delta 0.25 it starts a quarter of
			// the way back along last frame's move, so particles emitted during one frame spread
			// along the path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out Vector2D absMove);
			Vector2D.Multiply(in absMove, delta, out absMove);

			Vector2D.Add(in emitterContext.Position, in absMove, out particle->EmitPosition);

			// position2 begins as the emitter function's offset, gains a random spread of up to
			// PositionVariance each way and is shifted by EmitterPosition minus origin, all before
			// the transform.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position2);
			position.X = random.NextFloat();
			position2.X += (position.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position2.X += emitter.EmitterPosition.X - origin.X;
			position.Y = random.NextFloat();
			position2.Y += (position.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position2.Y += emitter.EmitterPosition.Y - origin.Y;
			// The 2x2 transform (A, B; C, D) maps the offset into Position, which stays relative
			// to EmitPosition; RenderPosition is their absolute sum.
			particle->Position.X = transform.A * position2.X + transform.B * position2.Y;
			particle->Position.Y = transform.C * position2.X + transform.D * position2.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			position2.X += emitter.DirectionOrigin.X;
			position2.Y += emitter.DirectionOrigin.Y;

			// The zero check avoids normalising a zero vector. DirectionOrigin is added, so an
			// emit point at minus DirectionOrigin gets no direction; only inherited speed moves it.
			if (position2.X != 0.0f || position2.Y != 0.0f)
			{
				Vector2D.Normalize(in position2, out position2);
			}

			// The direction is normalised before the transform, so a transform that scales also
			// scales the resulting speed.
			particle->Direction.X = transform.A * position2.X + transform.B * position2.Y;
			particle->Direction.Y = transform.C * position2.X + transform.D * position2.Y;

			a = 1.0f - random.NextFloat() * 2.0f;
			// For example Speed 100, SpeedVariance 20 and a = -0.5 give a speed of 90.
			float speed = emitter.Speed + emitter.SpeedVariance * a;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			a = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * a;

			a = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * a;

			// Inherited velocity is added after the speed scaling, so SpeedInheritance 0.5 adds
			// half the context's direction regardless of Speed.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			a = 1.0f - random.NextFloat() * 2.0f;
			// Each channel blends keyframe 0's color with the context's color by ColorInheritance,
			// then adds variance: R 1.0, context R 0.2 and inheritance 0.5 give 0.6 before
			// variance.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * a;

			a = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * a;

			a = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * a;

			a = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * a;

			a = 1.0f - random.NextFloat() * 2.0f;
			// Only the X size is tracked; RenderSizeX starts equal to SizeX and StepParticle keeps
			// them equal.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * a;
			particle->RenderSizeX = particle->SizeX;

			a = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * a;

			a = 1.0f - random.NextFloat() * 2.0f;
			// This FrameSpeed is replaced whenever the NextKeyFrame call that follows InitParticle
			// advances a keyframe.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * a;
		}

		/// <summary>
		/// Updates particles in a given layer.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is in milliseconds: 16 gives sec 0.016 and div 62.5, and div turns a
			// leftover time into the frame fraction InitParticle expects.
			float sec = frameTime * 0.001f;
			float div = 1.0f / sec;
			layer.ElapsedTime += sec;

			fixed (byte* d = layer.ParticlesData)
			{
				Particle5488712* particle = (Particle5488712*)d;
				Layer bl = layer.BirthLayer;

				// One physics context serves every particle this frame, so gravity and wind are
				// scaled once rather than per particle.
				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment, in scale, physicsEnvironmentContext);

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					if (ProcessLifeTime(&particle[i], layer.KeyFrames, sec))
					{
						StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particle[i], sec);
					}
					else
					{
						// The particle has reached its target keyframe; NextKeyFrame either sets
						// deltas toward the following one or reports that the particle is
						// finished.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[i]))
						{
							// A finished particle is removed by moving the last particle into slot
							// i, and the birth layer's context at i is removed with it.
							bl.RemoveEmitter(i);

							layer.ParticlesCount--;
							particle[i] = particle[layer.ParticlesCount];
						}
						else
						{
							// Taking sec back off lets the retry add it again against the new
							// keyframe, so a particle can pass several keyframes in one frame
							// without being aged twice.
							particle[i].ElapsedTime -= sec;
						}
						// Slot i is revisited because it now holds either the same particle on its
						// new keyframe or the former last particle, not yet processed this frame.
						i--;
						continue;
					}

					ref EmitterContext emitter = ref bl.EmitterContexts[i];
					// PrevPosition keeps last frame's position so the birth layer can place its
					// own new particles along this particle's move.
					emitter.PrevPosition = emitter.Position;
					emitter.Position.X = particle[i].RenderPosition.X;
					emitter.Position.Y = particle[i].RenderPosition.Y;
					emitter.Direction.X = particle[i].Direction.X;
					emitter.Direction.Y = particle[i].Direction.Y;
					emitter.Color.R = particle[i].ColorR;
					emitter.Color.G = particle[i].ColorG;
					emitter.Color.B = particle[i].ColorB;
					emitter.Color.A = particle[i].ColorA;
					emitter.Size.X = particle[i].RenderSizeX;
				}

				// Prepare runs once before any InitParticle call uses the emitter function this
				// frame.
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The limit is clamped to Capacity so writes to particle[ParticlesCount] stay
				// below it; a negative ParticleLimit wraps to a large uint and ends up at
				// Capacity.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;

				for (var i = 0; i < layer.EmittersCount; i++)
				{
					// Pending bursts are emitted at the context's current position with delta 0
					// and are neither aged nor stepped this frame.
					while (emitterContexts[i].EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, layer, ref emitterContexts[i], in origin, in transform, &particle[layer.ParticlesCount], 0.0f);

						// The result is ignored here, so a burst particle is counted even when it
						// has no following keyframe.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);

						ref EmitterContext emitter = ref bl.AddEmitter();
						emitter.Position.X = particle[layer.ParticlesCount].RenderPosition.X;
						emitter.Position.Y = particle[layer.ParticlesCount].RenderPosition.Y;
						emitter.PrevPosition.X = emitter.Position.X;
						emitter.PrevPosition.Y = emitter.Position.Y;
						emitter.Direction.X = particle[layer.ParticlesCount].Direction.X;
						emitter.Direction.Y = particle[layer.ParticlesCount].Direction.Y;
						emitter.Color.R = particle[layer.ParticlesCount].ColorR;
						emitter.Color.G = particle[layer.ParticlesCount].ColorG;
						emitter.Color.B = particle[layer.ParticlesCount].ColorB;
						emitter.Color.A = particle[layer.ParticlesCount].ColorA;
						emitter.Size.X = particle[layer.ParticlesCount].RenderSizeX;
						emitter.EmitParticleCount = bl.EmitterEnvironment.InitialParticleCount;
						emitter.EmitCount = 0.0f;
						// The probability roll happens once per context: float.MinValue stays
						// negative after any frame time is added, so a failed context keeps
						// failing the duration check below.
						emitter.ElapsedTime = random.NextFloat() <= bl.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
						// LifeTime is copied so the start and end emit-time percentages are
						// measured against this particle's own lifetime.
						emitter.LifeTime = particle[layer.ParticlesCount].LifeTime;

						layer.ParticlesCount++;
						emitterContexts[i].EmitParticleCount--;
					}
				}

				ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
				// EmissionRate is an interval in seconds between emissions: with 0.01, a carried
				// EmitCount of 0.004 and sec 0.016, timeToEmitDelta is 0.02, so two particles are
				// born with leftovers 0.01 and 0.0.
				float emitRate = environment.EmissionRate;
				if (emitRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext ec = ref emitterContexts[i];

						float duration = ec.ElapsedTime += sec;
						// A context that failed its probability roll never emits over time.
						if (duration < 0) continue;
						// A Duration of -1 lets the context emit for as long as it lives.
						if (environment.Duration == -1.0f || duration <= environment.Duration)
						{
							if (environment.StartEmitTimePercent != 0.0f || environment.EndEmitTimePercent != 1.0f)
							{
								float t1 = environment.StartEmitTimePercent * ec.LifeTime;
								float t2 = environment.EndEmitTimePercent * ec.LifeTime;
								// Outside the window the context skips without updating EmitCount,
								// so that time does not build up for later.
								if (ec.ElapsedTime < t1 || ec.ElapsedTime > t2)
								{
									continue;
								}
							}

							float timeToEmitDelta = ec.EmitCount + sec;
							while (timeToEmitDelta >= emitRate && layer.ParticlesCount < particleLimit)
							{
								timeToEmitDelta -= emitRate;

								// The leftover after one interval is how long ago in this frame
								// the particle was born; times div it is the fraction InitParticle
								// uses to pull the emit point back.
								InitParticle(random, layer, ref ec, in origin, in transform, &particle[layer.ParticlesCount], timeToEmitDelta * div);

								NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]);
								// The new particle is aged by the leftover time. If that time
								// passes a keyframe, the particle moves on to its next keyframe as
								// a live particle does, and it is not counted only when
								// NextKeyFrame ends it.
								bool kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, timeToEmitDelta);
								while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particle[layer.ParticlesCount]))
									kept = ProcessLifeTime(&particle[layer.ParticlesCount], layer.KeyFrames, 0);
								if (kept)
								{
									ref EmitterContext emitter = ref bl.AddEmitter();
									// PrevPosition is the birth position before the leftover step,
									// so the new context's first move covers only the particle's
									// partial frame.
									emitter.PrevPosition = particle[layer.ParticlesCount].RenderPosition;

									StepParticle(in layer.PhysicsEnvironment, physicsEnvironmentContext, &particle[layer.ParticlesCount], timeToEmitDelta);

									emitter.Position.X = particle[layer.ParticlesCount].RenderPosition.X;
									emitter.Position.Y = particle[layer.ParticlesCount].RenderPosition.Y;
									emitter.Direction.X = particle[layer.ParticlesCount].Direction.X;
									emitter.Direction.Y = particle[layer.ParticlesCount].Direction.Y;
									emitter.Color.R = particle[layer.ParticlesCount].ColorR;
									emitter.Color.G = particle[layer.ParticlesCount].ColorG;
									emitter.Color.B = particle[layer.ParticlesCount].ColorB;
									emitter.Color.A = particle[layer.ParticlesCount].ColorA;
									emitter.Size.X = particle[layer.ParticlesCount].RenderSizeX;
									emitter.EmitParticleCount = bl.EmitterEnvironment.InitialParticleCount;
									// Starting the accumulator at leftover minus sec means that
									// adding one frame of sec, as the emission loop does, gives
									// back exactly the leftover.
									emitter.EmitCount = timeToEmitDelta - sec;
									emitter.ElapsedTime = random.NextFloat() <= bl.EmitterEnvironment.EmitProbability ? 0.0f : float.MinValue;
									emitter.LifeTime = particle[layer.ParticlesCount].LifeTime;

									layer.ParticlesCount++;
								}
							}
							// If the particle limit stopped the loop, the backlog is wrapped to
							// under one interval: 0.035 with an interval of 0.01 becomes 0.005.
							if (timeToEmitDelta >= emitRate)
							{
								timeToEmitDelta %= emitRate;
							}
							ec.EmitCount = timeToEmitDelta;
						}
					}
				}
			}
		}

		/// <summary>
		/// Check whether particle life time expired.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle5488712* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// KeyFrameIndex names the keyframe being approached, so this is true until the age
			// reaches that keyframe's start: StartTimePercent 0.5 with LifeTime 2 gives 1 second;
			// passing 0 tests without ageing.
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Transforms physics parameters.
		/// </summary>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// The scaled values go into the per-frame context, leaving the environment's own
			// gravity and wind unchanged.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Steps particle. 
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle5488712* particle, float timeInSeconds)
		{
			// Color and size change linearly by the deltas NextKeyFrame computed, and the frame
			// index advances by FrameSpeed.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Vector2D acceleration = Vector2D.Zero;

			// Radial and tangential accelerations need the direction from the emit point, so they
			// are skipped while Position is zero, where there is none.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D norm;
				Vector2D.Normalize(in particle->Position, out norm);

				// Rotating the unit offset a quarter turn gives the tangent: (1, 0) becomes (0,
				// -1).
				Vector2D radial = new Vector2D(norm.Y, -norm.X);

				norm.X *= particle->RadialAccel;
				norm.Y *= particle->RadialAccel;

				radial.X *= particle->TangentialAccel;
				radial.Y *= particle->TangentialAccel;

				acceleration.X = norm.X + radial.X;
				acceleration.Y = norm.Y + radial.Y;
			}

			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			Vector2D magneticForce;
			// The magnetic pull acts like a spring toward MagneticPoint, proportional to the
			// distance from the unblended absolute position.
			magneticForce.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticForce.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in acceleration, in magneticForce, out acceleration);

			Vector2D airResistanceForce;
			airResistanceForce.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistanceForce.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in acceleration, in airResistanceForce, out acceleration);

			// Velocity is updated before position, so the move uses the new velocity; wind then
			// shifts the position directly without entering the velocity.
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The blend factor grows with age: age 1 of LifeTime 2 with multiplier 0.5 gives 0.25;
			// only RenderPosition is blended, so it never accumulates into Position.
			float mix = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, mix, out particle->RenderPosition);
		}

		/// <summary>
		/// Moves particle to next keyframe.
		/// </summary>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle5488712* particle)
		{
			// At the last keyframe the particle dies unless Loopback is set and it has a lifetime;
			// with Loopback it restarts from keyframe 0 with its age reset.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			ref KeyFrame2 k1 = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which properties change during the
			// segment up to the next keyframe.
			ParticlesFlags flags = k1.UpdateFlags;
			particle->KeyFrameIndex++;

			ref KeyFrame2 k2 = ref keyframes[particle->KeyFrameIndex];

			// invDuration is one over the time left until the next keyframe starts, so each delta
			// reaches its randomised target exactly then: ColorA 1.0 heading to 0 with 0.5 s left
			// gives DeltaColorA -2 per second.
			float invDuration = 1.0f / (k2.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			float lv;

			// A property without its flag gets a zero delta and holds its value for the segment.
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				lv = 1.0f - random.NextFloat() * 2.0f;
				float bv = k2.Color.R;
				particle->DeltaColorR = (bv + k2.ColorVariance.R * lv - particle->ColorR) * invDuration;
			}
			else particle->DeltaColorR = 0.0f;

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				lv = 1.0f - random.NextFloat() * 2.0f;
				float bv = k2.Color.G;
				particle->DeltaColorG = (bv + k2.ColorVariance.G * lv - particle->ColorG) * invDuration;
			}
			else particle->DeltaColorG = 0.0f;

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				lv = 1.0f - random.NextFloat() * 2.0f;
				float bv = k2.Color.B;
				particle->DeltaColorB = (bv + k2.ColorVariance.B * lv - particle->ColorB) * invDuration;
			}
			else particle->DeltaColorB = 0.0f;

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				lv = 1.0f - random.NextFloat() * 2.0f;
				float bv = k2.Color.A;
				particle->DeltaColorA = (bv + k2.ColorVariance.A * lv - particle->ColorA) * invDuration;
			}
			else particle->DeltaColorA = 0.0f;

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				lv = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (k2.Size.X + k2.SizeVariance.X * lv - particle->SizeX) * invDuration;
			}
			else particle->DeltaSizeX = 0.0f;

			lv = 1.0f - random.NextFloat() * 2.0f;

			// lv is drawn before this branch and used by both paths; without the Frame flag
			// FrameSpeed is rerolled from the emitter's base and variance instead of aiming at the
			// next keyframe's frame.
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (k2.Frame + k2.FrameVariance * lv - particle->Frame) * invDuration;
			}
			else particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * lv;

			return true;
		}
		#endregion
	}
}
