/*
 * Advances one layer of particles carrying green, blue and alpha color, size X and rotation, with
 * gravity as their only acceleration. Each frame, Update ages and steps the existing particles,
 * switches keyframe segments through NextKeyFrame and removes particles whose keyframes run out.
 * It then emits new particles for each emitter context at the EmissionRate period. InitParticle
 * draws every start value within its variance of the base, NextKeyFrame turns the next keyframe
 * into per-second rates, and StepParticle applies those rates and gravity. A particle carried
 * across a keyframe boundary is not aged twice, because the recheck of its slot passes zero time.
 */
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	public class LayerUpdater1540280
		: LayerUpdater
	{
		/// <inheritdoc/>
		public override unsafe int ParticleSize => sizeof(Particle1540104);

		/// <summary>
		/// 初始化粒子
		/// </summary>
		/// <param name="random">随机数生成器</param>
		/// <param name="origin">特效原点</param>
		/// <param name="transform">特效全局变换坐标系</param>
		/// <param name="particle">粒子指针</param>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1540104* particle, float delta)
		{
			// Two uniform samples, each mapped to [-1,1) and scaled by PositionVariance on its
			// axis.
			Vector2D emitPositionMix = default;
			ref var emitter = ref layer.Emitter;

			//初始化粒子生命周期
			var randFlag = 1.0f - random.NextFloat() * 2;
			// randFlag is in (-1,1], so a LifeTime of 3 with variance 1 lands in (2,4].
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randFlag;

			//将粒子帧索引设置为初始状态
			particle->KeyFrameIndex = 0;

			//将粒子经过时间设置为初始状态
			particle->ElapsedTime = 0;

			Vector2D difEmitPosition = default;

			// Moves from the current emitter position toward PrevPosition by the fraction delta;
			// 0.25 places the emit point a quarter of the way back.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out difEmitPosition);
			Vector2D.Multiply(in difEmitPosition, delta, out difEmitPosition);
			Vector2D.Add(in emitterContext.Position, in difEmitPosition, out particle->EmitPosition);

			//获取粒子偏移位置
			layer.EmitterFunction.Emit(random, layer.EmitterFunctionParameters, out var position);

			emitPositionMix.X = random.NextFloat();
			position.X += (emitPositionMix.X * 2 - 1) * emitter.PositionVariance.X;
			// Places the offset relative to the effect origin before it is transformed.
			position.X += emitter.EmitterPosition.X - origin.X;

			emitPositionMix.Y = random.NextFloat();
			position.Y += (emitPositionMix.Y * 2 - 1) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part of transform is applied; the particle's placement in space comes
			// from EmitPosition.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			//---------------------------------------------------------

			//获取粒子运动矢量
			randFlag = 1.0f - random.NextFloat() * 2;
			// Angle and AngleVariance are degrees converted to radians, and the resulting unit
			// vector passes through the same transform as the position.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * randFlag), out var cos, out var sin);
			particle->Direction.X = transform.A * cos + transform.B * sin;
			particle->Direction.Y = transform.C * cos + transform.D * sin;

			//获取粒子速度倍率
			randFlag = 1.0f - random.NextFloat() * 2;
			// Direction becomes a velocity once it is scaled by the drawn speed.
			var speed = emitter.Speed + emitter.SpeedVariance * randFlag;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;

			//初始化粒子第一个关键帧颜色数据
			randFlag = 1.0f - random.NextFloat() * 2;
			// Start values come from keyframe 0 with a per-particle variance, which NextKeyFrame
			// then moves toward keyframe 1.
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * randFlag;

			randFlag = 1.0f - random.NextFloat() * 2;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * randFlag;

			randFlag = 1.0f - random.NextFloat() * 2;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * randFlag;

			//初始化粒子尺寸
			randFlag = 1.0f - random.NextFloat() * 2;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * randFlag;

			//初始化粒子旋转
			randFlag = 1.0f - random.NextFloat() * 2;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * randFlag;
		}

		/// <inheritdoc/>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// Milliseconds to seconds.
			float delta = frameTime * 0.001f;
			float inverseDelta = 1.0f / delta;

			layer.ElapsedTime += delta;

			fixed (byte* particlesPtr = layer.ParticlesData)
			{
				Particle1540104* particles = (Particle1540104*)particlesPtr;

				// One stack context holds this frame's scaled gravity for every particle.
				PhysicsEnvironmentContext* context = stackalloc PhysicsEnvironmentContext[1];
				context->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, context);

				//处理过去的粒子
				float particleDelta = delta;
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// True means the particle is still inside its current segment, so the rates
					// and gravity apply for the full delta.
					if (ProcessLifeTime(&particles[i], layer.KeyFrames, particleDelta))
					{
						//更新物理数据
						StepParticle(layer.PhysicsEnvironment, context, &particles[i], delta);
						particleDelta = delta;
					}
					else
					{
						// The particle in this slot has already been aged, so its recheck after
						// i-- adds nothing; after a loopback reset its ElapsedTime stays at 0.
						particleDelta = 0;
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[i]))
						{
							// Removal copies the last particle into slot i, so order is not kept.
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
							// The swapped-in particle has not been aged this frame, so its check
							// gets the full delta.
							particleDelta = delta;
						}

						// Revisits the slot, because a new segment can end at once and trigger
						// another switch.
						i--;
					}
				}

				//准备发射器工厂函数
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				//初始化新粒子
				var emitterContexts = layer.EmitterContexts;
				// Capped at Capacity so that new particles are written inside the buffer.
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				{
					particleLimit = layer.Capacity;
				}

				ref var env = ref layer.EmitterEnvironment;
				var emissionRate = env.EmissionRate;
				if (emissionRate > 0)
				{
					for (int i = 0, count = layer.EmittersCount; i < count; i++)
					{
						ref var emitterContext = ref emitterContexts[i];

						// Context time advances every frame, even when nothing is emitted below.
						var duration = emitterContext.ElapsedTime += delta;
						// A context that failed its probability roll never emits over time.
						if (duration < 0) continue;
						// A Duration of -1 disables the time limit.
						if (env.Duration != -1 && duration > env.Duration)
						{
							//无效发射器
							continue;
						}

						//计算发射器开始的起止点
						if (env.StartEmitTimePercent != 0 ||
							env.EndEmitTimePercent != 1)
						{
							// The window is a pair of fractions of the context's LifeTime; with
							// 0.1 and 0.5 of 4 s, emission runs from 0.4 s to 2 s.
							var sStart = env.StartEmitTimePercent * emitterContext.LifeTime;
							var sEnd = env.EndEmitTimePercent * emitterContext.LifeTime;
							if (emitterContext.ElapsedTime < sStart ||
								emitterContext.ElapsedTime > sEnd)
							{
								continue;
							}
						}

						// Leftover time from earlier frames plus this frame is spent in
						// EmissionRate periods; 0.001 + 0.016 at rate 0.006 gives two particles
						// with 0.005 s left.
						var elapsedDeltaTime = emitterContext.EmitCount + delta;
						while (elapsedDeltaTime >= emissionRate && layer.ParticlesCount < particleLimit)
						{
							elapsedDeltaTime -= emissionRate;
							// The unspent time over delta is the fraction of the frame since
							// birth, and it sets how far back toward PrevPosition the particle is
							// emitted.
							InitParticle(random, layer, ref emitterContext, origin, transform, &particles[layer.ParticlesCount], elapsedDeltaTime * inverseDelta);

							// Starts the first segment, setting rates toward keyframe 1.
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]);
							// Ages the new particle by its time since birth. If that already
							// passes the target keyframe, later segments are tried with zero extra
							// time until one still runs or NextKeyFrame ends the particle.
							bool kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, elapsedDeltaTime);
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, &particles[layer.ParticlesCount]))
								kept = ProcessLifeTime(&particles[layer.ParticlesCount], layer.KeyFrames, 0);
							// Only a particle still inside a segment is stepped and counted;
							// otherwise its slot is reused by the next emission.
							if (kept)
							{
								StepParticle(layer.PhysicsEnvironment, context, &particles[layer.ParticlesCount], elapsedDeltaTime);
								layer.ParticlesCount++;
							}
						}

						// This is reached only when the particle limit stopped emission; the
						// modulo keeps less than one period of backlog.
						if (elapsedDeltaTime >= emissionRate)
						{
							elapsedDeltaTime %= emissionRate;
						}

						emitterContext.EmitCount = elapsedDeltaTime;
					}
				}
			}
		}

		/// <summary>
		/// 处理生命周期
		/// </summary>
		/// <returns>若未过期返回 <see langword="true"/> 否则返回 <see langword="false"/></returns>
		protected unsafe bool ProcessLifeTime(Particle1540104* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			// The particle stays live while its time is before the start of the keyframe it
			// approaches.
			particle->ElapsedTime += timeInSeconds;

			var keyframe = keyFrames[particle->KeyFrameIndex];
			var startFrameTime = keyframe.StartTimePercent * particle->LifeTime;

			return particle->ElapsedTime < startFrameTime;
		}

		/// <summary>
		/// 更新粒子物理数据
		/// </summary>
		/// <param name="scale">特效全局缩放</param>
		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Gravity is scaled per axis by the effect scale.
			context->Gravity.X = scale.X * environment.Gravity.X;
			context->Gravity.Y = scale.Y * environment.Gravity.Y;
		}

		/// <summary>
		/// 向前步进一次特效时间
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1540104* particle, float timeInSeconds)
		{
			// Each channel changes linearly at the per-second rate set by NextKeyFrame.
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			particle->RenderSizeX = particle->SizeX;
			particle->Rotate += particle->DeltaRotate * timeInSeconds;

			// Gravity changes the velocity before the velocity moves the position.
			Vector2D addG = Vector2D.Zero;
			addG.X += context->Gravity.X;
			addG.Y += context->Gravity.Y;

			particle->Direction.X += addG.X * timeInSeconds;
			particle->Direction.Y += addG.Y * timeInSeconds;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// The screen position is the birth emit point plus the particle's offset, so later
			// emitter motion does not move the particle.
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		/// <summary>
		/// 切换到下一个关键帧
		/// </summary>
		/// <returns>若未死亡返回 <see langword="true"/> 否则返回 <see langword="false"/></returns>
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1540104* particle)
		{
			// Past the last keyframe the particle ends, unless Loopback is on, there are at least
			// two keyframes and LifeTime is positive; then it restarts from keyframe 0 at time 0.
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}

				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}

			var keyframe = keyframes[particle->KeyFrameIndex];
			// The update flags are read from the keyframe being left.
			var updateFlags = keyframe.UpdateFlags;
			particle->KeyFrameIndex++;
			float randFlag;
			// This is the inverse of the seconds left until the target keyframe starts; at 0.8 of
			// 1.5 s with 0.4 s elapsed, 0.8 s remain.
			var inverseElapsedTime = 1.0f / (keyframes[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			ref var next = ref keyframes[particle->KeyFrameIndex];

			if ((updateFlags & ParticlesFlags.ColorG) != 0)
			{
				randFlag = 1.0f - random.NextFloat() * 2;
				var targeValue = next.Color.G;
				// Each drawn target sits within its variance of the keyframe value, and the rate
				// reaches that target when the segment ends.
				particle->DeltaColorG = (targeValue + next.ColorVariance.G * randFlag - particle->ColorG) * inverseElapsedTime;
			}
			else
			{
				// A cleared flag keeps the channel constant for the segment.
				particle->DeltaColorG = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorB) != 0)
			{
				randFlag = 1.0f - random.NextFloat() * 2;
				var targeValue = next.Color.B;
				particle->DeltaColorB = (targeValue + next.ColorVariance.B * randFlag - particle->ColorB) * inverseElapsedTime;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((updateFlags & ParticlesFlags.ColorA) != 0)
			{
				randFlag = 1.0f - random.NextFloat() * 2;
				var targeValue = next.Color.A;
				particle->DeltaColorA = (targeValue + next.ColorVariance.A* randFlag - particle->ColorA) * inverseElapsedTime;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((updateFlags & ParticlesFlags.SizeX) != 0)
			{
				randFlag = 1.0f - random.NextFloat() * 2;
				var targeValue = next.Size.X;
				particle->DeltaSizeX = (targeValue + next.SizeVariance.X * randFlag - particle->SizeX) * inverseElapsedTime;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((updateFlags & ParticlesFlags.Rotate) != 0)
			{
				randFlag = 1.0f - random.NextFloat() * 2;
				var targeValue = next.Rotate;
				particle->DeltaRotate = (targeValue + next.RotateVariance * randFlag - particle->Rotate) * inverseElapsedTime;
			}
			else
			{
				particle->DeltaRotate = 0;
			}
			return true;
		}
	}
}
