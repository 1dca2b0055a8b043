/*
 * Runs one particle layer per frame: it advances the live particles packed in the layer's byte
 * buffer, then emits new ones from the layer's emitter contexts. For each live particle,
 * ProcessLifeTime adds the frame time and reports whether the particle is still before its target
 * keyframe. If it is, StepParticle integrates color, size, rotation and gravity motion. If not,
 * NextKeyFrame computes rates toward the next keyframe, or the particle is removed. New particles
 * are set up by InitParticle, given their first rates by NextKeyFrame, and stepped only by the
 * part of the frame they existed. All random draws share one XorshiftRandom, so their order
 * decides which value each field gets.
 */
using Evtero.Particles;

namespace Evtero.Particles.Emotion
{
	using System.Runtime.CompilerServices;
	using Evtero.Utils;

	public class LayerUpdater1523896 : LayerUpdater
	{
		public override unsafe int ParticleSize => sizeof(Particle1523720);

		/// <summary>
		/// Fills a fresh particle from the emitter settings and keyframe 0. delta is the leftover
		/// emit time divided by the frame time, and it places the particle between the context's
		/// previous and current position. The per-second rates are set by the NextKeyFrame call
		/// that Update makes next.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1523720* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;
			// Each variance uses r = 1 - 2v for a draw v. A v of 0.25 gives r of 0.5, so a
			// LifeTime of 2 with variance 1 yields 2.5.
			float rand = 1.0f - random.NextFloat() * 2.0f;

			// Life Time
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;

			// 关键帧时间
			particle->KeyFrameIndex = 0;

			// Elapsed Time
			particle->ElapsedTime = 0.0f;

			// Emit Position
			Vector2D interporatedPosition = default;
			// EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10, 0),
			// PrevPosition (0, 0) and delta 0.25, the particle starts at (7.5, 0), which spreads
			// one frame's emissions along the path the context moved.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interporatedPosition);
			Vector2D.Multiply(in interporatedPosition, delta, out interporatedPosition);
			Vector2D.Add(in emitterContext.Position, in interporatedPosition, out particle->EmitPosition);


			layer.EmitterFunction.Emit(random, in layer.EmitterFunctionParameters, out Vector2D position);

			// 位置 方差
			Vector2D variance = default;
			variance.X = random.NextFloat();
			position.X += (variance.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			position.X += emitter.EmitterPosition.X - origin.X;
			variance.Y = random.NextFloat();
			position.Y += (variance.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			position.Y += emitter.EmitterPosition.Y - origin.Y;

			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			// 渲染位置
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// 角度 和 方差
			rand = 1.0f - random.NextFloat() * 2.0f;
			// The angle is in degrees. Its unit cos/sin vector goes through the same matrix and is
			// then scaled by the speed, so Direction holds a velocity per second.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float tcos, out float tsin);

			particle->Direction.X = transform.A * tcos + transform.B * tsin;
			particle->Direction.Y = transform.C * tcos + transform.D * tsin;

			// 速度和方差
			rand = 1.0f - random.NextFloat() * 2.0f;
			float tspeed = emitter.Speed + emitter.SpeedVariance * rand;

			particle->Direction.X *= tspeed;
			particle->Direction.Y *= tspeed;

			// 颜色
			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = layer.KeyFrames[0].Color.B;
			particle->ColorB += layer.KeyFrames[0].ColorVariance.B * rand;

			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = layer.KeyFrames[0].Color.A;
			particle->ColorA += layer.KeyFrames[0].ColorVariance.A * rand;

			// 大小
			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeX = layer.KeyFrames[0].Size.X;
			particle->SizeX += layer.KeyFrames[0].SizeVariance.X * rand;

			// 旋转角度
			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->Rotate = layer.KeyFrames[0].Rotate + layer.KeyFrames[0].RotateVariance * rand;
		}

		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// 转换时间单元
			float timeInSeconds = frameTime * 0.001f;
			// Turns a new particle's leftover emit time into the fraction InitParticle
			// interpolates with; 16 ms gives 0.016 s and an inverse of 62.5.
			float inverseTimeInSeconds = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;
			fixed (byte* particlesSrc = layer.ParticlesData)
			{
				Particle1523720* particles = (Particle1523720*)particlesSrc;

				// 更新
				PhysicsEnvironmentContext* varEnvironment = stackalloc PhysicsEnvironmentContext[1];
				varEnvironment->ElapsedTime = layer.ElapsedTime;
				TransformPhysicsParameters(layer.PhysicsEnvironment, scale, varEnvironment);

				// 开始更新循环
				// 使用清除最后一个元素替换方式来删除已经到达生命周期的粒子。
				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// 如果时间已到达，准备下一个关键帧。
					if (ProcessLifeTime(particles + i, layer.KeyFrames, timeInSeconds))
					{
						// 执行物理模拟
						StepParticle(layer.PhysicsEnvironment, varEnvironment, particles + i, timeInSeconds);
					}
					else
					{
						// Without a further keyframe or a loop, the particle ends. The last
						// particle is copied into slot i, the count shrinks, and the i-- below
						// revisits slot i so the moved particle is still updated this frame.
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
						{
							// 将当前粒子，替换为上一个粒子
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// The keyframe advanced, so slot i runs again after i--. Subtracting
							// here cancels the second addition in ProcessLifeTime, and after a
							// loop reset ElapsedTime ends at 0 - t + t = 0.
							particles[i].ElapsedTime -= timeInSeconds;
						}

						i--;
					}
				}

				// -------------------------
				// Emit Logic
				// -------------------------

				// 更新位置方法
				layer.EmitterFunction.Prepare(layer.EmitterFunctionParameters);

				EmitterContext[] emitters = layer.EmitterContexts;
				uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;
				if (particleLimit > layer.Capacity)
				particleLimit = layer.Capacity;

				ref EmitterEnvironment emitEnv = ref layer.EmitterEnvironment;
				float emitRate = emitEnv.EmissionRate;
				if (emitRate > 0.0f)
				{
					// 根据百分比的情况下，Emitter 的时间是不断变化的，这个时间是 Emitter 自己维护的。
					// 外部传递进来的 ElapsedTimeInSeconds 是一个不断每帧增大的数值，
					// 所以并不能反映这个 Emitter 已经播放了多少时间，
					// 根据百分比的情况下，它的播放时间是不断变化的，必须使用独立的时间来计算。
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var context = ref emitters[i];

						// 减少循环次数，减少运算。
						float elapsedTime = context.ElapsedTime += timeInSeconds;
						// A context that failed its probability roll never emits over time.
						if (elapsedTime < 0)
							continue;
						if (emitEnv.Duration != -1 && elapsedTime > emitEnv.Duration)
							continue;

						// 只对在发射时间范围内的发射，在发射时间范围内的认为可以发射。
						if (emitEnv.StartEmitTimePercent != 0.0f || emitEnv.EndEmitTimePercent != 1.0f)
						{
							// The window is a fraction of the context's LifeTime. With LifeTime 4,
							// start 0.25 and end 0.5, the context emits only while its ElapsedTime
							// is between 1 and 2 seconds.
							float beginEmitTime = emitEnv.StartEmitTimePercent * context.LifeTime;
							float endEmitTime = emitEnv.EndEmitTimePercent * context.LifeTime;

							// 不满足条件，提前执行下一个动画。
							if (context.ElapsedTime < beginEmitTime || context.ElapsedTime > endEmitTime)
							continue;
						}

						// 因为是离散执行的，所以需要按照需求，离散发射。
						// 类似提线木偶，手的位置不断变化，决定了提线的位置。
						float emitCount = context.EmitCount + timeInSeconds;
						// EmissionRate is the number of seconds between emissions. With rate 0.01,
						// a stored EmitCount of 0.004 and a 0.016 s frame, emitCount is 0.02, so
						// two particles are emitted, leaving 0.01 and then 0.
						while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
						{
							// After subtracting, emitCount is how long ago in this frame the
							// particle was born. It sets the interpolation fraction, the time
							// ProcessLifeTime adds, and the step StepParticle takes.
							emitCount -= emitRate;

							// 初始化粒子数据
							InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, emitCount * inverseTimeInSeconds);

							// 粒子关键帧数据
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// 判断时间，在物理模拟之前执行。
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
							// If the first keyframe window has already passed, later keyframes are
							// tried with no extra time. A particle that runs out of keyframes is
							// not counted, and its slot past ParticlesCount is reused.
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// 执行物理模拟，粒子生命周期过程中的运动。
								StepParticle(layer.PhysicsEnvironment, varEnvironment, particles + layer.ParticlesCount, emitCount);

								// 增加粒子
								layer.ParticlesCount++;
							}
						}

						// 不断的累积发射计数，根据百分比的累计时间做发射，
						// 这样才符合预期结果，如果直接将百分比的时间用来累积，会出现错误的发射时间。
						if (emitCount >= emitRate)
							emitCount %= emitRate;

						// The modulo above keeps the stored remainder under one interval, so 0.035
						// with rate 0.01 becomes 0.005 and no burst follows once the limit frees
						// up.
						context.EmitCount = emitCount;
					}
				}
			}
		}

		// 判断时间
		protected unsafe bool ProcessLifeTime(Particle1523720* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			// KeyFrameIndex points at the keyframe being moved toward. With LifeTime 2 and
			// StartTimePercent 0.5, this stays true until ElapsedTime reaches 1 second.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
		}

		/// <summary>
		/// Value fields move by their per-second deltas, and velocity is updated from gravity
		/// before position, so Position moves with the new Direction.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1523720* particle, float timeInSeconds)
		{
			// 颜色增加
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// 大小增加
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// 渲染大小
			particle->RenderSizeX = particle->SizeX;

			// 角度增加
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			Vector2D acceleration = Vector2D.Zero;

			// 计算加速度
			acceleration.X += context->Gravity.X;
			acceleration.Y += context->Gravity.Y;

			// 移动 Direction
			particle->Direction.X += acceleration.X * timeInSeconds;
			particle->Direction.Y += acceleration.Y * timeInSeconds;

			// 移动 Position
			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;

			// 渲染坐标
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;
		}

		// 准备关键帧动画数据
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1523720* particle)
		{
			// 需要保证，要播放的帧的个数大于1
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// 是否循环
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
				return false;

				// 数据初始化
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0.0f;
			}

			// 将Flags赋值给对应粒子的属性位
			ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
			// The flags come from the keyframe being left and choose which fields interpolate
			// toward the next one. Unflagged fields get a delta of 0 and hold their value.
			ParticlesFlags flags = frame.UpdateFlags;

			// 推进当前关键帧索引
			particle->KeyFrameIndex++;

			// 关键帧插值器必须大于0
			float inverseFrameTime;
			// This is one over the seconds left until the next keyframe starts. LifeTime 2, next
			// StartTimePercent 0.75 and ElapsedTime 0.5 give 1 / 1.0 = 1.
			float rand;
			// 默认下一关键帧的值
			ref KeyFrame2 nextFrame = ref keyframes[particle->KeyFrameIndex];

			// 计算倒数变化值
			inverseFrameTime = 1.0f / (nextFrame.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

			// 如果不需要计算当前值，将变化值设置成为 0 值。
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				rand = (1.0f - random.NextFloat() * 2.0f);
				float colorTemp = nextFrame.Color.R;
				// The delta is (target + variance - current) * inverseFrameTime, so the field
				// arrives as the next keyframe starts. ColorR 1 with a target of 0.2 and 0.5 s
				// left gives -1.6 per second.
				particle->DeltaColorR = (colorTemp + nextFrame.ColorVariance.R * rand - particle->ColorR) * inverseFrameTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			// 如果不需要计算当前值，将变化值设置成为 0 值。
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				rand = (1.0f - random.NextFloat() * 2.0f);
				float colorTemp = nextFrame.Color.B;
				particle->DeltaColorB = (colorTemp + nextFrame.ColorVariance.B * rand - particle->ColorB) * inverseFrameTime;
			}
			else
			{
				particle->DeltaColorB = 0.0f;
			}

			// 如果不需要计算当前值，将变化值设置成为 0 值。
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				rand = (1.0f - random.NextFloat() * 2.0f);
				float colorTemp = nextFrame.Color.A;
				particle->DeltaColorA = (colorTemp + nextFrame.ColorVariance.A * rand - particle->ColorA) * inverseFrameTime;
			}
			else
			{
				particle->DeltaColorA = 0.0f;
			}

			// 如果不需要计算当前值，将变化值设置成为 0 值。
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				rand = (1.0f - random.NextFloat() * 2.0f);
				particle->DeltaSizeX = (nextFrame.Size.X + nextFrame.SizeVariance.X * rand - particle->SizeX) * inverseFrameTime;
			}
			else
			{
				particle->DeltaSizeX = 0.0f;
			}

			// 如果不需要计算当前值，将变化值设置成为 0 值。
			if ((flags & ParticlesFlags.Rotate) != 0)
			{
				rand = (1.0f - random.NextFloat() * 2.0f);
				particle->DeltaRotate = (nextFrame.Rotate + nextFrame.RotateVariance * rand - particle->Rotate) * inverseFrameTime;
			}
			else
			{
				particle->DeltaRotate = 0.0f;
			}

			return true;
		}
	}
}
