using System;
using System.Runtime.CompilerServices;

using Evtero.Utils;


namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Provides particle simulation logic.
	/// </summary>
	public class LayerUpdater2138293758 : LayerUpdater
	{
		public override unsafe int ParticleSize => sizeof(Particle7585864);

		/// <summary>
		/// Initializes the particle.
		/// </summary>
		/// <param name="random">Random number generator</param>
		/// <param name="layer">Layer</param>
		/// <param name="emitterContext">Emitter context</param>
		/// <param name="origin">Scene origin</param>
		/// <param name="transform">Scene transform</param>
		/// <param name="particle">Pointer to the particle</param>
		/// <param name="delta">The difference in time since last update in milliseconds</param>
		protected unsafe void InitParticle(XorshiftRandom random, 
			Layer layer, 
			ref EmitterContext emitterContext,
			in Vector2D origin,
			in Matrix2D transform,
			Particle7585864* particle,
			float delta)
		{
			Vector2D r;

			ref Emitter emitter = ref layer.Emitter;

			// rn is uniform in [-1, 1], so each variance spreads a value symmetrically around its
			// base.
			float rn = 1.0f - random.NextFloat() * 2;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rn;

			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;

			Vector2D prevDelta;
			// EmitPosition is interpolated from Position back toward PrevPosition by delta, which
			// is a fraction of the frame. A delta of 0 means the current position.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out prevDelta);
			Vector2D.Multiply(in prevDelta, delta, out prevDelta);
			Vector2D.Add(in emitterContext.Position, in  prevDelta, out (*particle).EmitPosition);

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out Vector2D mp);

			r.X = random.NextFloat();
			mp.X += (r.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			// The emitter offset is taken relative to the scene origin before the transform is
			// applied. Translation comes only through EmitPosition.
			mp.X += emitter.EmitterPosition.X - origin.X;

			r.Y = random.NextFloat();
			mp.Y += (r.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			mp.Y += emitter.EmitterPosition.Y - origin.Y;

			(*particle).Position.X = transform.A * mp.X + transform.B * mp.Y;
			(*particle).Position.Y = transform.C * mp.X + transform.D * mp.Y;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			rn = 1.0f - random.NextFloat() * 2;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rn), out float ma, out float sa);

			(*particle).Direction.X = transform.A * ma + transform.B * sa;
			(*particle).Direction.Y = transform.C * ma + transform.D * sa;

			rn = 1.0f - random.NextFloat() * 2;
			float rs = emitter.Speed + emitter.SpeedVariance * rn;

			(*particle).Direction.X *= rs;
			(*particle).Direction.Y *= rs;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rn;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rn;
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// Inheritance blends keyframe 0 with the emitter's values: 0 keeps the keyframe value
			// and 1 takes the emitter's. Variance is added after the blend.
			rn = 1.0f - random.NextFloat() * 2;
			(*particle).ColorR = layer.KeyFrames[0].Color.R;
			(*particle).ColorR = (*particle).ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += layer.KeyFrames[0].ColorVariance.R * rn;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).ColorG = layer.KeyFrames[0].Color.G;
			(*particle).ColorG = (*particle).ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			(*particle).ColorG += layer.KeyFrames[0].ColorVariance.G * rn;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).ColorB = layer.KeyFrames[0].Color.B;
			(*particle).ColorB = (*particle).ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += layer.KeyFrames[0].ColorVariance.B * rn;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).ColorA = layer.KeyFrames[0].Color.A;
			(*particle).ColorA = (*particle).ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += layer.KeyFrames[0].ColorVariance.A * rn;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).SizeX = layer.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += layer.KeyFrames[0].SizeVariance.X * rn;
			(*particle).RenderSizeX = (*particle).SizeX;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).SizeY = layer.KeyFrames[0].Size.Y;
			(*particle).SizeY = (*particle).SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			(*particle).SizeY += layer.KeyFrames[0].SizeVariance.Y * rn;
			(*particle).RenderSizeY = (*particle).SizeY;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * rn;

			rn = 1.0f - random.NextFloat() * 2;
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rn;
		}

		/// <summary>
		/// Simulates layer particles. Updates positions of alive particles and 
		/// emitters. Create new particles if it is time to emit.
		/// </summary>
		/// <param name="layer">Skeleton's layer</param>
		/// <param name="random">Random number generator</param>
		/// <param name="origin">Skeleton's origin</param>
		/// <param name="transform">Skeleton's transform</param>
		/// <param name="scale">Skeleton's scale</param>
		/// <param name="frameTime">Time from the last update in milliseconds</param>
		public override unsafe void Update(Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			in Vector2D scale, 
			float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			// A frameTime of zero makes this infinite. It is only used to scale the sub-frame
			// offsets below.
			float deltaTimeInv = 1.0f / timeInSeconds;

			// Main
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ptrStart = layer.ParticlesData)
			{
				Particle7585864* ptr = (Particle7585864*)ptrStart;

				Layer deathLayer = layer.DeathLayer;

				PhysicsEnvironmentContext* physicsEnvironmentContext = stackalloc PhysicsEnvironmentContext[1];
				physicsEnvironmentContext->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment,
					scale, 
					physicsEnvironmentContext);

				// Update and remove dead particles.
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// Alive?
					if (ProcessLifeTime(&ptr[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, 
							physicsEnvironmentContext,
							&ptr[i],
							timeInSeconds);
					}
					else
					{
						// Start a new life
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[i]))
						{
							// Spawn the particle to the death layer as a new emitter

							ref EmitterContext emitterContext = ref deathLayer.AddEmitter();

							emitterContext.Position = ptr[i].RenderPosition;
							// PrevPosition is set equal to Position, so the interpolation in
							// InitParticle adds no offset for this emitter.
							emitterContext.PrevPosition = emitterContext.Position;
							emitterContext.Direction = ptr[i].Direction;

							emitterContext.Color.R = ptr[i].ColorR;
							emitterContext.Color.G = ptr[i].ColorG;
							emitterContext.Color.B = ptr[i].ColorB;
							emitterContext.Color.A = ptr[i].ColorA;

							emitterContext.Size.X = ptr[i].RenderSizeX;
							emitterContext.Size.Y = ptr[i].RenderSizeY;

							emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							emitterContext.EmitCount = 0;
							emitterContext.LifeTime = ptr[i].LifeTime;
							// This roll decides once whether the new emitter takes part. On a
							// miss, float.MinValue keeps ElapsedTime below zero, so the rate
							// loop skips it and it never emits by rate. Adding seconds to
							// float.MinValue leaves it unchanged.
							emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ?
								0f : float.MinValue;

							// Remove the particle (swap it with the last one)
							layer.ParticlesCount--;
							ptr[i] = ptr[layer.ParticlesCount];
						}
						else
						{
							ptr[i].ElapsedTime -= timeInSeconds;
						}

						// Test the swapped particle
						i--;
					}
				}
				// Prepare runs once per frame, before any Emit call made by InitParticle.
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				// Update emitters
				EmitterContext[] emitterContexts = layer.EmitterContexts;

				// The limit is capped by the layer's capacity, which keeps writes at
				// ptr[ParticlesCount] inside ParticlesData.
				uint particlesLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particlesLimit > layer.Capacity)
					particlesLimit = layer.Capacity;

				for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
				{
					ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];

					// Emit an initial particle count first
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particlesLimit)
					{
						InitParticle(random,
							layer,
							ref emitterContext,
							origin,
							transform,
							&ptr[layer.ParticlesCount],
							0f);

						// The initial burst is emitted at the emitter's current position with no
						// sub-frame offset. NextKeyFrame then sets the deltas toward keyframe 1.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]);
						layer.ParticlesCount++;

						emitterContext.EmitParticleCount--;
					}
				}

				// Emit particles
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				float emissionRate = emitterEnvironment.EmissionRate;

				if (emissionRate > 0f)
				{
					for (int emitterIndex = 0; emitterIndex < layer.EmittersCount; emitterIndex++)
					{
						ref EmitterContext emitterContext = ref emitterContexts[emitterIndex];
						float elapsedTime = (emitterContext.ElapsedTime += timeInSeconds);
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0) continue;

						// A Duration of -1 means the emitter has no time limit.
						if (emitterEnvironment.Duration != -1
							&& elapsedTime > emitterEnvironment.Duration)
						{
							// Emitter time is out
							continue;
						}

						// The window check only runs when it is not the full 0..1 span, and it is
						// scaled by the emitter's own lifetime, which is inherited from the
						// particle that died.
						if (emitterEnvironment.StartEmitTimePercent != 0.0f ||
							emitterEnvironment.EndEmitTimePercent != 1.0f)
						{
							// Test emitter time
							float startTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float endTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startTime ||
								emitterContext.ElapsedTime > endTime)
							{
								continue;
							}
						}

						// EmitCount accumulates seconds, and EmissionRate acts as seconds per
						// particle. With a rate of 0.1 and 0.25 s carried, two particles are
						// emitted and 0.05 s remains.
						float emitCount = emitterContext.EmitCount + timeInSeconds;

						while (emitCount >= emissionRate && layer.ParticlesCount < particlesLimit)
						{
							emitCount -= emissionRate;
							InitParticle(random,
								layer,
								ref emitterContext,
								origin,
								transform,
								&ptr[layer.ParticlesCount],
								emitCount * deltaTimeInv);

							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]);

							// The new particle is aged by its leftover time. If that time passes a
							// keyframe, the particle moves on to its next keyframe as a live
							// particle does, and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, emitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &ptr[layer.ParticlesCount]))
								kept = ProcessLifeTime(&ptr[layer.ParticlesCount], layer.KeyFrames, 0);
							if (!kept)
							{
								continue;
							}

							StepParticle(layer.PhysicsEnvironment, 
								physicsEnvironmentContext, 
								&ptr[layer.ParticlesCount], 
								emitCount);
							layer.ParticlesCount++;
						}

						// This drops any backlog the particle limit prevented from spawning, so a
						// full layer does not emit a burst later.
						if (emitCount >= emissionRate)
						{
							emitCount %= emissionRate;
						}

						emitterContext.EmitCount = emitCount;
					}
				}
			}
		}

		/// <summary>
		/// Simulates particle's lifetime.
		/// </summary>
		/// <param name="particle">Pointer to the particle</param>
		/// <param name="keyFrames">Array of the particle's keyframes</param>
		/// <param name="timeInSeconds">The difference in time since last update</param>
		protected unsafe bool ProcessLifeTime(Particle7585864* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// Update particle's time
			(*particle).ElapsedTime += timeInSeconds;

			// Is it time to end this key frame?
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}

		/// <summary>
		/// Transforms physics parameters into the form using during the update simulation.
		/// </summary>
		/// <param name="environment">Physics parameters of the skeleton</param>
		/// <param name="scale">Skeleton's scale</param>
		/// <param name="context">Pointer to the context</param>
		protected unsafe void TransformPhysicsParameters(
			in PhysicsEnvironment environment, 
			in Vector2D scale, 
			PhysicsEnvironmentContext* context)
		{
			// Apply scene scale
			Vector2D.Multiply(scale, environment.Gravity, out (*context).Gravity);
			Vector2D.Multiply(scale, environment.Wind, out (*context).Wind);
		}

		/// <summary>
		/// Simulates a particle during one game tick.
		/// </summary>
		/// <param name="physicsEnvironment">Physics parameters of the skeleton</param>
		/// <param name="context">Physics core context</param>
		/// <param name="particle">Particle data</param>
		/// <param name="timeInSeconds">Seconds from the last update</param>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
				PhysicsEnvironmentContext* context,
				Particle7585864* particle,
				float timeInSeconds)
		{
			Vector2D acceleration = Vector2D.Zero;
			// Update particle's color
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;

			// Update particle's size
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;

			(*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
			(*particle).RenderSizeY = (*particle).SizeY;

			// Update particle's frame
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;

			// Physics update
			if ((*particle).Position.X != 0f || (*particle).Position.Y != 0f)
			{
				// Radial acceleration points along the offset from the emit point, and tangential
				// acceleration is perpendicular to it. Both are skipped at the origin, where the
				// offset has no direction.
				Vector2D.Normalize((*particle).Position, out Vector2D normalDeltaR);

				Vector2D tan = new Vector2D(normalDeltaR.Y, -normalDeltaR.X);
				normalDeltaR.X *= (*particle).RadialAccel;
				normalDeltaR.Y *= (*particle).RadialAccel;

				tan.X *= (*particle).TangentialAccel;
				tan.Y *= (*particle).TangentialAccel;

				acceleration.X = normalDeltaR.X + tan.X;
				acceleration.Y = normalDeltaR.Y + tan.Y;
			}

			acceleration.X += (*context).Gravity.X;
			acceleration.Y += (*context).Gravity.Y;

			// Magnet attraction
			Vector2D mag;
			// The pull grows linearly with the distance from the magnetic point, measured in
			// emit-relative coordinates.
			mag.X = (physicsEnvironment.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * physicsEnvironment.MagneticForce;
			mag.Y = (physicsEnvironment.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(in acceleration, in mag, out acceleration);

			// Air resistance
			Vector2D air;
			// Drag is proportional to velocity and opposes it.
			air.X = -(*particle).Direction.X * physicsEnvironment.AirResistance;
			air.Y = -(*particle).Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(in acceleration, in air, out acceleration);

			(*particle).Direction.X += acceleration.X * timeInSeconds;
			(*particle).Direction.Y += acceleration.Y * timeInSeconds;

			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;

			// Apply wind
			(*particle).Position.X += (*context).Wind.X * timeInSeconds;
			(*particle).Position.Y += (*context).Wind.Y * timeInSeconds;

			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;

			// Position blend
			float blendFactor = ((*particle).ElapsedTime / (*particle).LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
			// Blending toward BlendPosition grows with life fraction times the multiplier. This
			// happens before the Bezier offset is added.
			Vector2D.Mix((*particle).RenderPosition, physicsEnvironment.BlendPosition, blendFactor, out (*particle).RenderPosition);

			// The Bezier curve adds an offset over life, with t going from 0 to 1 as the particle
			// ages.
			float bezierT = (*particle).ElapsedTime / (*particle).LifeTime;
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint,
				physicsEnvironment.CPoint1,
				physicsEnvironment.CPoint2,
				physicsEnvironment.EndPoint,
				bezierT,
				out Vector2D bezierResult);

			Vector2D.Add((*particle).RenderPosition, bezierResult, out (*particle).RenderPosition);

			// Turbulence
			int x = (int)((*particle).RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * (*context).ElapsedTime);
			int y = (int)((*particle).RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * (*context).ElapsedTime);

			// Mirror coordinates
			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;

			// Get mirror map coordinates
			// (k + 1) % 2 -- virtually k * 2
			// (k + 2) % 2 -- virtually k * 2 + 1
			int sx = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			int sy = y / physicsEnvironment.TurbulenceMapImageSize.Height;

			int mapX = x - sx * physicsEnvironment.TurbulenceMapImageSize.Width;
			int mapY = y - sy * physicsEnvironment.TurbulenceMapImageSize.Height;

			// Odd tiles are mirrored so the map repeats without seams: mapX becomes Width - 1 -
			// mapX when sx is odd. With Width 64 and x 70, sx is 1 and mapX is 6, which becomes
			// 57. Adjacent tiles therefore meet at equal texels.
			mapX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (mapX << 1)) * (sx & 1);
			mapY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (mapY << 1)) * (sy & 1);

			// Turbulence ramps in linearly from zero over TurbulenceFadeInTime seconds and then
			// holds at full strength. Halfway through the fade-in it acts at 0.5.
			float turbStartFade = (*particle).ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbStartFade > 1.0f)
			{
				turbStartFade = 1.0f;
			}

			byte* posData = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D turbulenceResult;
			turbulenceResult.X = *(posData + (mapY * physicsEnvironment.TurbulenceMapImageSize.Width + mapX));
			// The Y sample uses the same column with the row flipped vertically, so a single byte
			// map gives two different values per point.
			turbulenceResult.Y = *(posData + ((physicsEnvironment.TurbulenceMapImageSize.Height - 1 - mapY) * physicsEnvironment.TurbulenceMapImageSize.Width + mapX));

			// Bytes 0..255 are scaled to 0..1 and then centred to -0.5..0.5, so turbulence pushes
			// both ways. A byte of 255 gives about +0.5 and 0 gives -0.5.
			Vector2D.Multiply(turbulenceResult, 1.0f / 255, out turbulenceResult);
			Vector2D.Subtract(turbulenceResult, 0.5f, out turbulenceResult);
			Vector2D.Multiply(turbulenceResult, physicsEnvironment.TurbulenceAffectPosition * turbStartFade, out Vector2D turbulenceResultOffset);

			Vector2D.Add((*particle).RenderPosition, turbulenceResultOffset, out (*particle).RenderPosition);

			float turbulenceAffecSizeStart = physicsEnvironment.TurbulenceAffectSize * turbStartFade;

			(*particle).RenderSizeX += turbulenceResult.X * turbulenceAffecSizeStart;
			// Turbulence can push the size below zero, so the render size is clamped at zero. The
			// simulated SizeX itself is left unchanged.
			if ((*particle).RenderSizeX < 0.0f)
			{
				(*particle).RenderSizeX = 0.0f;
			}

			(*particle).RenderSizeY += turbulenceResult.Y * turbulenceAffecSizeStart;
			if ((*particle).RenderSizeY < 0.0f)
			{
				(*particle).RenderSizeY = 0.0f;
			}
		}

		/// <summary>
		/// Shifts particle's state to the next keyframe.
		/// </summary>
		/// <param name="random">Random numbers generator</param>
		/// <param name="emitter">Emitter parameters</param>
		/// <param name="keyframes">Array of the particle's keyframes</param>
		/// <param name="particle">Particle</param>
		protected unsafe bool NextKeyFrame(XorshiftRandom random,
			in Emitter emitter,
			KeyFrame2[] keyframes,
			Particle7585864* particle)
		{
			// Is it last keyframe
			if ((*particle).KeyFrameIndex >= keyframes.Length - 1)
			{
				// On the last keyframe a non-looping particle, or one with no lifetime, ends here
				// and the caller moves it to the death layer. A looping particle restarts its
				// timeline and keeps its lifetime.
				if (!emitter.Loopback || keyframes.Length < 2 || (*particle).LifeTime <= 0.0f)
				{
					return false;
				}

				// Reset particle's state like it's a new particle
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0.0f;
			}

			ref KeyFrame2 frame = ref keyframes[(*particle).KeyFrameIndex];
			ParticlesFlags flags = frame.UpdateFlags;

			float rn;

			((*particle).KeyFrameIndex)++;
			ref KeyFrame2 nextFrame = ref keyframes[(*particle).KeyFrameIndex];

			// This is the reciprocal of the time left until the next keyframe starts, so each
			// delta below reaches its target exactly at that boundary. With LifeTime 2,
			// StartTimePercent 0.5 and ElapsedTime 0.2, the interval is 0.8 s and invTime is 1.25.
			float invTime = 1.0f / (nextFrame.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2;
				float color = nextFrame.Color.R;

				(*particle).DeltaColorR = (color + nextFrame.ColorVariance.R * rn - (*particle).ColorR) * invTime;
			}
			else
			{
				(*particle).DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2;
				float color = nextFrame.Color.G;

				(*particle).DeltaColorG = (color + nextFrame.ColorVariance.G * rn - (*particle).ColorG) * invTime;
			}
			else
			{
				(*particle).DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2;
				float color = nextFrame.Color.B;

				(*particle).DeltaColorB = (color + nextFrame.ColorVariance.B * rn - (*particle).ColorB) * invTime;
			}
			else
			{
				(*particle).DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2;
				float color = nextFrame.Color.A;

				(*particle).DeltaColorA = (color + nextFrame.ColorVariance.A * rn - (*particle).ColorA) * invTime;
			}
			else
			{
				(*particle).DeltaColorA = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2;

				(*particle).DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * rn - (*particle).SizeX) * invTime;
			}
			else
			{
				(*particle).DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2;

				(*particle).DeltaSizeY = (nextFrame.Size.Y + nextFrame.SizeVariance.Y * rn - (*particle).SizeY) * invTime;
			}
			else
			{
				(*particle).DeltaSizeY = 0.0f;
			}

			// The random draw happens even when the Frame flag is clear, so the number of draws
			// from the generator is the same on both branches.
			rn = 1.0f - random.NextFloat() * 2;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				(*particle).FrameSpeed = (nextFrame.Frame + nextFrame.FrameVariance * rn - (*particle).Frame) * invTime;
			}
			else
			{
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rn;
			}

			return true;
		}
	}
}
