/*
 * Runs one layer of a particle system each frame: it ages, animates and moves live particles,
 * removes dead ones, and spawns new ones from emitter contexts. Update is the driver and works in
 * a fixed order. First each live particle is aged with ProcessLifeTime, then either stepped with
 * StepParticle or moved on with NextKeyFrame, and its birth-layer context is refreshed. Next each
 * emitter context gets its initial burst, and then emission over time runs, with every new
 * particle built by InitParticle. Each particle at index i is paired with
 * birthLayer.EmitterContexts[i], so every kill calls RemoveEmitter and every birth calls
 * AddEmitter.
 */
using System.Runtime.CompilerServices;

using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// Particles live in layer.ParticlesData, a byte buffer that Update pins and reads as an array
	/// of Particle16236616. Slots from 0 up to layer.ParticlesCount are live, with no gaps.
	/// </summary>
	public unsafe class LayerUpdater2146944493 : LayerUpdater
	{
		/// <summary>
		/// Size in bytes of one particle record, the stride of the particle buffer.
		/// </summary>
		public override int ParticleSize => sizeof(Particle16236616);

		/// <summary>
		/// Builds a new particle from the emitter settings, keyframe 0 and its parent emitter
		/// context. Delta is the fraction of the frame since the particle's emission: 0 places it
		/// at the context's current position, and 1 places it at PrevPosition.
		/// </summary>
		protected void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle16236616* particle, float delta)
		{
			Vector2D position;

			ref var emitter = ref layer.Emitter;
			// Maps a random value r to 1 - 2r, giving a signed factor between -1 and 1 for
			// symmetric variance; for example LifeTime 2 with variance 0.5 gives 1.5 to 2.5.
			float ran = 1 - random.NextFloat() * 2;

			//  LifeTime
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * ran;
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;

			//  Position 
			Vector2D diff = Vector2D.Zero;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out diff);
			Vector2D.Multiply(in diff, delta, out diff);
			// Linear interpolation back toward the previous context position; with delta 0.25 the
			// particle starts a quarter of the way from Position to PrevPosition.
			Vector2D.Add(in emitterContext.Position, in diff, out particle->EmitPosition);

			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out position);

			//  x
			diff.X = random.NextFloat();
			position.X += (diff.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;

			//  y
			diff.Y = random.NextFloat();
			position.Y += (diff.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			// Position is an offset from EmitPosition, rotated and scaled by the 2x2 transform,
			// where A and B form the X row and C and D form the Y row.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//  Direction
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;

			// A zero vector is not normalised, so a particle spawned exactly there starts with
			// zero direction and only inherited speed.
			if (position.X != 0.0f || position.Y != 0.0f)
				Vector2D.Normalize(in position, out position);

			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;

			//  Speed
			ran = 1 - random.NextFloat() * 2;
			float speed = emitter.Speed + emitter.SpeedVariance * ran;

			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			//  RadialAccel
			ran = 1 - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * ran;

			//  TangentialAccel
			ran = 1 - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * ran;

			// Adds a share of the parent context's velocity, where 0 means none and 1 means all of
			// it.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			//  ColorMask
			int x = (int)(diff.X * (emitter.ColorMaskImageSize.Width - 1f));
			int y = (int)(diff.Y * (emitter.ColorMaskImageSize.Height - 1f));

			// The mask is read as 32-bit ARGB pixels in row-major order, Width pixels per row.
			uint* argb = (uint*)emitter.ColorMaskImage;
			argb += x + y * emitter.ColorMaskImageSize.Width;

			Color pixel;
			pixel.Argb = *argb;

			ColorF colorMask;
			colorMask.R = pixel.R / 255.0f;
			colorMask.G = pixel.G / 255.0f;
			colorMask.B = pixel.B / 255.0f;
			colorMask.A = pixel.A / 255.0f;

			//  Color
			ran = 1 - random.NextFloat() * 2;

			// Keyframe colour is tinted by the mask and then blended with the parent colour by
			// ColorInheritance. For example, colour 1, mask 0.5, inheritance 0.25 and parent 0.2
			// give 0.5*0.75 + 0.2*0.25 = 0.425, before variance is added.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// The mask is stored on the particle because NextKeyFrame multiplies every later
			// keyframe colour by it.
			particle->ColorMaskR = colorMask.R;
			particle->ColorR *= colorMask.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * ran;

			ran = 1 - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG *= colorMask.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * ran;

			ran = 1 - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB *= colorMask.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * ran;

			ran = 1 - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA *= colorMask.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * ran;

			//  Size
			ran = 1 - random.NextFloat() * 2;
			// Size blends keyframe and parent size the same way as colour, but with no mask;
			// RenderSize starts equal to it.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * ran;
			particle->RenderSizeX = particle->SizeX;

			ran = 1 - random.NextFloat() * 2;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * ran;
			particle->RenderSizeY = particle->SizeY;

			//  Rotate
			ran = 1 - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * ran;

			//  Frame
			ran = 1 - random.NextFloat() * 2;
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * ran;

			//  FrameSpeed
			ran = 1 - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * ran;
		}

		/// <summary>
		/// FrameTime is in milliseconds, and physics runs in seconds: 16 ms gives timeInSeconds
		/// 0.016 and delta 62.5, which is used to turn leftover seconds into a frame fraction.
		/// </summary>
		public override void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			float timeInSeconds = frameTime * 0.001f;
			float delta = 1.0f / timeInSeconds;

			layer.ElapsedTime += timeInSeconds;

			fixed (byte* ptr = layer.ParticlesData)
			{
				var _particles = (Particle16236616*)ptr;

				var birthLayer = layer.BirthLayer;
				// Per-frame physics values, meaning scaled gravity and wind plus layer time, live
				// in one stack struct shared by every StepParticle call this frame.
				PhysicsEnvironmentContext* environmentContext = stackalloc PhysicsEnvironmentContext[1];
				environmentContext->ElapsedTime = layer.ElapsedTime;

				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, environmentContext);

				//  Update Particles physics 
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// ProcessLifeTime adds this frame's time; true means the particle has not yet
					// reached its target keyframe and can be stepped normally.
					if (ProcessLifeTime(&_particles[i], layer.KeyFrames, timeInSeconds))
					{
						StepParticle(layer.PhysicsEnvironment, environmentContext, &_particles[i], timeInSeconds);
					}
					else
					{
						// When NextKeyFrame returns false the particle is removed by moving the
						// last live particle into slot i, which keeps the live range free of gaps.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[i]))
						{
							//  Kill particle
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							_particles[i] = _particles[layer.ParticlesCount];
						}
						else
						{
							// The particle moved on to a new keyframe. Time is taken back because
							// the retry below adds it again in ProcessLifeTime, so the particle is
							// not aged twice.
							_particles[i].ElapsedTime -= timeInSeconds;
						}
						//  Decrement forced by removing dead particle
						i--;
						continue;
					}

					ref var context = ref birthLayer.EmitterContexts[i];

					// The paired birth-layer context follows the particle, so child emission sees
					// its latest position, velocity, colour and size. Keeping the previous
					// position lets spawned particles be interpolated along the parent's path.
					context.PrevPosition = context.Position;
					context.Position = _particles[i].RenderPosition;
					context.Direction = _particles[i].Direction;
					context.Color.R = _particles[i].ColorR;
					context.Color.G = _particles[i].ColorG;
					context.Color.B = _particles[i].ColorB;
					context.Color.A = _particles[i].ColorA;
					context.Size.X = _particles[i].RenderSizeX;
					context.Size.Y = _particles[i].RenderSizeY;
				}

				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				var emitterContexts = layer.EmitterContexts;
				// Emission stops at the smaller of the environment particle limit and the buffer
				// capacity.
				uint limit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (limit > layer.Capacity)
					limit = (uint)layer.Capacity;

				//  Fill all emitters with the initial particles 
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitterContext = ref emitterContexts[i];

					// The initial burst checks only the count and the limit, so it also runs for
					// contexts whose probability roll failed.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < limit)
					{
						InitParticle(random, layer, ref emitterContext, origin, transform, &_particles[layer.ParticlesCount], 0.0f);
						// Burst particles are spawned with delta 0 and get their first keyframe
						// deltas at once, with no physics step this frame.
						NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[layer.ParticlesCount]);

						//  Create new emitter
						ref var nextEmitterContext = ref birthLayer.AddEmitter();

						nextEmitterContext.Position = _particles[layer.ParticlesCount].RenderPosition;
						nextEmitterContext.PrevPosition = nextEmitterContext.Position;
						nextEmitterContext.Direction = _particles[layer.ParticlesCount].Direction;
						nextEmitterContext.Color.R = _particles[layer.ParticlesCount].ColorR;
						nextEmitterContext.Color.G = _particles[layer.ParticlesCount].ColorG;
						nextEmitterContext.Color.B = _particles[layer.ParticlesCount].ColorB;
						nextEmitterContext.Color.A = _particles[layer.ParticlesCount].ColorA;
						nextEmitterContext.Size.X = _particles[layer.ParticlesCount].RenderSizeX;
						nextEmitterContext.Size.Y = _particles[layer.ParticlesCount].RenderSizeY;
						// Each new particle becomes a new emitter context in the birth layer, with
						// its own burst count taken from the birth layer's environment.
						nextEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
						nextEmitterContext.EmitCount = 0.0f;
						nextEmitterContext.LifeTime = _particles[layer.ParticlesCount].LifeTime;
						// The context passes its probability roll with chance EmitProbability; a
						// failed roll is marked by float.MinValue as its start time.
						nextEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

						//  Advance particles buffer counter
						layer.ParticlesCount++;

						//  Decrement emitter counter
						emitterContext.EmitParticleCount--;
					}
				}

				//  Update the emission counter of each emitter
				ref var emitter = ref layer.EmitterEnvironment;
				// EmissionRate acts as seconds per particle: EmitCount collects time, and each
				// emission uses up one EmissionRate of it.
				float emissionRate = emitter.EmissionRate;

				if (emissionRate > 0.0f)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitterContext = ref emitterContexts[i];
						// Context time moves forward before any of the skips below, so skipped
						// frames still count toward Duration and the time window.
						float accumElapsedTime = emitterContext.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (accumElapsedTime < 0)
							continue;

						// A Duration of -1 means emission over time has no time limit.
						if (emitter.Duration != -1.0f && accumElapsedTime > emitter.Duration)
							continue;

						//  EmitterContext events
						if (emitter.StartEmitTimePercent != 0.0f || emitter.EndEmitTimePercent != 1.0f)
						{
							float startEmitTimePercent = emitter.StartEmitTimePercent * emitterContext.LifeTime;
							float endEmitTimePercent = emitter.EndEmitTimePercent * emitterContext.LifeTime;

							if (emitterContext.ElapsedTime < startEmitTimePercent || emitterContext.ElapsedTime > endEmitTimePercent)
								continue;
						}

						// For example, rate 0.005, EmitCount 0.002 and a 0.016 s frame give 0.018.
						// Three particles are then emitted with leftovers 0.013, 0.008 and 0.003,
						// which are frame fractions 0.8125, 0.5 and 0.1875.
						float accumEmitCount = emitterContext.EmitCount + timeInSeconds;

						while (accumEmitCount >= emissionRate && layer.ParticlesCount < limit)
						{
							accumEmitCount -= emissionRate;

							// The leftover accumEmitCount is how long ago within this frame the
							// particle was emitted, so earlier emissions start nearer the previous
							// context position.
							InitParticle(random, layer, ref emitterContext, origin, transform, &_particles[layer.ParticlesCount], accumEmitCount * delta);
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[layer.ParticlesCount]);

							// The new particle is aged and stepped by its leftover time, as if it
							// had been emitted partway through the frame. If that time reaches a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and ParticlesCount is not advanced only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(&_particles[layer.ParticlesCount], layer.KeyFrames, accumEmitCount);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &_particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&_particles[layer.ParticlesCount], layer.KeyFrames, 0);
							if (kept)
							{
								//  Create new emitter
								ref var nextEmitterContext = ref birthLayer.AddEmitter();

								// PrevPosition is taken before the leftover step and Position
								// after it, so the child context sees the movement made during the
								// leftover time.
								nextEmitterContext.PrevPosition = _particles[layer.ParticlesCount].RenderPosition;

								StepParticle(layer.PhysicsEnvironment, environmentContext, &_particles[layer.ParticlesCount], accumEmitCount);

								nextEmitterContext.Position = _particles[layer.ParticlesCount].RenderPosition;
								nextEmitterContext.Direction = _particles[layer.ParticlesCount].Direction;
								nextEmitterContext.Color.R = _particles[layer.ParticlesCount].ColorR;
								nextEmitterContext.Color.G = _particles[layer.ParticlesCount].ColorG;
								nextEmitterContext.Color.B = _particles[layer.ParticlesCount].ColorB;
								nextEmitterContext.Color.A = _particles[layer.ParticlesCount].ColorA;
								nextEmitterContext.Size.X = _particles[layer.ParticlesCount].RenderSizeX;
								nextEmitterContext.Size.Y = _particles[layer.ParticlesCount].RenderSizeY;
								nextEmitterContext.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// Stores leftover minus frame time, so adding one frame's time, as
								// the accumulation step does, gives exactly the leftover time this
								// particle has lived.
								nextEmitterContext.EmitCount = accumEmitCount - timeInSeconds;
								nextEmitterContext.LifeTime = _particles[layer.ParticlesCount].LifeTime;
								nextEmitterContext.ElapsedTime = (random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability) ? 0.0f : float.MinValue;

								//  Advance particles buffer counter
								layer.ParticlesCount++;
							}
						}

						// This applies only when the limit stopped the loop; the backlog of whole
						// intervals is dropped, so rate 0.1 with 0.35 collected keeps 0.05.
						if (accumEmitCount >= emissionRate)
							accumEmitCount %= emissionRate;

						emitterContext.EmitCount = accumEmitCount;
					}
				}
			}
		}

		/// <summary>
		/// KeyFrameIndex is the keyframe the particle is moving toward, because NextKeyFrame
		/// increments it. The result is true until the particle's elapsed time reaches that
		/// keyframe's start. With LifeTime 2 and StartTimePercent 0.5, it stays true until 1.0 s.
		/// </summary>
		protected bool ProcessLifeTime(Particle16236616* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;

			return (particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
		}

		/// <summary>
		/// Gravity and wind are multiplied by the draw scale once per frame rather than once per
		/// particle.
		/// </summary>
		protected void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(scale, environment.Gravity, out context->Gravity);
			Vector2D.Multiply(scale, environment.Wind, out context->Wind);
		}

		/// <summary>
		/// Advances one particle by timeInSeconds. Keyframe properties change linearly by the
		/// per-second deltas set by NextKeyFrame. Forces then update velocity and position, and
		/// RenderPosition gets blend, curve and turbulence offsets that are not stored in Position.
		/// </summary>
		protected void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle16236616* particle, float timeInSeconds)
		{
			//  Update color
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			//  Update size
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// Render size is reset from the animated size every step, so turbulence size changes
			// never build up over frames.
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			//  Update rotate
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			//  Update frame
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			//  Apply effects
			Vector2D acceleration = Vector2D.Zero;

			//  Radial & Tangential Physics
			if (particle->Position.X != 0.0f || particle->Position.Y != 0.0f)
			{
				Vector2D normal;
				Vector2D.Normalize(particle->Position, out normal);
				Vector2D tangent = new Vector2D(normal.Y, -normal.X);

				normal.X *= particle->RadialAccel;
				normal.Y *= particle->RadialAccel;
				tangent.X *= particle->TangentialAccel;
				tangent.Y *= particle->TangentialAccel;

				acceleration.X = normal.X + tangent.X;
				acceleration.Y = normal.Y + tangent.Y;
			}

			//  Gravity
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			//  Magnetic Field
			Vector2D magneticField;
			// The magnetic pull grows in proportion to the distance from the particle's world
			// position to MagneticPoint.
			magneticField.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
			magneticField.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

			Vector2D.Add(acceleration, magneticField, out acceleration);

			//  Air Resistance
			Vector2D airResistance;
			// Drag is proportional to the current velocity and opposes it.
			airResistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			airResistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

			Vector2D.Add(acceleration, airResistance, out acceleration);

			//  Calculate Particle Motion
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
			
			//  Calculate Blend Position
			float alphaEnv = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(particle->RenderPosition, physicsEnvironment.BlendPosition, alphaEnv, out particle->RenderPosition);
			
			//  Calculate Cubic Bezier Trajectory
			Vector2D trajectory;
			// The Bezier point for the fraction of life passed is added as an offset on top of the
			// physics position.
			float cbP = particle->ElapsedTime / particle->LifeTime;
			Vector2D.CubicBezierInterpolation(physicsEnvironment.StartPoint, physicsEnvironment.CPoint1, physicsEnvironment.CPoint2, physicsEnvironment.EndPoint, cbP, out trajectory);

			Vector2D.Add(particle->RenderPosition, trajectory, out particle->RenderPosition);

			//  Calculate Turbulence Evolution
			int cX = (int)(particle->RenderPosition.X + physicsEnvironment.TurbulenceEvolution.X * context->ElapsedTime);
			int cY = (int)(particle->RenderPosition.Y + physicsEnvironment.TurbulenceEvolution.Y * context->ElapsedTime);

			cX = (cX < 0) ? -cX : cX;
			cY = (cY < 0) ? -cY : cY;

			// Negative coordinates are folded onto positive ones; wX counts whole map widths and
			// cX becomes the remainder.
			int wX = cX / physicsEnvironment.TurbulenceMapImageSize.Width;
			int wY = cY / physicsEnvironment.TurbulenceMapImageSize.Height;

			cX -= wX * physicsEnvironment.TurbulenceMapImageSize.Width;
			cY -= wY * physicsEnvironment.TurbulenceMapImageSize.Height;

			//  Update cX and cY coordinate using Mirror mirroring methods
			cX += (physicsEnvironment.TurbulenceMapImageSize.Width - 1 - (cX << 1)) * (wX & 1);
			cY += (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - (cY << 1)) * (wY & 1);

			//  Calculate Turbulence Map Influence
			float turbulenceInfluence = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (turbulenceInfluence > 1.0f)
				turbulenceInfluence = 1.0f;

			byte* turbulenceMap = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D textureColor;
			// The map is one byte per pixel in rows of Width bytes. X offset reads row cY, and Y
			// offset reads the vertically mirrored row.
			textureColor.X = (turbulenceMap + cX)[cY * physicsEnvironment.TurbulenceMapImageSize.Width];
			textureColor.Y = (turbulenceMap + cX)[(physicsEnvironment.TurbulenceMapImageSize.Height - 1 - cY) * physicsEnvironment.TurbulenceMapImageSize.Width];

			// Bytes are mapped to the range -1 to 1: 0 gives -1, 255 gives 1, and 127.5 would give
			// 0.
			Vector2D.Multiply(textureColor, 2.0f / 255.0f, out textureColor);
			Vector2D.Subtract(textureColor, 1.0f, out textureColor);

			Vector2D turbulenceOffset;
			Vector2D.Multiply(textureColor, physicsEnvironment.TurbulenceAffectPosition * turbulenceInfluence, out turbulenceOffset);

			Vector2D.Add(particle->RenderPosition, turbulenceOffset, out particle->RenderPosition);

			//  Update Size with Turbulence Map
			float turbulenceScaleFactor = physicsEnvironment.TurbulenceAffectSize * turbulenceInfluence;

			particle->RenderSizeX += textureColor.X * turbulenceScaleFactor;
			// Turbulence can shrink render size but never below zero.
			if (particle->RenderSizeX < 0)
				particle->RenderSizeX = 0;

			particle->RenderSizeY += textureColor.Y * turbulenceScaleFactor;
			if (particle->RenderSizeY < 0)
				particle->RenderSizeY = 0;
		}

		/// <summary>
		/// Moves the particle on to its next keyframe and sets per-second deltas so each flagged
		/// property reaches that keyframe's value when the keyframe starts. Returns false when the
		/// particle should die.
		/// </summary>
		protected bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle16236616* particle)
		{
			//  Kill particle and return if we have reached the end of the transition 
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
					return false;

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			//  Get current keyframe
			ref var current = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which properties animate toward the next
			// one; properties without a flag hold still.
			var flags = current.UpdateFlags;

			//  Goto next keyframe
			particle->KeyFrameIndex++;

			//  Change all of the particles to the new state 
			float tdelta, rn;
			ref var next = ref keyframes[particle->KeyFrameIndex];
			// Tdelta is one over the seconds left until the next keyframe starts. With LifeTime 2,
			// StartTimePercent 0.5 and 0.4 s elapsed, it is 1/0.6.
			tdelta = 1.0f / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			//  Color
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				float color = next.Color.R * particle->ColorMaskR;
				// The target colour is scaled by the particle's own mask. Going from 0.2 to 0.8
				// with 0.6 s left gives a delta of 1.0 per second.
				particle->DeltaColorR = (color + next.ColorVariance.R * rn - particle->ColorR) * tdelta;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				float color = next.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (color + next.ColorVariance.G * rn - particle->ColorG) * tdelta;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				float color = next.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (color + next.ColorVariance.B * rn - particle->ColorB) * tdelta;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				float color = next.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (color + next.ColorVariance.A * rn - particle->ColorA) * tdelta;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			//  Size
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * rn - particle->SizeX) * tdelta;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * rn - particle->SizeY) * tdelta;
			}
			else
			{
				particle->DeltaSizeY = 0.0f;
			}

			//  Rotate
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				rn = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaRotate = (next.Rotate + next.RotateVariance * rn - particle->Rotate) * tdelta;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			//  Frame
			rn = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (next.Frame + next.FrameVariance * rn - particle->Frame) * tdelta;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rn;
			}

			return true;
		}
	}
}
