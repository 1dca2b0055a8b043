/*
 * Advances one particle layer by a frame and spawns its new particles, working directly on a
 * pinned byte buffer read as Particle7585864 records. Update first ages each live particle.
 * ProcessLifeTime adds the frame time and reports whether the current keyframe segment is still
 * running, StepParticle moves and animates the particle, and NextKeyFrame either sets per-second
 * deltas toward the next keyframe or ends the particle. Each live particle copies its state into
 * the birth layer's emitter context at the same index, and each ended particle seeds a new context
 * in the death layer. New particles come from a burst count and a timed rate for each of this
 * layer's emitter contexts; each is built by InitParticle and then NextKeyFrame, so its deltas are
 * set before its first step.
 */
namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Holds no state of its own; every value it reads or writes comes from the Layer, Emitter and
	/// EmitterContext arguments of each call.
	/// </summary>
	public class LayerUpdater1064552447 : LayerUpdater
	{
		/// <inheritdoc />
		public override unsafe int ParticleSize => sizeof(Particle7585864);

		/// <summary>
		/// Initializes the particle.
		/// </summary>
		/// <param name="random">Random values generator.</param>
		/// <param name="emitter">Emitter description of this emitter context.</param>
		/// <param name="emitterContext">Emitter context.</param>
		/// <param name="origin">Origin point of 2D transformation.</param>
		/// <param name="transform">2D transformation.</param>
		/// <param name="particle">Particle to be initialized.</param>
		/// <param name="delta">Position emit delta value.</param>
		protected unsafe void InitParticle(Utils.XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Evtero.Vector2D origin, in Evtero.Matrix2D transform, Particle7585864* particle, float delta)
		{
			Evtero.Vector2D vector;
			float randomValue;
			// If NextFloat yields values in [0,1), this maps them to (-1,1], so each varied value
			// is its base plus or minus up to its variance. The same pattern repeats for every
			// randomized field below.
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValue;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
			Evtero.Vector2D dp = default(Evtero.Vector2D);
			// Places the particle between this frame's and the previous frame's emitter positions:
			// delta 0 gives Position and delta 1 gives PrevPosition. For example, with Position
			// (10,0), PrevPosition (0,0) and delta 0.25, EmitPosition is (7.5,0).
			Evtero.Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out dp);
			Evtero.Vector2D.Multiply(in dp, delta, out dp);
			Evtero.Vector2D.Add(in emitterContext.Position, in dp, out particle->EmitPosition);
			// The emitter's shape function supplies the local spawn offset, and position variance
			// and the emitter offset from origin are added to it.
			emitter.Function.Function(random, emitter, out vector);
			Evtero.Vector2D randomValue1 = default(Evtero.Vector2D);
			randomValue1.X = random.NextFloat();
			vector.X += (randomValue1.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			vector.X += emitter.EmitterPosition.X - origin.X;
			randomValue1.Y = random.NextFloat();
			vector.Y += (randomValue1.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			vector.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform is applied, so the local offset is rotated and
			// scaled but not translated. Translation comes entirely from EmitPosition.
			particle->Position.X = transform.A * vector.X + transform.B * vector.Y;
			particle->Position.Y = transform.C * vector.X + transform.D * vector.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			float offsetSine, offsetCos;
			// Builds a unit vector at the varied angle in degrees, which the transform then maps
			// like the position offset.
			Utils.MathHelper.CosSin(Utils.MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randomValue), out offsetCos, out offsetSine);
			particle->Direction.X = transform.A * offsetCos + transform.B * offsetSine;
			particle->Direction.Y = transform.C * offsetCos + transform.D * offsetSine;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			float randomValue2 = emitter.Speed + emitter.SpeedVariance * randomValue;
			particle->Direction.X *= randomValue2;
			particle->Direction.Y *= randomValue2;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValue;
			// The emitter's own velocity is added after the speed scaling and is not passed
			// through the transform.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			// Blends keyframe 0's color with the emitter context's color by ColorInheritance. For
			// example, R 1.0 with context R 0.2 and inheritance 0.25 gives 0.8, and variance is
			// then added.
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * randomValue;
			// The render sizes start equal to the logical sizes; only StepParticle's turbulence
			// makes them differ later.
			particle->RenderSizeX = particle->SizeX;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * randomValue;
			particle->RenderSizeY = particle->SizeY;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * randomValue;
			randomValue = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValue;
		}
		
		/// <inheritdoc />
		public override unsafe void Update(Layer layer, Utils.XorshiftRandom random, in Evtero.Vector2D origin, in Evtero.Matrix2D transform, float frameTime)
		{
			// frameTime is in milliseconds. A zero frameTime makes deltaModifier infinite, and
			// that value feeds the emission interpolation further down.
			float timeInSeconds = frameTime * 0.001f;
			float deltaModifier = 1.0f / timeInSeconds;
			// Pinning keeps the particle pointer valid for the whole update, including the writes
			// of newly spawned records.
			fixed (byte* particlesData = layer.ParticlesData)
			{
				Particle7585864* particles = (Particle7585864*)particlesData;

				// The birth layer keeps one emitter context per live particle at the same index,
				// and the death layer gets a new context whenever a particle ends.
				Layer birthLayer = layer.BirthLayer;
				Layer deathLayer = layer.DeathLayer;

				Emitter emitter = layer.Emitter;
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// The loop bound is re-read on every pass, because the swap removal below
					// shrinks ParticlesCount while iterating.
					if (ProcessLifeTime(&particles[i], emitter.KeyFrames, timeInSeconds))
					{
						StepParticle(emitter, &particles[i], timeInSeconds);
					}
					else
					{
						// The particle has reached its next keyframe's start time. NextKeyFrame
						// either advances it or reports that its life is over.
						if (!NextKeyFrame(random, emitter, &particles[i]))
						{
							birthLayer.RemoveEmitter(i);

							// The death layer's new context starts at the particle's final state,
							// with PrevPosition equal to Position, so its first emissions do not
							// interpolate along a path.
							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
							emitterContext.Position = particles[i].RenderPosition;
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = particles[i].Direction;
							emitterContext.Color.R = particles[i].ColorR;
							emitterContext.Color.G = particles[i].ColorG;
							emitterContext.Color.B = particles[i].ColorB;
							emitterContext.Color.A = particles[i].ColorA;
							emitterContext.Size.X = particles[i].SizeX;
							emitterContext.Size.Y = particles[i].SizeY;
							emitterContext.EmitParticleCount = deathLayer.Emitter.InitialParticleCount;
							emitterContext.EmitCount = 0.0f;
							emitterContext.LifeTime = particles[i].LifeTime;
							// If the probability roll fails, float.MinValue keeps ElapsedTime far
							// below any non-negative emit window start, so that context never
							// emits by rate. Its burst count still applies.
							emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

							// Swap removal: the last particle is moved into slot i, and particle
							// order is not kept.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Takes back the time ProcessLifeTime added, because the same particle
							// is processed again at this index. After a loop-back, for example,
							// ElapsedTime goes from 0 to -t and returns to 0 on the retry.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						// Repeats index i, either for the particle moved in from the end or for
						// the same particle checked against its new keyframe. A particle can cross
						// several keyframes in one frame this way before it is stepped.
						i--;
						continue;
					}

					// The index still matches the birth layer's context for this particle.
					// PrevPosition keeps the old position so that child emitters can interpolate
					// along this frame's motion.
					ref EmitterContext parentEmitterContext = ref birthLayer.EmitterContexts[i];
					parentEmitterContext.PrevPosition = parentEmitterContext.Position;
					parentEmitterContext.Position = particles[i].RenderPosition;
					parentEmitterContext.Direction = particles[i].Direction;
					parentEmitterContext.Color.R = particles[i].ColorR;
					parentEmitterContext.Color.G = particles[i].ColorG;
					parentEmitterContext.Color.B = particles[i].ColorB;
					parentEmitterContext.Color.A = particles[i].ColorA;
					parentEmitterContext.Size.X = particles[i].SizeX;
					parentEmitterContext.Size.Y = particles[i].SizeY;
				}

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The uint cast makes a negative limit very large, so it is then clamped to
				// Capacity. In every case, writes at index ParticlesCount stay below Capacity.
				uint particleLimit = (uint)emitter.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					// Burst emission: each context spawns its pending InitialParticleCount at its
					// current position, with delta 0, until the count is used up or the layer is
					// full.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], 0.0f);
						// The return value is not used here. The call is made so that
						// KeyFrameIndex points at keyframe 1 and the deltas toward it are set.
						NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);
						ref EmitterContext parentEmitterContext = ref birthLayer.AddEmitter();
						parentEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
						parentEmitterContext.PrevPosition = parentEmitterContext.Position;
						parentEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
						parentEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
						parentEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
						parentEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
						parentEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
						parentEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
						parentEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
						parentEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
						parentEmitterContext.EmitCount = 0.0f;
						parentEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
						parentEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

						layer.ParticlesCount++;
						emitterContext.EmitParticleCount--;
					}
				}

				// EmissionRate acts as the interval in seconds between particles. EmitCount stores
				// the unspent time carried over between frames.
				float emissionRate = emitter.EmissionRate;
				if (emissionRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A Duration of -1 means no time limit. Otherwise the context emits by
						// rate only while its ElapsedTime is at most Duration.
						if (emitter.Duration == -1.0f || elapsedTime <= emitter.Duration)
						{
							// The emit window is a fraction of the context's lifetime. For
							// example, lifetime 2 with percentages 0.1 and 0.5 allows emission
							// while ElapsedTime is in [0.2, 1.0).
							float start = emitter.StartEmitTimePercent * emitterContext.LifeTime;
							float end = emitter.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime >= start && emitterContext.ElapsedTime < end)
							{
								float emitCount = emitterContext.EmitCount + timeInSeconds;
								// Example: rate 0.01, frame 0.035 s and carry 0 give spawns at
								// leftovers 0.025, 0.015 and 0.005, with 0.005 kept for the next
								// frame. A larger leftover means an earlier spawn, so its delta
								// places it closer to the previous position.
								while (emitCount >= emissionRate && layer.ParticlesCount < particleLimit)
								{
									emitCount -= emissionRate;
									InitParticle(random, emitter, ref emitterContext, in origin, in transform, &particles[layer.ParticlesCount], emitCount * deltaModifier);
									NextKeyFrame(random, emitter, &particles[layer.ParticlesCount]);

									// Advances the new particle by the time it has existed in this
									// frame. If that time already passes its first keyframe
									// boundary, ParticlesCount is not raised, and the next spawn
									// overwrites the slot.
									if (ProcessLifeTime(&particles[layer.ParticlesCount], emitter.KeyFrames, emitCount))
									{
										ref EmitterContext parentEmitterContext = ref birthLayer.AddEmitter();
										// PrevPosition is taken before the partial step and
										// Position after it, so the child context spans only this
										// particle's own movement.
										parentEmitterContext.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

										StepParticle(emitter, &particles[layer.ParticlesCount], emitCount);

										parentEmitterContext.Position = particles[layer.ParticlesCount].RenderPosition;
										parentEmitterContext.Direction = particles[layer.ParticlesCount].Direction;
										parentEmitterContext.Color.R = particles[layer.ParticlesCount].ColorR;
										parentEmitterContext.Color.G = particles[layer.ParticlesCount].ColorG;
										parentEmitterContext.Color.B = particles[layer.ParticlesCount].ColorB;
										parentEmitterContext.Color.A = particles[layer.ParticlesCount].ColorA;
										parentEmitterContext.Size.X = particles[layer.ParticlesCount].SizeX;
										parentEmitterContext.Size.Y = particles[layer.ParticlesCount].SizeY;
										parentEmitterContext.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
										parentEmitterContext.EmitCount = emitCount - timeInSeconds;
										parentEmitterContext.LifeTime = particles[layer.ParticlesCount].LifeTime;
										parentEmitterContext.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0.0f : float.MinValue;

										layer.ParticlesCount++;
									}
								}
								// When the particle limit stops the loop, the backlog is cut to
								// less than one interval. For example, 0.047 with rate 0.01
								// becomes 0.007.
								if (emitCount >= emissionRate)
								{
									emitCount %= emissionRate;
								}
								emitterContext.EmitCount = emitCount;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Processes the life time.
		/// </summary>
		/// <param name="particle">Particle for which life time is processing.</param>
		/// <param name="keyFrames">Key frames.</param>
		/// <param name="timeInSeconds">Animation updating delta time, in seconds.</param>
		/// <returns>True if need proccess particle steps.</returns>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			// KeyFrameIndex points at the keyframe being approached, so this is true until that
			// keyframe's start time. For example, lifetime 2 s and a start of 0.5 give 1.0 s.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// Perform particle stepping.
		/// </summary>
		/// <param name="description">Particle behavior description.</param>
		/// <param name="particle">Particle to step.</param>
		/// <param name="timeInSeconds">Animation updating delta time, in seconds.</param>
		protected unsafe void StepParticle(Emitter description, Particle7585864* particle, float timeInSeconds)
		{
			// Color, size and frame change linearly, using the per-second deltas set by
			// NextKeyFrame.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			Evtero.Vector2D acceleration = Evtero.Vector2D.Zero;
			// Radial and tangential acceleration are measured from the emit point. They are
			// skipped when the offset is zero, because a zero vector has no direction to
			// normalize.
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Evtero.Vector2D radialAccel = default(Evtero.Vector2D), tangentialAccel;
				Evtero.Vector2D.Normalize(in particle->Position, out radialAccel);
				// This vector is the radial unit vector rotated a quarter turn.
				tangentialAccel = new Evtero.Vector2D(radialAccel.Y, -radialAccel.X);
				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;
				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;
				acceleration.X = radialAccel.X + tangentialAccel.X;
				acceleration.Y = radialAccel.Y + tangentialAccel.Y;
			}
			acceleration.X += description.Gravity.X;
			acceleration.Y += description.Gravity.Y;
			Evtero.Vector2D magneticAccel;
			// The magnetic pull grows with the distance from the particle's world position to
			// MagneticPoint.
			magneticAccel.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			magneticAccel.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Evtero.Vector2D.Add(in acceleration, in magneticAccel, out acceleration);

			Evtero.Vector2D airAccel;
			airAccel.X = -particle->Direction.X * description.AirResistance;
			airAccel.Y = -particle->Direction.Y * description.AirResistance;
			Evtero.Vector2D.Add(in acceleration, in airAccel, out acceleration);

			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			// The exponent is the step length in whole milliseconds, truncated. For example,
			// viscosity 0.99 over 16.7 ms uses 16, which gives about 0.851. A step shorter than 1
			// ms passes an exponent of 0.
			float dampening = Utils.MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000.0f));
			particle->Direction.X *= dampening;
			particle->Direction.Y *= dampening;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the particle but does not change Direction, so it has no lasting effect
			// on velocity.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


			Evtero.Vector2D randomValue;
			float time = particle->ElapsedTime / particle->LifeTime * description.BlendAlphaMultiplier;
			// Only RenderPosition is blended toward BlendPosition. Position stays unblended, so
			// the blend is recomputed from it on every step as the lifetime fraction grows.
			Evtero.Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, time, out particle->RenderPosition);

			randomValue.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			randomValue.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			// Turbulence applies only while the render position lies inside TurbulenceArea, with
			// both normalized coordinates in [0,1).
			if (randomValue.X >= 0.0f && randomValue.Y >= 0.0f && randomValue.X < 1.0f && randomValue.Y < 1.0f)
			{
				// The turbulence strength ramps up linearly over TurbulenceFadeInTime seconds of
				// the particle's age and is capped at full strength.
				float fadeIn = particle->ElapsedTime / description.TurbulenceFadeInTime;
				if (fadeIn > 1.0f)
				{
					fadeIn = 1.0f;
				}

				byte* data = (byte*)(System.IntPtr)description.TurbulenceMapImage;
				// Reads 8-bit samples from a row-major map whose row stride is its Width. The
				// second sample uses the two normalized coordinates in exchanged roles.
				float distX = data[(int)(randomValue.X * description.TurbulenceMapImageSize.Width) + ((int)(randomValue.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width)];
				float distY = data[(int)(randomValue.Y * description.TurbulenceMapImageSize.Width) + ((int)(randomValue.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width)];
				distX *= (1.0f / 255.0f);
				distY *= (1.0f / 255.0f);

				// Maps each byte from [0,255] onto [-1,1]. For example, 191 becomes about 0.749
				// and then about 0.498.
				randomValue.X = distX * 2.0f - 1.0f;
				randomValue.Y = distY * 2.0f - 1.0f;
				Evtero.Vector2D.Multiply(in randomValue, description.TurbulenceAffectPosition * fadeIn, out randomValue);
				Evtero.Vector2D.Add(in particle->RenderPosition, in randomValue, out particle->RenderPosition);

				float scale = description.TurbulenceAffectSize * fadeIn;
				distX = distX * 2.0f - 1.0f;
				distX *= scale;
				// Only the render sizes change and are clamped at zero, so turbulence never builds
				// up in SizeX or SizeY.
				particle->RenderSizeX += distX;
				if (particle->RenderSizeX < 0.0f)
				{
					particle->RenderSizeX = 0.0f;
				}

				distY = distY * 2.0f - 1.0f;
				distY *= scale;
				particle->RenderSizeY += distY;
				if (particle->RenderSizeY < 0.0f)
				{
					particle->RenderSizeY = 0.0f;
				}
			}
		}

		/// <summary>
		/// Goes to next key frame.
		/// </summary>
		/// <param name="random">Random numbers generator.</param>
		/// <param name="emitter">Emitter description.</param>
		/// <param name="particle">Particle.</param>
		/// <returns>True if had next frame.</returns>
		protected unsafe bool NextKeyFrame(Utils.XorshiftRandom random, Emitter emitter, Particle7585864* particle)
		{
			// At the last keyframe, loopback restarts the particle's keyframe timeline from zero.
			// Without loopback or with no lifetime, false is returned and the particle is left
			// unchanged.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			// frame is the keyframe being left. Its UpdateFlags choose which values animate toward
			// the next keyframe.
			ref KeyFrame2 frame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			ParticlesFlags updateFlags = frame.UpdateFlags;

			particle->KeyFrameIndex++;

			float deltaModifier, randomValue, newValue;
			float currentValue2;
			float currentValue3;
			float currentValue4;
			ref KeyFrame2 nextFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			// This is the reciprocal of the time remaining until the next keyframe starts. For
			// example, lifetime 2, a next start of 0.5 and elapsed 0 give 0.5 s, so the modifier
			// is 2.
			deltaModifier = 1.0f / ((nextFrame.StartTimePercent * particle->LifeTime) - particle->ElapsedTime);
			if ((updateFlags & ParticlesFlags.ColorR) == ParticlesFlags.ColorR)
			{
				randomValue = 1.0f - (random.NextFloat() * 2.0f);
				newValue = nextFrame.Color.R;
				// The delta brings the value to the target plus variance exactly at the next
				// keyframe. For example, R from 1.0 to 0.0 over 0.5 s gives -2 per second. When a
				// flag is clear, its delta is 0, which holds the value constant.
				particle->DeltaColorR = (newValue + (nextFrame.ColorVariance.R * randomValue) - particle->ColorR) * deltaModifier;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorG) == ParticlesFlags.ColorG)
			{
				randomValue = 1.0f - (random.NextFloat() * 2.0f);
				currentValue2 = nextFrame.Color.G;
				particle->DeltaColorG = (currentValue2 + (nextFrame.ColorVariance.G * randomValue) - particle->ColorG) * deltaModifier;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorB) == ParticlesFlags.ColorB)
			{
				randomValue = 1.0f - (random.NextFloat() * 2.0f);
				currentValue3 = nextFrame.Color.B;
				particle->DeltaColorB = (currentValue3 + (nextFrame.ColorVariance.B * randomValue) - particle->ColorB) * deltaModifier;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) == ParticlesFlags.ColorA)
			{
				randomValue = 1.0f - (random.NextFloat() * 2.0f);
				currentValue4 = nextFrame.Color.A;
				particle->DeltaColorA = (currentValue4 + (nextFrame.ColorVariance.A * randomValue) - particle->ColorA) * deltaModifier;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) == ParticlesFlags.SizeX)
			{
				randomValue = 1.0f - (random.NextFloat() * 2.0f);
				particle->DeltaSizeX = (nextFrame.Size.X + (nextFrame.SizeVariance.X * randomValue) - particle->SizeX) * deltaModifier;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeY) == ParticlesFlags.SizeY)
			{
				randomValue = 1.0f - (random.NextFloat() * 2.0f);
				particle->DeltaSizeY = (nextFrame.Size.Y + (nextFrame.SizeVariance.Y * randomValue) - particle->SizeY) * deltaModifier;
			}
			else
			{
				particle->DeltaSizeY = 0;
			}

			// This random value is drawn whether or not the Frame flag is set. Without the flag,
			// the frame runs at the emitter's base speed plus variance instead of heading for a
			// target frame.
			randomValue = 1.0f - (random.NextFloat() * 2.0f);
			if ((updateFlags & ParticlesFlags.Frame) == ParticlesFlags.Frame)
			{
				particle->FrameSpeed = (nextFrame.Frame + (nextFrame.FrameVariance * randomValue) - particle->Frame) * deltaModifier;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + (emitter.FrameSpeedVariance * randomValue);
			}

			return true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LayerUpdater1064552447"/> class.
		/// </summary>
		public LayerUpdater1064552447() : base()
		{
		}
	}
}
