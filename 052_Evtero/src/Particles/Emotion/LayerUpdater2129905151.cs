/*
 * Runs one frame of a particle layer over a pinned byte buffer of particle structs. Update first
 * ages and steps each live particle and copies its state into birthLayer.EmitterContexts at the
 * same index. A particle that runs out of keyframes is swap-removed and becomes a new emitter
 * context in the death layer. Update then emits bursts and timed particles from this layer's own
 * emitter contexts through InitParticle, up to the smaller of the particle limit and the capacity.
 * Each counted new particle gets one birth-layer context through AddEmitter.
 */
using Evtero.Utils;
using System.Runtime.CompilerServices;

namespace Evtero.Particles.Emotion;

public partial class LayerUpdater2129905151 : LayerUpdater
{
	/// <summary>
	/// Gives the per-particle stride of the raw ParticlesData buffer.
	/// </summary>
	public override unsafe int ParticleSize => sizeof(Particle15974472);

	protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
	{
		Vector2D emitterPosition = default, offset;

		ref Emitter emitter = ref layer.Emitter;

		float f = (1 - random.NextFloat() * 2);
		particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * f;
		particle->KeyFrameIndex = 0;
		particle->ElapsedTime = 0;

		Vector2D emitcontextDeltaPos = default;
		// EmitPosition is pulled back along the emitter's last move: delta 0 gives the current
		// position, and delta 1 gives PrevPosition. Update passes the fraction of the frame left
		// over, so particles born within one frame spread along the emitter's path.
		Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out emitcontextDeltaPos);
		Vector2D.Multiply(in emitcontextDeltaPos, delta, out emitcontextDeltaPos);
		Vector2D.Add(in emitterContext.Position, in emitcontextDeltaPos, out particle->EmitPosition);

		layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out offset);

		// This random value also feeds the color-mask sample below, so the mask pixel chosen
		// follows the position jitter.
		emitterPosition.X = random.NextFloat();
		offset.X += (emitterPosition.X * 2 - 1) * emitter.PositionVariance.X;
		offset.X += emitter.EmitterPosition.X - origin.X;

		emitterPosition.Y = random.NextFloat();
		offset.Y += (emitterPosition.Y * 2 - 1) * emitter.PositionVariance.Y;
		offset.Y += emitter.EmitterPosition.Y - origin.Y;

		// Only the 2x2 part of the matrix is applied, so the offset is rotated and scaled but not
		// translated.
		particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
		particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;

		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		f = (1 - random.NextFloat() * 2);
		// The angle and its variance are in degrees. The unit direction is transformed like the
		// offset, then scaled by the rolled speed.
		MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * f), out float c, out float d);
		particle->Direction.X = transform.A * c + transform.B * d;
		particle->Direction.Y = transform.C * c + transform.D * d;

		f = (1 - random.NextFloat() * 2);
		float spd = emitter.Speed + emitter.SpeedVariance * f;
		particle->Direction.X *= spd;
		particle->Direction.Y *= spd;

		f = (1 - random.NextFloat() * 2);
		particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * f;

		f = (1 - random.NextFloat() * 2);
		particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * f;

		// The inherited emitter velocity is added after the transform, without passing through the
		// matrix.
		particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
		particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

		// The same random pair, scaled to [0, size - 1] and truncated, picks a pixel from a
		// row-major image of 32-bit ARGB values with a stride of Width. The image must hold Width
		// × Height pixels.
		int u = (int)(emitterPosition.X * (emitter.ColorMaskImageSize.Width - 1));
		int v = (int)(emitterPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
		uint* ptr = (uint*)(void*)(System.IntPtr)emitter.ColorMaskImage;
		ptr += u + v * emitter.ColorMaskImageSize.Width;
		Color c2;
		c2.Argb = *ptr;
		ColorF colorMask;
		colorMask.R = c2.R * (1f / 255f);
		colorMask.G = c2.G * (1f / 255f);
		colorMask.B = c2.B * (1f / 255f);
		colorMask.A = c2.A * (1f / 255f);

		f = (1 - random.NextFloat() * 2);
		particle->ColorR = layer.KeyFrames[0].Color.R;
		// The mask is stored so that NextKeyFrame scales later color targets the same way.
		particle->ColorMaskR = colorMask.R;
		particle->ColorR *= colorMask.R;
		// This blends by ColorInheritance, where 0 keeps the particle's own color and 1 takes the
		// emitter's. For example, a masked R of 0.5, an inheritance of 0.25 and an emitter R of
		// 0.8 give 0.375 + 0.2 = 0.575, before variance is added.
		particle->ColorR = (particle->ColorR * (1 - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance);
		particle->ColorR += layer.KeyFrames[0].ColorVariance.R * f;

		f = (1 - random.NextFloat() * 2);
		particle->ColorG = layer.KeyFrames[0].Color.G;
		particle->ColorMaskG = colorMask.G;
		particle->ColorG *= colorMask.G;
		particle->ColorG = (particle->ColorG * (1 - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance);
		particle->ColorG += layer.KeyFrames[0].ColorVariance.G * f;

		f = (1 - random.NextFloat() * 2);
		particle->ColorB = layer.KeyFrames[0].Color.B;
		particle->ColorMaskB = colorMask.B;
		particle->ColorB *= colorMask.B;
		particle->ColorB = (particle->ColorB * (1 - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance);
		particle->ColorB += layer.KeyFrames[0].ColorVariance.B * f;

		f = (1 - random.NextFloat() * 2);
		particle->ColorA = layer.KeyFrames[0].Color.A;
		particle->ColorMaskA = colorMask.A;
		particle->ColorA *= colorMask.A;
		particle->ColorA = (particle->ColorA * (1 - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance);
		particle->ColorA += layer.KeyFrames[0].ColorVariance.A * f;

		f = (1 - random.NextFloat() * 2);
		particle->SizeX = layer.KeyFrames[0].Size.X;
		// Size inherits the same way through SizeInheritance, with no mask applied.
		particle->SizeX = (particle->SizeX * (1 - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance);
		particle->SizeX += layer.KeyFrames[0].SizeVariance.X * f;
		particle->RenderSizeX = particle->SizeX;

		f = (1 - random.NextFloat() * 2);
		particle->SizeY = layer.KeyFrames[0].Size.Y;
		particle->SizeY = (particle->SizeY * (1 - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance);
		particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * f;
		particle->RenderSizeY = particle->SizeY;

		f = (1 - random.NextFloat() * 2);
		particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * f;

		f = (1 - random.NextFloat() * 2);
		particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
	}

	public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
	{
		// frameTime is in milliseconds. deltaMilliseconds holds the reciprocal of the step in
		// seconds; it turns leftover seconds into a fraction of the frame.
		float deltaSeconds = frameTime * 0.001f;
		float deltaMilliseconds = 1 / deltaSeconds;

		layer.ElapsedTime += deltaSeconds;

		// The buffer is pinned so the particle pointers stay valid for the whole update.
		fixed (byte* ptr = layer.ParticlesData)
		{
			Particle15974472* particles = (Particle15974472*)ptr;

			Layer birthLayer = layer.BirthLayer, deathLayer = layer.DeathLayer;

			PhysicsEnvironmentContext context;
			context.ElapsedTime = layer.ElapsedTime;
			TransformPhysicsParameters(in layer.PhysicsEnvironment, scale, &context);

			for (int i = 0; i < layer.ParticlesCount; ++i)
			{
				// Particle i's state is copied into birthLayer.EmitterContexts[i], so the birth
				// layer's contexts are read by particle index.
				if (ProcessLifeTime(particles + i, layer.KeyFrames, deltaSeconds))
				{
					StepParticle(in layer.PhysicsEnvironment, &context, particles + i, deltaSeconds);

					ref EmitterContext emitterContext = ref birthLayer.EmitterContexts[i];
					// PrevPosition keeps last frame's position, which InitParticle uses to spread
					// child emissions along the move.
					emitterContext.PrevPosition = emitterContext.Position;
					emitterContext.Position = particles[i].RenderPosition;
					emitterContext.Direction = particles[i].Direction;
					emitterContext.Color.R = particles[i].ColorR;
					emitterContext.Color.G = particles[i].ColorG;
					emitterContext.Color.B = particles[i].ColorB;
					emitterContext.Color.A = particles[i].ColorA;
					emitterContext.Size.X = particles[i].RenderSizeX;
					emitterContext.Size.Y = particles[i].RenderSizeY;
				}
				else
				{
					// The particle has reached its target keyframe, so it advances or ends.
					if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + i))
					{
						birthLayer.RemoveEmitter(i);

						ref EmitterContext emitterContext = ref deathLayer.AddEmitter();
						emitterContext.Position = particles[i].RenderPosition;
						emitterContext.PrevPosition = emitterContext.Position;
						emitterContext.Direction = particles[i].Direction;
						emitterContext.Color.R = particles[i].ColorR;
						emitterContext.Color.G = particles[i].ColorG;
						emitterContext.Color.B = particles[i].ColorB;
						emitterContext.Color.A = particles[i].ColorA;
						emitterContext.Size.X = particles[i].RenderSizeX;
						emitterContext.Size.Y = particles[i].RenderSizeY;

						// The death context starts with a full burst. An ElapsedTime of
						// float.MinValue marks it as having failed its probability roll for timed
						// emission.
						emitterContext.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
						emitterContext.EmitCount = 0;
						emitterContext.LifeTime = particles[i].LifeTime;
						emitterContext.ElapsedTime = random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

						// Swap-remove: the last particle fills slot i, and the count shrinks by
						// one.
						layer.ParticlesCount--;
						particles[i] = particles[layer.ParticlesCount];
					}
					else
					{
						// This undoes the age just added. The decrement of i below runs slot i
						// again, so this frame's time is counted once against the new keyframe.
						// For example, 0.9 becomes 0.95, then returns to 0.9 and is re-aged to
						// 0.95.
						particles[i].ElapsedTime -= deltaSeconds;
					}

					// Slot i is processed again. It now holds either the swapped-in particle,
					// which was not yet stepped this frame, or the same particle on its next
					// keyframe.
					--i;
				}
			}

			layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

			EmitterContext[] emitters = layer.EmitterContexts;
			uint maxParticles = (uint)layer.EmitterEnvironment.ParticleLimit;
			if (maxParticles > layer.Capacity)
				maxParticles = (uint)layer.Capacity;

			// Bursts: each context emits its remaining EmitParticleCount at its current position
			// (delta 0). Anything left over when the limit is hit carries to later frames.
			for (int i = 0; i < layer.EmittersCount; ++i)
			{
				ref EmitterContext ec = ref emitters[i];
				while (ec.EmitParticleCount > 0 && layer.ParticlesCount < maxParticles)
				{
					InitParticle(random, layer, ref ec, in origin, in transform, particles + layer.ParticlesCount, 0);
					// The return value is ignored here; the call sets the rates from keyframe 0
					// toward keyframe 1.
					NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

					ref EmitterContext na = ref birthLayer.AddEmitter();
					na.Position = particles[layer.ParticlesCount].RenderPosition;
					na.PrevPosition = na.Position;
					na.Direction = particles[layer.ParticlesCount].Direction;
					na.Color.R = particles[layer.ParticlesCount].ColorR;
					na.Color.G = particles[layer.ParticlesCount].ColorG;
					na.Color.B = particles[layer.ParticlesCount].ColorB;
					na.Color.A = particles[layer.ParticlesCount].ColorA;
					na.Size.X = particles[layer.ParticlesCount].RenderSizeX;
					na.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
					na.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
					na.EmitCount = 0;
					na.LifeTime = particles[layer.ParticlesCount].LifeTime;
					na.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

					layer.ParticlesCount++;
					ec.EmitParticleCount--;
				}
			}

			ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
			float emissionRate = emitterEnvironment.EmissionRate;
			// EmissionRate acts as seconds between particles. Each context banks time in EmitCount
			// and emits one particle per full interval.
			if (emissionRate > 0)
			{
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref EmitterContext emitterContext = ref emitters[i];
					float elapsed = emitterContext.ElapsedTime += deltaSeconds;
					// A context that failed its probability roll never emits over time.
					if (elapsed < 0) continue;
					// A Duration of -1 means emission never stops. Otherwise the context emits
					// only while its age is at most Duration.
					if (emitterEnvironment.Duration == -1 || elapsed <= emitterEnvironment.Duration)
					{
						// The window is a share of the context's LifeTime. Time spent outside the
						// window is not banked, because EmitCount is left unchanged.
						if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
						{
							float delayedStartTime = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float delayedStopTime = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < delayedStartTime || emitterContext.ElapsedTime > delayedStopTime)
							{
								continue;
							}
						}
						// For example, a rate of 0.01, a bank of 0.004 and a step of 0.016 give
						// 0.020. That yields two particles, with leftover ages 0.010 and 0, and 0
						// is banked.
						float emitTime = emitterContext.EmitCount + deltaSeconds;
						while (emitTime >= emissionRate && layer.ParticlesCount < maxParticles)
						{
							emitTime -= emissionRate;
							// emitTime is how long ago within this frame the particle would have
							// been born. It is passed as a frame fraction to place the birth along
							// the emitter's move.
							InitParticle(random, layer, ref emitterContext, in origin, in transform, particles + layer.ParticlesCount, emitTime * deltaMilliseconds);
							NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// The new particle is aged by its leftover time. If that passes a
							// keyframe, it moves on to its next keyframe as a live particle does,
							// and it is not counted only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitTime);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								ref EmitterContext na = ref birthLayer.AddEmitter();
								// PrevPosition is taken before and Position after stepping through
								// the leftover time, so the child context sees the particle's
								// motion in that time.
								na.PrevPosition = particles[layer.ParticlesCount].RenderPosition;
								StepParticle(in layer.PhysicsEnvironment, &context, particles + layer.ParticlesCount, emitTime);
								na.Position = particles[layer.ParticlesCount].RenderPosition;
								na.Direction = particles[layer.ParticlesCount].Direction;
								na.Color.R = particles[layer.ParticlesCount].ColorR;
								na.Color.G = particles[layer.ParticlesCount].ColorG;
								na.Color.B = particles[layer.ParticlesCount].ColorB;
								na.Color.A = particles[layer.ParticlesCount].ColorA;
								na.Size.X = particles[layer.ParticlesCount].RenderSizeX;
								na.Size.Y = particles[layer.ParticlesCount].RenderSizeY;
								na.EmitParticleCount = birthLayer.EmitterEnvironment.InitialParticleCount;
								// This is stored as a negative head start. Adding one frame's
								// deltaSeconds in the rate loop then gives exactly the particle's
								// leftover age.
								na.EmitCount = emitTime - deltaSeconds;
								na.LifeTime = particles[layer.ParticlesCount].LifeTime;
								na.ElapsedTime = random.NextFloat() <= birthLayer.EmitterEnvironment.EmitProbability ? 0 : float.MinValue;

								// A particle that is not kept is never counted, so the next
								// emission overwrites its slot.
								layer.ParticlesCount++;
							}
						}
						// When the limit cuts emission short, the backlog is dropped and only the
						// part of one interval is kept. For example, 0.035 with a rate of 0.01
						// becomes 0.005.
						if (emitTime >= emissionRate)
							emitTime %= emissionRate;
						emitterContext.EmitCount = emitTime;
					}
				}
			}
		}
	}
}
