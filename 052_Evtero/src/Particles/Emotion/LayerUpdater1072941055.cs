/*
 * Updates one particle layer per frame and spawns its particles, reading the particle buffer as
 * raw structs. Update first ages every live particle: it steps physics and key-frame
 * interpolation, and at a key-frame boundary it either advances the particle or moves it to the
 * death layer. Next it spawns the burst particles that each of this layer's emitter contexts still
 * owes, then spawns rate-based particles. For every particle it adds, Update also adds an emitter
 * context to the birth layer, and it keeps context i in step with particle i, so child layers can
 * emit from moving particles. InitParticle and NextKeyFrame set start values and per-second
 * deltas, and StepParticle applies those deltas.
 */
namespace Evtero.Particles.Emotion;

using System;

using Evtero.Utils;

/// <summary>
/// Particle storage is an unmanaged array inside Layer.ParticlesData, so every member works through
/// pointers into that array.
/// </summary>
public unsafe class LayerUpdater1072941055 : LayerUpdater
{
	public override int ParticleSize
	{
		// This is the byte size of one particle record, and Update reads ParticlesData as a
		// contiguous array of records of this size.
		get { return sizeof(Particle15974472); }
	}

	/// <summary>
	/// Fills a fresh particle from the emitter, its key frame 0 and the spawning context. delta is
	/// a fraction from 0 to 1 that places the emit point that far back from the context's current
	/// position toward its previous one.
	/// </summary>
	protected void InitParticle(XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext,
		in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
	{
		Vector2D Position, EmitPositionVariance;

		// If NextFloat returns values in [0,1), each rand lies in (-1,1], so each variance spreads
		// both above and below its base value; every property draws its own rand.
		float rand = 1f - random.NextFloat() * 2f;; // float rand

		particle->LifeTime = emitter.LifeTime +
			emitter.LifeTimeVariance * rand;

		particle->KeyFrameIndex = 0;

		particle->ElapsedTime = 0.0f;

		Vector2D p = Vector2D.Zero;
		// EmitPosition = Position + (PrevPosition - Position) * delta; for example, delta 0.75
		// puts the particle three quarters of the way back along the context's last move.
		Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out p);
		Vector2D.Multiply(in p, delta, out p);
		Vector2D.Add(in emitterContext.Position, in p, out particle->EmitPosition);

		// The emitter's function writes the base local offset, which is then jittered and shifted
		// relative to origin.
		emitter.Function.Function(random, emitter, out Position);

		// The raw random values stay in EmitPositionVariance so the color mask lookup below
		// samples the same relative point that was used for the position jitter.
		EmitPositionVariance.X = random.NextFloat();
		Position.X += (EmitPositionVariance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
		Position.X += emitter.EmitterPosition.X - origin.X;

		EmitPositionVariance.Y = random.NextFloat();
		Position.Y += (EmitPositionVariance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
		Position.Y += emitter.EmitterPosition.Y - origin.Y;

		// Only the 2x2 part of the transform is applied: Position stays an offset from
		// EmitPosition and is never translated.
		particle->Position.X = transform.A * Position.X + transform.B * Position.Y;
		particle->Position.Y = transform.C * Position.X + transform.D * Position.Y;

		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;


		rand = 1f - random.NextFloat() * 2f; // float rand

		// The angle is given in degrees, and x and y form a unit direction that is transformed and
		// then scaled by speed, so Direction holds the velocity.
		MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float x, out float y);

		particle->Direction.X = transform.A * x + transform.B * y;
		particle->Direction.Y = transform.C * x + transform.D * y;

		rand = 1f - random.NextFloat() * 2f; // float rand

		float speed = emitter.Speed + emitter.SpeedVariance * rand;
		particle->Direction.X *= speed;
		particle->Direction.Y *= speed;


		rand = 1f - random.NextFloat() * 2f; // float rand

		particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand 

		particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;


		// Part of the spawning context's velocity is added, with SpeedInheritance 0 ignoring it
		// and 1 adding all of it.
		particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
		particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;


		// For example, a variance of 0.5 on a 64-pixel-wide mask gives column 31; the Width - 1
		// and Height - 1 keep the index inside the image.
		int X = (int) (EmitPositionVariance.X * (emitter.ColorMaskImageSize.Width - 1));
		int Y = (int) (EmitPositionVariance.Y * (emitter.ColorMaskImageSize.Height - 1));

		// ColorMaskImage must point at Width * Height 32-bit pixels, which are read here as a
		// Color.
		uint* image = (uint*) (IntPtr) emitter.ColorMaskImage;
		image += (Y * emitter.ColorMaskImageSize.Width) + X;
		Color color = *(Color*) image;

		ColorF colorF = emitter.KeyFrames[0].Color;
		ColorF variance = emitter.KeyFrames[0].ColorVariance;

		ColorF mask;
		// Each mask channel is scaled to 0..1 and stored on the particle, so NextKeyFrame scales
		// later key-frame targets by the same mask.
		mask.R = color.R * (1.0f / 255.0f);
		mask.G = color.G * (1.0f / 255.0f);
		mask.B = color.B * (1.0f / 255.0f);
		mask.A = color.A * (1.0f / 255.0f);

		rand = 1f - random.NextFloat() * 2f; // float rand

			particle->ColorR = colorF.R;
			particle->ColorMaskR = mask.R;
			// For example, a key color of 1, a mask of 0.5, ColorInheritance 0.25 and a parent
			// value of 0.8 give 0.5 * 0.75 + 0.8 * 0.25 = 0.575 before variance is added; the G, B
			// and A channels follow the same steps.
			particle->ColorR = particle->ColorR * mask.R;

			particle->ColorR = particle->ColorR * (1f - emitter.ColorInheritance) +
				emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += variance.R * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

			particle->ColorG = colorF.G;
			particle->ColorMaskG = mask.G;
			particle->ColorG = particle->ColorG * mask.G;

			particle->ColorG = particle->ColorG * (1f - emitter.ColorInheritance) +
				emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += variance.G * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

			particle->ColorB = colorF.B;
			particle->ColorMaskB = mask.B;
			particle->ColorB = particle->ColorB * mask.B;

			particle->ColorB = particle->ColorB * (1f - emitter.ColorInheritance) +
				emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += variance.B * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

			particle->ColorA = colorF.A;
			particle->ColorMaskA = mask.A;
			particle->ColorA = particle->ColorA * mask.A;

			particle->ColorA = particle->ColorA * (1f - emitter.ColorInheritance) +
				emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += variance.A * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

			// Size blends with the parent context like color does, but without the mask.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1f - emitter.SizeInheritance) +
				emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1f - emitter.SizeInheritance) +
				emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

		particle->Frame = emitter.KeyFrames[0].Frame +
			emitter.KeyFrames[0].FrameVariance * rand;


		rand = 1f - random.NextFloat() * 2f; // float rand

			particle->FrameSpeed = emitter.FrameSpeed +
				emitter.FrameSpeedVariance * rand;
	}

	/// <summary>
	/// frameTime is in milliseconds. The three phases run in order: aging and removal, then bursts,
	/// then rate emission; the later phases append at ParticlesCount, so they see the count the
	/// earlier phases leave.
	/// </summary>
	public override void Update(Layer layer, XorshiftRandom random,
		in Vector2D origin, in Matrix2D transform, float frameTime)
	{
		float timeInSeconds = frameTime * 0.001f;
		// This reciprocal turns leftover emission time into the 0..1 delta fraction that
		// InitParticle expects.
		float _1byTimeInSeconds = 1.0f / timeInSeconds;


		// Pinning keeps the particle pointer valid while the loops write through it.
		fixed (byte* data = layer.ParticlesData)
		{
			Particle15974472* particles = (Particle15974472*) data;

			// BirthLayer holds one context per live particle so children can follow it, and
			// DeathLayer receives a context when a particle dies.
			Layer layerP = layer.BirthLayer;
			Layer layerD = layer.DeathLayer;

			Emitter emitter = layer.Emitter;


			// update particles

			for (int i = 0; i < layer.ParticlesCount; i++)
			{
				// True means the particle is still before the start of its target key frame, so it
				// only steps and copies its state into its birth-layer context.
				if (ProcessLifeTime(particles + i, emitter.KeyFrames, timeInSeconds))
				{
					StepParticle(emitter, particles + i, timeInSeconds);

					ref EmitterContext emitterContextP = ref layerP.EmitterContexts[i];

					// PrevPosition is saved before Position is overwritten, which lets the birth
					// layer interpolate spawn points along this step.
					emitterContextP.PrevPosition = emitterContextP.Position;
					emitterContextP.Position = particles[i].RenderPosition;
					emitterContextP.Direction = particles[i].Direction;
					emitterContextP.Color.R = particles[i].ColorR;
					emitterContextP.Color.G = particles[i].ColorG;
					emitterContextP.Color.B = particles[i].ColorB;
					emitterContextP.Color.A = particles[i].ColorA;
					emitterContextP.Size.X = particles[i].SizeX;
					emitterContextP.Size.Y = particles[i].SizeY;
					continue;
				}

				// The current key frame has ended; if there is no next one, the particle dies.
				if (!NextKeyFrame(random, emitter, particles + i))
				{
					layerP.RemoveEmitter(i);
					ref EmitterContext emitterContext = ref layerD.AddEmitter();

					emitterContext.Position = particles[i].RenderPosition;
					// PrevPosition equals Position, so particles spawned by the death context do
					// not trail back along a path.
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Direction = particles[i].Direction;
					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;
					emitterContext.Size.X = particles[i].SizeX;
					emitterContext.Size.Y = particles[i].SizeY;
					emitterContext.EmitParticleCount = layerD.Emitter.InitialParticleCount;
					emitterContext.EmitCount = 0.0f;
					emitterContext.LifeTime = particles[i].LifeTime;

					// With probability EmitProbability the context starts at age 0. Otherwise,
					// float.MinValue keeps its age far below any emit window, which stops rate
					// emission but leaves the InitialParticleCount burst in place.
					emitterContext.ElapsedTime =
						(random.NextFloat() <= layerD.Emitter.EmitProbability)
						? 0.0f
						: float.MinValue;

					// This is a swap-remove: the last particle moves into slot i.
					layer.ParticlesCount--;
					particles[i] = particles[layer.ParticlesCount];
				}
				else
				{
					// Because the particle is processed again, this cancels the time that
					// ProcessLifeTime added, so the next call adds it back exactly once.
					particles[i].ElapsedTime -= timeInSeconds;
				}

				// Slot i is revisited, either for the particle that moved into it or for the same
				// particle in its new key frame, which may end within this frame too.
				i--;
			}


			// init particles

			EmitterContext[] emitterContexts = layer.EmitterContexts;

			// A negative ParticleLimit wraps to a large unsigned value here and is then clamped;
			// the clamp to Capacity keeps writes at particles + ParticlesCount inside the buffer.
			uint particleLimit = (uint) emitter.ParticleLimit;
			if (particleLimit > layer.Capacity) particleLimit = layer.Capacity;

			for (int i = 0; i < layer.EmittersCount; i++)
			{
				ref EmitterContext p = ref emitterContexts[i];

				// Bursts spawn at the context's current position (delta 0) and are not stepped
				// this frame.
				while (p.EmitParticleCount > 0 &&
				       layer.ParticlesCount < particleLimit)
				{
					InitParticle(random, emitter, ref p, in origin, in transform,
						particles + layer.ParticlesCount, 0.0f);

					NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

					// The update loop reads birth-layer context i for particle i, so a context is
					// added for every particle appended here.
					ref EmitterContext emitterContextP = ref layerP.AddEmitter();

					emitterContextP.Position = particles[layer.ParticlesCount].RenderPosition;
					emitterContextP.PrevPosition = emitterContextP.Position;
					emitterContextP.Direction = particles[layer.ParticlesCount].Direction;
					emitterContextP.Color.R = particles[layer.ParticlesCount].ColorR;
					emitterContextP.Color.G = particles[layer.ParticlesCount].ColorG;
					emitterContextP.Color.B = particles[layer.ParticlesCount].ColorB;
					emitterContextP.Color.A = particles[layer.ParticlesCount].ColorA;
					emitterContextP.Size.X = particles[layer.ParticlesCount].SizeX;
					emitterContextP.Size.Y = particles[layer.ParticlesCount].SizeY;
					emitterContextP.EmitParticleCount = layerP.Emitter.InitialParticleCount;
					emitterContextP.EmitCount = 0.0f;
					emitterContextP.LifeTime = particles[layer.ParticlesCount].LifeTime;

					emitterContextP.ElapsedTime =
						(random.NextFloat() <= layerP.Emitter.EmitProbability)
						? 0.0f
						: float.MinValue;

					layer.ParticlesCount++;

					p.EmitParticleCount--;
				}
			}

			// emitter

			float emissionRate = emitter.EmissionRate;

			if (emissionRate > 0.0f)
			{
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref EmitterContext p = ref emitterContexts[i];

					p.ElapsedTime += timeInSeconds;

					// A Duration of -1 means the context emits with no time limit.
					if (emitter.Duration != -1.0f && p.ElapsedTime > emitter.Duration)
						continue;


					// The emit window is a share of the context's LifeTime; for example, LifeTime
					// 2 with 0.25 and 0.75 emits only for ages from 0.5 to 1.5 seconds.
					float emitStart = emitter.StartEmitTimePercent * p.LifeTime;

					if (p.ElapsedTime < emitStart) continue;


					float emitEnd = emitter.EndEmitTimePercent * p.LifeTime;

					if (p.ElapsedTime >= emitEnd) continue;


					// Time left over from earlier frames is carried in EmitCount, so rates below
					// one particle per frame still emit.
					var delta = p.EmitCount + timeInSeconds;

					while (delta >= emissionRate && layer.ParticlesCount < particleLimit)
					{
						// After the subtraction, delta is how long ago in this frame the particle
						// was emitted. With a 0.02 s frame and a 0.005 s rate, the first particle
						// gets delta 0.015: it is placed 0.75 of the way back and then aged 0.015
						// s.
						delta -= emissionRate;

						InitParticle(random, emitter, ref p, in origin, in transform,
							particles + layer.ParticlesCount, delta * _1byTimeInSeconds);

						NextKeyFrame(random, emitter, particles + layer.ParticlesCount);

						// If the particle's first key frame already ends within delta,
						// ParticlesCount is not raised, and the next emission overwrites the slot.
						if (ProcessLifeTime(particles + layer.ParticlesCount,
							emitter.KeyFrames, delta))
						{
							ref EmitterContext emitterContextP = ref layerP.AddEmitter();

							// The previous and current positions are taken on either side of the
							// catch-up step, so the child context moves over that same step.
							emitterContextP.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
							StepParticle(emitter,
								particles + layer.ParticlesCount, delta);
							emitterContextP.Position = particles[layer.ParticlesCount].RenderPosition;
							emitterContextP.Direction = particles[layer.ParticlesCount].Direction;
							emitterContextP.Color.R = particles[layer.ParticlesCount].ColorR;
							emitterContextP.Color.G = particles[layer.ParticlesCount].ColorG;
							emitterContextP.Color.B = particles[layer.ParticlesCount].ColorB;
							emitterContextP.Color.A = particles[layer.ParticlesCount].ColorA;
							emitterContextP.Size.X = particles[layer.ParticlesCount].SizeX;
							emitterContextP.Size.Y = particles[layer.ParticlesCount].SizeY;
							emitterContextP.EmitParticleCount = layerP.Emitter.InitialParticleCount;
							// A negative start offset means that adding one frame of the same
							// length brings the child's accumulator back to this particle's age,
							// delta.
							emitterContextP.EmitCount = delta - timeInSeconds;
							emitterContextP.LifeTime = particles[layer.ParticlesCount].LifeTime;

							emitterContextP.ElapsedTime =
								(random.NextFloat() <= layerP.Emitter.EmitProbability)
								? 0.0f
								: float.MinValue;

							layer.ParticlesCount++;
						}
					}

					// The loop stops early only when the particle limit is hit. The modulo then
					// drops the backlog: for example, 0.017 with a rate of 0.005 becomes 0.002.
					if (delta >= emissionRate)
					{
						delta %= emissionRate;
					}

					p.EmitCount = delta;
				}
			}
		}
	}

	/// <return>Return <code>false</code> if the current key frame has ended.</return>
	protected bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
	{
		// The age is always increased, and it is compared against the start time of the key frame
		// the particle is moving toward; KeyFrameIndex already points there after NextKeyFrame.
		return (particle->ElapsedTime += timeInSeconds) <
			keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
	}

	/// <summary>
	/// Moves a particle forward by timeInSeconds with explicit Euler steps. Color, size and frame
	/// advance linearly by their deltas, the velocity takes in all forces, and RenderPosition and
	/// RenderSize are rebuilt from scratch so blend and turbulence never pile up.
	/// </summary>
	protected void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds)
	{
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;


			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

				// The render size is reset from SizeX on every step before turbulence is applied.
				particle->RenderSizeX = particle->SizeX;


			particle->SizeY += particle->DeltaSizeY * timeInSeconds;

				particle->RenderSizeY = particle->SizeY;


			particle->Frame += timeInSeconds * particle->FrameSpeed;


		Vector2D radialTangentialAccel = Vector2D.Zero;

		// A zero offset has no direction, so radial and tangential acceleration are skipped rather
		// than normalizing a zero vector.
		if (particle->Position.X != 0 || particle->Position.Y != 0)
		{
			Vector2D radialAccel = Vector2D.Zero;
			Vector2D.Normalize(in particle->Position, out radialAccel);
			// The tangent is the radial direction turned a quarter turn, so (1, 0) gives (0, -1).
			Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

			radialAccel.X *= particle->RadialAccel;
			radialAccel.Y *= particle->RadialAccel;

			tangentialAccel.X *= particle->TangentialAccel;
			tangentialAccel.Y *= particle->TangentialAccel;

			radialTangentialAccel.X = radialAccel.X + tangentialAccel.X;
			radialTangentialAccel.Y = radialAccel.Y + tangentialAccel.Y;
		}

		Vector2D gravity;

		gravity.X = description.Gravity.X + radialTangentialAccel.X;
		gravity.Y = description.Gravity.Y + radialTangentialAccel.Y;

		Vector2D magneticForce;

		// The pull grows linearly with the distance from the particle's absolute position to
		// MagneticPoint.
		magneticForce.X = (description.MagneticPoint.X - particle->EmitPosition.X -
			particle->Position.X) * description.MagneticForce;
		magneticForce.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y -
			particle->Position.Y) * description.MagneticForce;

		Vector2D.Add(in gravity, in magneticForce, out gravity);

		Vector2D airResistance;

		// Drag is proportional to the current velocity and opposes it.
		airResistance.X = -particle->Direction.X * description.AirResistance;
		airResistance.Y = -particle->Direction.Y * description.AirResistance;

		Vector2D.Add(in gravity, in airResistance, out gravity);

		particle->Direction.X += gravity.X * timeInSeconds;
		particle->Direction.Y += gravity.Y * timeInSeconds;


		// The exponent is the step length in whole milliseconds, with the fraction dropped, so a
		// 16.7 ms step uses 16.
		float viscosity = MathHelper.Power(description.Viscosity,
			(int) (timeInSeconds * 1000.0f));

		particle->Direction.X *= viscosity;
		particle->Direction.Y *= viscosity;


		particle->Position.X += particle->Direction.X * timeInSeconds;
		particle->Position.Y += particle->Direction.Y * timeInSeconds;

		// Wind moves the position directly, so it is a steady drift that drag does not act on.
		particle->Position.X += description.Wind.X * timeInSeconds;
		particle->Position.Y += description.Wind.Y * timeInSeconds;

		
		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		// The mix factor grows with age; for example, age 1 of a LifeTime of 2 with a multiplier
		// of 0.5 gives 0.25.
		float blendPositionMix =
			particle->ElapsedTime / particle->LifeTime *
			description.BlendAlphaMultiplier;

		Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition,
			blendPositionMix, out particle->RenderPosition);

		var textureCoord = new Vector2D();
		// These map the render position into TurbulenceArea, where 0..1 on both axes means inside
		// the area.
		textureCoord.X = ((particle->RenderPosition.X - description.TurbulenceArea.X) /
			description.TurbulenceArea.Width);
		textureCoord.Y = ((particle->RenderPosition.Y - description.TurbulenceArea.Y) /
			description.TurbulenceArea.Height);

		if (textureCoord.X >= 0.0f && textureCoord.Y >= 0.0f &&
			textureCoord.X < 1.0f && textureCoord.Y < 1.0f)
		{
			// Turbulence ramps in over the particle's first TurbulenceFadeInTime seconds and is
			// then capped at full strength.
			float multiplier = particle->ElapsedTime /
				description.TurbulenceFadeInTime;
			if (multiplier > 1.0f) multiplier = 1.0f;

			byte* image = (byte*) (IntPtr) description.TurbulenceMapImage;

			// The map has one byte per pixel. The second sample swaps the two coordinates, and
			// since both coordinates are below 1, both indices stay within Width * Height.
			var position = image[
				(int) (textureCoord.X * description.TurbulenceMapImageSize.Width) +
				(int) (textureCoord.Y * description.TurbulenceMapImageSize.Height) *
				description.TurbulenceMapImageSize.Width
			];

			var size = image[
				(int) (textureCoord.Y * description.TurbulenceMapImageSize.Width) +
				(int) (textureCoord.X * description.TurbulenceMapImageSize.Height) *
				description.TurbulenceMapImageSize.Width
			];


			const float _1_on_MaxValue = 1.0f / 255.0f;

			// Bytes map to -1..1, so a byte value near 128 leaves the particle almost unchanged.
			float positionValueX = position * _1_on_MaxValue;
			float sizeValue = size * _1_on_MaxValue;

			textureCoord.X = positionValueX * 2.0f - 1.0f;
			textureCoord.Y = sizeValue * 2.0f - 1.0f;

			Vector2D.Multiply(in textureCoord,
				description.TurbulenceAffectPosition * multiplier, out textureCoord);

			Vector2D.Add(in particle->RenderPosition, in textureCoord, out particle->RenderPosition);

			float turbulenceAffectSize = description.TurbulenceAffectSize *
				multiplier;

			positionValueX = positionValueX * 2.0f - 1.0f;
			positionValueX *= turbulenceAffectSize;

			// The same two samples also perturb the render size, and the result is clamped at
			// zero; SizeX and SizeY are not changed.
			particle->RenderSizeX += positionValueX;

			if (particle->RenderSizeX < 0.0f)
				particle->RenderSizeX = 0.0f;

			sizeValue = sizeValue * 2.0f - 1.0f;
			sizeValue *= turbulenceAffectSize;

			particle->RenderSizeY += sizeValue;

			if (particle->RenderSizeY < 0.0f)
				particle->RenderSizeY = 0.0f;
		}
	}

	/// <return><code>false</code> if no more key frames.</return>
	protected bool NextKeyFrame(XorshiftRandom random, Emitter emitter, Particle15974472* particle)
	{
		// At the last key frame, the particle either dies (false) or restarts from key frame 0
		// with its age reset. A particle with no lifetime dies even with Loopback.
		if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
		{
			if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0.0f) return false;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
		}

		// The flags of the key frame being left decide which properties are animated toward the
		// next key frame.
		ref KeyFrame2 keyFramePrev = ref emitter.KeyFrames[particle->KeyFrameIndex];

		ParticlesFlags tags = keyFramePrev.UpdateFlags;

		particle->KeyFrameIndex++;

		ref KeyFrame2 keyFrameCurr = ref emitter.KeyFrames[particle->KeyFrameIndex];

		// This is one over the seconds left until the next key frame starts. For example, LifeTime
		// 2, StartTimePercent 0.5 and age 0.2 give 1 / 0.8 = 1.25, so each delta reaches its
		// target exactly when that key frame begins.
		float _1byLifeTime = 1.0f / (keyFrameCurr.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

		float rand;

		if ((tags & ParticlesFlags.ColorR) != 0)
		{
			rand = 1f - random.NextFloat() * 2f; // float rand

			// Key-frame color targets are scaled by the mask sampled at spawn, so a masked
			// particle keeps its tint across key frames.
			float colorR = keyFrameCurr.Color.R * particle->ColorMaskR;
			particle->DeltaColorR = (colorR + keyFrameCurr.ColorVariance.R * rand -
				particle->ColorR) * _1byLifeTime;
		}
		else
		{
			// A channel that is not flagged holds its current value until the next key frame.
			particle->DeltaColorR = 0.0f;
		}


		if ((tags & ParticlesFlags.ColorG) != 0)
		{
			rand = 1f - random.NextFloat() * 2f; // float rand

			float colorG = keyFrameCurr.Color.G * particle->ColorMaskG;
			particle->DeltaColorG = (colorG + keyFrameCurr.ColorVariance.G * rand -
				particle->ColorG) * _1byLifeTime;
		}
		else
		{
			particle->DeltaColorG = 0.0f;
		}


		if ((tags & ParticlesFlags.ColorB) != 0)
		{
			rand = 1f - random.NextFloat() * 2f; // float rand

			float colorB = keyFrameCurr.Color.B * particle->ColorMaskB;
			particle->DeltaColorB = (colorB + keyFrameCurr.ColorVariance.B * rand -
				particle->ColorB) * _1byLifeTime;
		}
		else
		{
			particle->DeltaColorB = 0.0f;
		}


		if ((tags & ParticlesFlags.ColorA) != 0)
		{
			rand = 1f - random.NextFloat() * 2f; // float rand

			float colorA = keyFrameCurr.Color.A * particle->ColorMaskA;
			particle->DeltaColorA = (colorA + keyFrameCurr.ColorVariance.A * rand -
				particle->ColorA) * _1byLifeTime;
		}
		else
		{
			particle->DeltaColorA = 0.0f;
		}


		if ((tags & ParticlesFlags.SizeX) != 0)
		{
			rand = 1f - random.NextFloat() * 2f; // float rand

			particle->DeltaSizeX = (keyFrameCurr.Size.X + keyFrameCurr.SizeVariance.X * rand -
				particle->SizeX) *
				_1byLifeTime;
		}
		else
		{
			particle->DeltaSizeX = 0.0f;
		}


		if ((tags & ParticlesFlags.SizeY) != 0)
		{
			rand = 1f - random.NextFloat() * 2f; // float rand

			particle->DeltaSizeY = (keyFrameCurr.Size.Y + keyFrameCurr.SizeVariance.Y * rand -
				particle->SizeY) *
				_1byLifeTime;
		}
		else
		{
			particle->DeltaSizeY = 0.0f;
		}

		// This single draw serves both branches of the frame handling below.
		rand = 1f - random.NextFloat() * 2f; // float rand

		if ((tags & ParticlesFlags.Frame) != 0)
		{
			particle->FrameSpeed = (keyFrameCurr.Frame + keyFrameCurr.FrameVariance * rand -
				particle->Frame) * _1byLifeTime;
		}
		else
		{
			// Without the Frame flag, the frame speed is reset to the emitter's base value plus
			// variance instead of aiming at a target frame.
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * rand;
		}

		return true;
	}
}
