/*
 * Advances one particle layer per frame over a buffer of fixed-size particle records: Update first
 * ages, moves or removes each live particle, then emits new ones from the layer's emitter
 * contexts. InitParticle sets a new particle's starting state from the emitter and the keyframe at
 * index 0. NextKeyFrame then gives it per-second rates that carry it to the next keyframe.
 * ProcessLifeTime says when that keyframe is reached, and StepParticle integrates motion and
 * computes the rendered position and size. A particle that runs out of keyframes becomes a new
 * emitter context in the layer's DeathLayer, so one layer's deaths seed another layer's bursts.
 */
using System.Runtime.CompilerServices;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// 粒子层更新器
	/// </summary>
	public class LayerUpdater2146682350 : LayerUpdater
	{
		/// <summary>
		/// 获取粒子大小
		/// </summary>
		public unsafe override int ParticleSize =>
			sizeof(Particle15974472);

		/// <summary>
		/// 初始化粒子
		/// </summary>
		/// <param name="random">随机数生成器</param>
		/// <param name="layer">粒子层</param>
		/// <param name="emitterContext">发射器上下文</param>
		/// <param name="particle">粒子</param>
		/// <param name="origin">原点</param>
		/// <param name="transform">变换矩阵</param>
		/// <param name="delta">差值</param>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext,
			in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta)
		{
			Vector2D randomPosition, position;
			ref Emitter emitter = ref layer.Emitter;
			// Maps a random value r to 1 - 2r, so an r in [0,1) gives a factor in (-1,1] that
			// spreads each property evenly around its base value; the same mapping is used for
			// every variance below.
			float variance = 1F - random.NextFloat() * 2;

			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;

			// Index 0 with zero elapsed time is the state Update expects when it calls
			// NextKeyFrame right after this method, which computes the rates toward keyframe 1.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			Vector2D temp;
			// EmitPosition is interpolated from the current toward the previous emitter position:
			// delta 0 gives Position, delta 1 gives PrevPosition, and delta 0.5 gives the
			// midpoint, so particles released earlier in a frame start nearer where the emitter
			// was.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out temp);
			Vector2D.Multiply(in temp, delta, out temp);
			Vector2D.Add(in emitterContext.Position, in temp, out particle->EmitPosition);

			// The emitter function gives a shape offset; uniform jitter of up to ±PositionVariance
			// and the emitter offset relative to origin are added next.
			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out position);
			// Both random values are kept in randomPosition because they also pick the colour-mask
			// texel below, so the texel follows the jitter.
			randomPosition.X = random.NextFloat();
			position.X += (randomPosition.X * 2 - 1) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			randomPosition.Y = random.NextFloat();
			position.Y += (randomPosition.Y * 2 - 1) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of the transform (A, B, C, D) is applied, because Position is an
			// offset from EmitPosition rather than an absolute point.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The direction points from a spot shifted by DirectionOrigin through the particle's
			// offset.
			position.X += emitter.DirectionOrigin.X;
			position.Y += emitter.DirectionOrigin.Y;
			// A zero vector is not normalized; it stays zero, so such a particle gets no emit
			// speed and only the inherited emitter velocity added below.
			if (position.X != 0 || position.Y != 0)
			{
				Vector2D.Normalize(in position, out position);
			}
			particle->Direction.X = transform.A * position.X + transform.B * position.Y;
			particle->Direction.Y = transform.C * position.X + transform.D * position.Y;
			variance = 1F - random.NextFloat() * 2;
			// Direction is a unit vector at this point, so multiplying it by speed makes Direction
			// the particle's velocity.
			float speed = emitter.Speed + emitter.SpeedVariance * variance;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			variance = 1F - random.NextFloat() * 2;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;

			variance = 1F - random.NextFloat() * 2;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;

			// SpeedInheritance adds a share of the emitter context's own velocity; at 1 the
			// particle carries the full emitter motion.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// The jitter values pick the texel, for example width 64 and 0.5 give column
			// (int)(0.5*63) = 31; the pointer assumes a 32-bit ARGB pixel buffer laid out row by
			// row.
			int textureX = (int)(randomPosition.X * (emitter.ColorMaskImageSize.Width - 1));
			int textureY = (int)(randomPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* colors = (uint*)emitter.ColorMaskImage;
			colors += textureX + textureY * emitter.ColorMaskImageSize.Width;
			Color tempColor = new Color
			{
				Argb = *colors
			};
			// Channels are rescaled from bytes to 0..1, so 255 becomes 1.
			ColorF color = new ColorF
			{
				R = tempColor.R * (1 / 255F),
				G = tempColor.G * (1 / 255F),
				B = tempColor.B * (1 / 255F),
				A = tempColor.A * (1 / 255F)
			};

			variance = 1F - random.NextFloat() * 2;
			// Each channel is keyframe 0's colour times the mask, blended with the context colour
			// by ColorInheritance, plus variance; for example 1 * 0.5 with inherited 1 and
			// inheritance 0.25 gives 0.5*0.75 + 0.25 = 0.625.
			particle->ColorR = layer.KeyFrames[0].Color.R;
			// The mask value is stored because NextKeyFrame multiplies every later keyframe colour
			// by it.
			particle->ColorMaskR = color.R;
			particle->ColorR *= color.R;
			particle->ColorR = particle->ColorR * (1 - emitter.ColorInheritance) +
							   emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * variance;

			variance = 1F - random.NextFloat() * 2;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorMaskG = color.G;
			particle->ColorG *= color.G;
			particle->ColorG = particle->ColorG * (1 - emitter.ColorInheritance) +
							   emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * variance;

			variance = 1F - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorMaskB = color.B;
			particle->ColorB *= color.B;
			particle->ColorB = particle->ColorB * (1 - emitter.ColorInheritance) +
							   emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * variance;

			variance = 1F - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorMaskA = color.A;
			particle->ColorA *= color.A;
			particle->ColorA = particle->ColorA * (1 - emitter.ColorInheritance) +
							   emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * variance;

			variance = 1F - random.NextFloat() * 2;
			// Size is blended with the inherited size the same way as colour, but without a mask.
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1 - emitter.SizeInheritance) +
					   emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * variance;

			variance = 1F - random.NextFloat() * 2;
			particle->SizeY = layer.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1 - emitter.SizeInheritance) +
					   emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += layer.KeyFrames[0].SizeVariance.Y * variance;

			variance = 1F - random.NextFloat() * 2;
			// Frame and FrameSpeed start from keyframe 0 and the emitter, and NextKeyFrame may
			// replace FrameSpeed straight after.
			particle->Frame = layer.KeyFrames[0].Frame + layer.KeyFrames[0].FrameVariance * variance;

			variance = 1F - random.NextFloat() * 2;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}

		/// <summary>
		/// 更新粒子层
		/// </summary>
		/// <param name="layer">粒子层</param>
		/// <param name="random">随机数生成器</param>
		/// <param name="origin">原点</param>
		/// <param name="transform">转换矩阵</param>
		/// <param name="scale">缩放</param>
		/// <param name="frameTime">帧时</param>
		public unsafe override void Update(Layer layer, XorshiftRandom random, in Vector2D origin,
			in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// frameTime is scaled by 0.001 into the seconds that the other methods take.
			float deltaTime = frameTime * 0.001F;
			// inverseTime turns the emit time left in the frame into the 0..1 delta that
			// InitParticle uses to interpolate.
			float inverseTime = 1F / deltaTime;
			layer.ElapsedTime += deltaTime;

			// The pointer is valid only inside this fixed block, so all particle access happens
			// within it.
			fixed (byte* particles = layer.ParticlesData)
			{
				Particle15974472* particlePtr = (Particle15974472*)particles;
				Layer deathLayer = layer.DeathLayer;
				// One stack context holds the layer time and the scaled gravity and wind that
				// every StepParticle call in this frame shares.
				PhysicsEnvironmentContext* pec = stackalloc PhysicsEnvironmentContext[1];
				pec->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(in layer.PhysicsEnvironment,
					in scale, pec);
				
				//clean
				for (int i = 0; i < layer.ParticlesCount; ++i)
				{
					// A particle still short of its next keyframe is only stepped; otherwise it
					// either moves to the next keyframe or dies.
					if (ProcessLifeTime(particlePtr + i, layer.KeyFrames, deltaTime))
					{
						StepParticle(in layer.PhysicsEnvironment, pec, particlePtr + i, deltaTime);
					}
					else
					{
						// NextKeyFrame returns false only when the particle has no further
						// keyframe and does not loop, so the particle dies here and hands its
						// final rendered state to a new death-layer emitter.
						if (!NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePtr + i))
						{
							ref EmitterContext destroyedEmitter = ref deathLayer.AddEmitter();
							destroyedEmitter.Position = particlePtr[i].RenderPosition;
							// PrevPosition equals Position, so interpolated emit positions in the
							// death layer do not spread.
							destroyedEmitter.PrevPosition = destroyedEmitter.Position;
							destroyedEmitter.Direction = particlePtr[i].Direction;
							destroyedEmitter.Color.R = particlePtr[i].ColorR;
							destroyedEmitter.Color.G = particlePtr[i].ColorG;
							destroyedEmitter.Color.B = particlePtr[i].ColorB;
							destroyedEmitter.Color.A = particlePtr[i].ColorA;
							destroyedEmitter.Size.X = particlePtr[i].RenderSizeX;
							destroyedEmitter.Size.Y = particlePtr[i].RenderSizeY;
							// The death layer releases this many particles at once in its own
							// burst pass.
							destroyedEmitter.EmitParticleCount = deathLayer.EmitterEnvironment.InitialParticleCount;
							destroyedEmitter.EmitCount = 0;
							destroyedEmitter.LifeTime = particlePtr[i].LifeTime;
							// A failed roll sets the time to float.MinValue, which stays negative
							// whatever time is added later.
							destroyedEmitter.ElapsedTime =
								random.NextFloat() <= deathLayer.EmitterEnvironment.EmitProbability
									? 0
									: float.MinValue;

							//replace
							--layer.ParticlesCount;
							// The last particle is copied into the freed slot, which keeps the
							// buffer packed but does not keep particle order.
							particlePtr[i] = particlePtr[layer.ParticlesCount];
						}
						else
						{
							// Taking deltaTime off here cancels the deltaTime that ProcessLifeTime
							// adds back when slot i is processed again, so the particle is checked
							// against its new keyframe without being aged twice.
							particlePtr[i].ElapsedTime -= deltaTime;
						}
						// Slot i is processed again, either for the swapped-in particle not yet
						// seen this frame or for the same particle, which can then pass several
						// keyframes in one frame.
						--i;
					}
				}

				//emit
				layer.EmitterFunction.Prepare(in layer.EmitterFunctionParameters);

				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// The limit is the smaller of the environment's ParticleLimit and the buffer
				// capacity.
				uint maxParticleCount = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (maxParticleCount > layer.Capacity)
				{
					maxParticleCount = layer.Capacity;
				}
				//first emit
				for (int i = 0; i < layer.EmittersCount; ++i)
				{
					ref EmitterContext emitterContext = ref emitterContexts[i];
					// Burst emission releases each context's pending EmitParticleCount at once
					// with delta 0, until the limit is reached; any count left waits for a later
					// frame.
					while (emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < maxParticleCount)
					{
						InitParticle(random, layer, ref emitterContext, in origin, in transform, particlePtr + layer.ParticlesCount, 0);
						// This moves the new particle from keyframe 0 to 1 and sets its rates.
						NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePtr + layer.ParticlesCount);
						++layer.ParticlesCount;
						--emitterContext.EmitParticleCount;
					}
				}

				//new emit
				ref EmitterEnvironment emitterEnvironment = ref layer.EmitterEnvironment;
				// EmissionRate is a time between emissions, compared against accumulated seconds,
				// and continuous emission runs only when it is positive.
				float emissionRate = emitterEnvironment.EmissionRate;

				if (emissionRate > 0)
				{
					for (int i = 0; i < layer.EmittersCount; ++i)
					{
						ref EmitterContext emitterContext = ref emitterContexts[i];
						float elapsedTime = emitterContext.ElapsedTime += deltaTime;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
						{
							continue;
						}
						// A Duration of -1 means the context emits with no time limit.
						if (emitterEnvironment.Duration != -1 && elapsedTime > emitterEnvironment.Duration)
						{
							continue;
						}

						// The window check is skipped for the default range of 0 to 1; otherwise
						// emission happens only between those fractions of the context's LifeTime.
						if (emitterEnvironment.StartEmitTimePercent != 0 || emitterEnvironment.EndEmitTimePercent != 1)
						{
							float start = emitterEnvironment.StartEmitTimePercent * emitterContext.LifeTime;
							float end = emitterEnvironment.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < start || emitterContext.ElapsedTime > end)
							{
								continue;
							}
						}

						// EmitCount holds the leftover time since the last emission; for example
						// 0.01 left, delta 0.05 and rate 0.02 give 0.06, which emits at 0.04, 0.02
						// and 0 seconds ago and stores 0.
						float passEmitTime = emitterContext.EmitCount + deltaTime;
						while (passEmitTime >= emissionRate && layer.ParticlesCount < maxParticleCount)
						{
							passEmitTime -= emissionRate;
							// passEmitTime is how long ago in this frame the particle was
							// released, so the delta for 0.04 of 0.05 seconds is 0.8, near the
							// previous emitter position.
							InitParticle(random, layer, ref emitterContext, in origin, in transform, particlePtr + layer.ParticlesCount, passEmitTime * inverseTime);
							NextKeyFrame(random, in layer.Emitter,
								layer.KeyFrames, particlePtr + layer.ParticlesCount);
							// The new particle is advanced by the time it has already lived in
							// this frame. If that passes a keyframe, it moves on to its next
							// keyframe as a live particle does, and the count is not increased
							// only when NextKeyFrame ends it.
							bool kept = ProcessLifeTime(particlePtr + layer.ParticlesCount, layer.KeyFrames, passEmitTime);
							while (!kept && NextKeyFrame(random, in layer.Emitter, layer.KeyFrames, particlePtr + layer.ParticlesCount))
								kept = ProcessLifeTime(particlePtr + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								StepParticle(in layer.PhysicsEnvironment, pec, particlePtr + layer.ParticlesCount, passEmitTime);
								++layer.ParticlesCount;
							}
						}

						// If the limit stopped emission, the backlog is cut to under one interval,
						// for example 0.07 with rate 0.02 becomes 0.01, so a burst does not build
						// up.
						if (passEmitTime >= emissionRate)
						{
							passEmitTime %= emissionRate;
						}
						emitterContext.EmitCount = passEmitTime;
					}
				}
			}
		}

		/// <summary>
		/// 处理生命周期
		/// </summary>
		/// <param name="particle">粒子</param>
		/// <param name="keyFrames">关键帧</param>
		/// <param name="timeInSeconds">时间</param>
		/// <returns>逻辑值</returns>
		protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// The boundary is the target keyframe's StartTimePercent of LifeTime; for example with
			// LifeTime 2 and 0.5, the particle stays on this segment until ElapsedTime reaches 1
			// second.
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime <
			       keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		/// <summary>
		/// 转换物理环境参数
		/// </summary>
		/// <param name="environment">物理环境</param>
		/// <param name="scale">粒子层大小</param>
		/// <param name="context">物理环境上下文</param>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale,
			PhysicsEnvironmentContext* context)
		{
			// Gravity and wind are scaled by the layer scale once per frame instead of once per
			// particle.
			Vector2D.Multiply(in scale, in environment.Gravity,
				out context->Gravity);
			Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
		}

		/// <summary>
		/// 步进粒子
		/// </summary>
		/// <param name="physicsEnvironment">物理环境</param>
		/// <param name="context">物理环境上下文</param>
		/// <param name="particle">粒子</param>
		/// <param name="timeInSeconds">时间</param>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment,
			PhysicsEnvironmentContext* context, Particle15974472* particle,
			float timeInSeconds)
		{
			// Colour and size change at the fixed rates set by NextKeyFrame, so they reach the
			// keyframe targets at its boundary.
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// RenderSize is reset from the base size on every step, before turbulence adds to it,
			// so turbulence offsets do not build up.
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;
			particle->Frame += timeInSeconds * particle->FrameSpeed;

			var accel = Vector2D.Zero;
			// Radial acceleration acts along the offset from EmitPosition, and tangential
			// acceleration acts at a right angle to it; both are skipped at zero offset, which
			// cannot be normalized.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D screenDir;
				Vector2D.Normalize(in particle->Position, out screenDir);
				// (Y, -X) is the offset direction turned by a right angle.
				Vector2D normalDir = new Vector2D(screenDir.Y, -screenDir.X);
				screenDir.X *= particle->RadialAccel;
				screenDir.Y *= particle->RadialAccel;
				normalDir.X *= particle->TangentialAccel;
				normalDir.Y *= particle->TangentialAccel;
				accel.X = screenDir.X + normalDir.X;
				accel.Y = screenDir.Y + normalDir.Y;
			}

			accel.X += context->Gravity.X;
			accel.Y += context->Gravity.Y;

			Vector2D temp;
			// The magnetic pull grows with the distance to MagneticPoint, like a spring.
			temp.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) *
					 physicsEnvironment.MagneticForce;
			temp.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) *
					 physicsEnvironment.MagneticForce;
			Vector2D.Add(in accel, in temp, out accel);
			// Air resistance opposes velocity in proportion to it.
			temp.X = -particle->Direction.X * physicsEnvironment.AirResistance;
			temp.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
			Vector2D.Add(in accel, in temp, out accel);

			//更新速度
			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;
			// Position is advanced with the updated velocity, and wind moves the position directly
			// without entering the velocity.
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			particle->Position.X += context->Wind.X * timeInSeconds;
			particle->Position.Y += context->Wind.Y * timeInSeconds;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The rendered point is pulled toward BlendPosition as life passes, by the life
			// fraction times BlendAlphaMultiplier.
			float blendFactor =
				particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition,
				blendFactor, out particle->RenderPosition);

			// A cubic Bezier offset over the life fraction is added to the rendered point only, so
			// it does not feed back into the physics.
			float percent = particle->ElapsedTime / particle->LifeTime;
			Vector2D interpolation;
			Vector2D.CubicBezierInterpolation(
				in physicsEnvironment.StartPoint,
				in physicsEnvironment.CPoint1,
				in physicsEnvironment.CPoint2,
				in physicsEnvironment.EndPoint,
				percent, out interpolation);
			Vector2D.Add(in particle->RenderPosition, in interpolation, out particle->RenderPosition);

			int x, y;
			// The turbulence map is sampled at the rendered point, moved by TurbulenceEvolution
			// over layer time so the pattern drifts.
			x = (int)(particle->RenderPosition.X +
					  physicsEnvironment.TurbulenceEvolution.X * (context->ElapsedTime));
			y = (int)(particle->RenderPosition.Y +
					  physicsEnvironment.TurbulenceEvolution.Y * (context->ElapsedTime));

			// Negative coordinates are mirrored about zero before tiling.
			x = x < 0 ? -x : x;
			y = y < 0 ? -y : y;

			int rw, rh;
			// The map repeats with every second tile mirrored: with width 100, x=250 gives tile 2
			// and column 50, while x=150 gives tile 1 and column 50 + (99 - 100) = 49.
			rw = x / physicsEnvironment.TurbulenceMapImageSize.Width;
			rh = y / physicsEnvironment.TurbulenceMapImageSize.Height;


			x -= rw * physicsEnvironment.TurbulenceMapImageSize.Width;
			y -= rh * physicsEnvironment.TurbulenceMapImageSize.Height;

			x += ((physicsEnvironment.TurbulenceMapImageSize.Width - 1) - (x << 1)) * (rw & 0x1);
			y += ((physicsEnvironment.TurbulenceMapImageSize.Height - 1) - (y << 1)) * (rh & 0x1);

			// Turbulence ramps in linearly over TurbulenceFadeInTime seconds of particle life and
			// is then held at full strength.
			float fadeInFactor = particle->ElapsedTime / physicsEnvironment.TurbulenceFadeInTime;
			if (fadeInFactor > 1)
			{
				fadeInFactor = 1;
			}

			byte* textureImage = (byte*)physicsEnvironment.TurbulenceMapImage;
			Vector2D textureColor;
			// Each byte is read as one map value: X at row y and Y at the vertically mirrored row,
			// so both axes come from the same map.
			textureColor.X = *(textureImage + x + y * physicsEnvironment.TurbulenceMapImageSize.Width);
			textureColor.Y = *(textureImage + x + (physicsEnvironment.TurbulenceMapImageSize.Height - 1 - y) *
				physicsEnvironment.TurbulenceMapImageSize.Width);
			// Bytes are rescaled to about -1..1: 0 gives -1, 255 gives 1, and 128 gives about
			// 0.004.
			Vector2D.Multiply(in textureColor, 2 / 255F, out textureColor);
			Vector2D.Subtract(in textureColor, 1, out textureColor);
			Vector2D factor;
			Vector2D.Multiply(in textureColor, physicsEnvironment.TurbulenceAffectPosition * fadeInFactor, out factor);
			Vector2D.Add(in particle->RenderPosition, in factor, out particle->RenderPosition);

			float tempNum = physicsEnvironment.TurbulenceAffectSize * fadeInFactor;
			particle->RenderSizeX += textureColor.X * tempNum;
			// Turbulence can shrink the rendered size, but it is clamped at zero so it never turns
			// negative.
			if (particle->RenderSizeX < 0)
			{
				particle->RenderSizeX = 0;
			}

			particle->RenderSizeY += textureColor.Y * tempNum;
			if (particle->RenderSizeY < 0)
			{
				particle->RenderSizeY = 0;
			}
		}

		/// <summary>
		/// 切换下一关键帧
		/// </summary>
		/// <param name="random">随机器</param>
		/// <param name="emitter">发射器</param>
		/// <param name="keyframes">关键帧数组</param>
		/// <param name="particle">粒子</param>
		/// <returns>是否成功切换</returns>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter,
			KeyFrame2[] keyframes, Particle15974472* particle)
		{
			// At the last key frame, a particle either dies (returns false) or restarts its cycle
			// from frame 0 with elapsed time reset. A particle with no lifetime dies even with
			// Loopback.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}
				// With the index reset to 0, the increment below targets keyframe 1 again, so the
				// loop restarts from the first segment.
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			ref KeyFrame2 keyFrame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which properties animate toward the next
			// one; properties whose flag is clear get a zero rate.
			ParticlesFlags flags = keyFrame.UpdateFlags;
			++particle->KeyFrameIndex;
			float reciprocal, variance;
			ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];

			// reciprocal is one over the seconds left until the next keyframe; for example
			// LifeTime 2, start 0.5 and elapsed 0.2 give 1/0.8 = 1.25, so alpha going from 1 to 0
			// gets a rate of -1.25 per second.
			reciprocal = 1 / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1F - random.NextFloat() * 2;
				// Colour targets are multiplied by the particle's colour-mask value, as the start
				// colour in InitParticle was.
				float value = next.Color.R * particle->ColorMaskR;
				particle->DeltaColorR =
					(value + next.ColorVariance.R * variance - particle->ColorR) * reciprocal;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1F - random.NextFloat() * 2;
				float value = next.Color.G * particle->ColorMaskG;
				particle->DeltaColorG =
					(value + next.ColorVariance.G * variance - particle->ColorG) *
					reciprocal;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1F - random.NextFloat() * 2;
				float value = next.Color.B * particle->ColorMaskB;
				particle->DeltaColorB =
					(value + next.ColorVariance.B * variance - particle->ColorB) *
					reciprocal;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1F - random.NextFloat() * 2;
				float value = next.Color.A * particle->ColorMaskA;
				particle->DeltaColorA =
					(value + next.ColorVariance.A * variance -
					 particle->ColorA) * reciprocal;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1F - random.NextFloat() * 2;
				particle->DeltaSizeX =
					(next.Size.X + next.SizeVariance.X * variance -
					 particle->SizeX) * reciprocal;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				variance = 1F - random.NextFloat() * 2;
				particle->DeltaSizeY =
					(next.Size.Y + next.SizeVariance.Y * variance -
					 particle->SizeY) * reciprocal;
			}
			else
			{
				particle->DeltaSizeY = 0;
			}

			// The frame variance is drawn before the branch, so one random value is used in either
			// case.
			variance = 1F - random.NextFloat() * 2;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				// With the Frame flag set, FrameSpeed is chosen so the frame reaches the next
				// keyframe's frame at its boundary.
				particle->FrameSpeed =
					(next.Frame + next.FrameVariance * variance -
					 particle->Frame) * reciprocal;
			}
			else
			{
				// Otherwise a new random speed from the emitter is picked for this segment.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			}
			return true;
		}
	}
}
