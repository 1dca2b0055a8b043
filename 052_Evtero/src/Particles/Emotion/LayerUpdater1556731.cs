/*
 * Runs a particle layer whose particles drive emitter contexts in two other layers: a birth layer
 * follows each live particle, and a death layer receives a context where a particle ends. Aging,
 * keyframe rates and swap-removal use the ProcessLifeTime, StepParticle and NextKeyFrame cycle.
 * Motion also uses per-particle radial and tangential acceleration around the emit point. Each
 * frame a surviving particle copies its render position, direction, color and size into the birth
 * context at its own index. Birth contexts stay index-aligned with particles because
 * RemoveEmitter(i) and AddEmitter are called where particles are removed and appended.
 */
using Evtero.Particles;

namespace Evtero.Particles.Emotion
{
	using System;
	using System.Runtime.CompilerServices;
	using Evtero.Utils;

	public class LayerUpdater1556731 : LayerUpdater
	{
		/// <summary>
		/// One slot of layer.ParticlesData holds a Particle1556552; Update casts the buffer to that
		/// type.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle1556552);

		/// <summary>
		/// Sets up a new particle from the emitter and keyframe 0, including its radial and
		/// tangential acceleration. delta places the particle between the context's previous and
		/// current position by the fraction of the frame since its birth.
		/// </summary>
		protected unsafe void InitParticle(XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle1556552* particle, float delta)
		{
			ref Emitter emitter = ref layer.Emitter;

			// 生命周期 和 方差
			float rand = 1.0f - random.NextFloat() * 2.0f;
			// r = 1 - 2v maps a draw v of 0.9 to -0.8, so a variance of 0.5 takes 0.4 off the base
			// lifetime.
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * rand;

			// 关键帧时间
			particle->KeyFrameIndex = 0;

			// 初始化时间
			particle->ElapsedTime = 0.0f;

			// Emit Position
			Vector2D interporatedPosition = default;
			// A delta of 0 keeps the current context position, 1 uses the previous one, and 0.5
			// lands midway.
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

			// Only the 2x2 part of the transform is applied, so this offset stays relative to
			// EmitPosition; RenderPosition is their sum.
			particle->Position.X = transform.A * position.X + transform.B * position.Y;
			particle->Position.Y = transform.C * position.X + transform.D * position.Y;

			// RenderPosition
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// 角度 和 方差
			rand = 1.0f - random.NextFloat() * 2.0f;
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * rand), out float tcos, out float tsin);

			particle->Direction.X = transform.A * tcos + transform.B * tsin;
			particle->Direction.Y = transform.C * tcos + transform.D * tsin;

			// 速度和方差
			rand = 1.0f - random.NextFloat() * 2.0f;
			float tspeed = emitter.Speed + emitter.SpeedVariance * rand;

			particle->Direction.X *= tspeed;
			particle->Direction.Y *= tspeed;

			// Gravity Mode
			// 径向和 和方差
			rand = 1.0f - random.NextFloat() * 2.0f;
			// These accelerations stay fixed for the particle's life. StepParticle applies them
			// along and across the particle's offset from its emit point.
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * rand;

			// 切线和 和方差
			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * rand;

			// 颜色

			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorR = layer.KeyFrames[0].Color.R;
			particle->ColorR += layer.KeyFrames[0].ColorVariance.R * rand;

			rand = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = layer.KeyFrames[0].Color.G;
			particle->ColorG += layer.KeyFrames[0].ColorVariance.G * rand;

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

		/// <summary>
		/// Updates the particles, keeps the birth layer's contexts in step with them, passes ended
		/// particles to the death layer, then emits. frameTime is in milliseconds.
		/// </summary>
		public override unsafe void Update(Layer layer, XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime)
		{
			// 时间单位转换 --- 转换成秒
			float timeInSeconds = frameTime * 0.001f;
			float inverseTimeInSeconds = 1.0f / timeInSeconds;
			layer.ElapsedTime += timeInSeconds;

			fixed (byte* particlesSrc = layer.ParticlesData)
			{
				Particle1556552* particles = (Particle1556552*)particlesSrc;

				// 更新
				Layer layerBirth = layer.BirthLayer;
				// Particle i reads layerBirth.EmitterContexts[i], so the birth contexts must stay
				// in particle order.
				Layer layerDeath = layer.DeathLayer;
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
						if (!NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + i))
						{
							// 这里只会生命周期限到了并且到达了结束关键帧，没有循环才会执行下面逻辑。
							// 将可播放转移到死亡层。
							layerBirth.RemoveEmitter(i);
							// An ended particle becomes a death-layer context at its last render
							// position. PrevPosition equals Position, so that context has no
							// movement to interpolate across.
							ref EmitterContext deathEmitter = ref layerDeath.AddEmitter();
							deathEmitter.Position = particles[i].RenderPosition;
							deathEmitter.PrevPosition = deathEmitter.Position;
							deathEmitter.Direction = particles[i].Direction;
							deathEmitter.Color.R = particles[i].ColorR;
							deathEmitter.Color.G = particles[i].ColorG;
							deathEmitter.Color.B = particles[i].ColorB;
							deathEmitter.Color.A = particles[i].ColorA;
							deathEmitter.Size.X = particles[i].RenderSizeX;
							// The new context starts with the death layer's initial particle count
							// and an empty emit accumulator, and it uses the particle's lifetime
							// for its emit window.
							deathEmitter.EmitParticleCount = layerDeath.EmitterEnvironment.InitialParticleCount;
							deathEmitter.EmitCount = 0.0f;
							deathEmitter.LifeTime = particles[i].LifeTime;
							// Each context gets one probability roll. With EmitProbability 0.3, a
							// draw of 0.5 sets ElapsedTime to Single.MinValue, which stays
							// negative under frame-time additions, so the context never emits.
							deathEmitter.ElapsedTime = random.NextFloat() <= layerDeath.EmitterEnvironment.EmitProbability ? 0.0f : Single.MinValue;

							// 将当前粒子，替换为上一个粒子
							layer.ParticlesCount--;
							// Swap-removal follows the RemoveEmitter(i) call above; the i-- below
							// revisits slot i for the particle moved into it.
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Cancels the frame time that ProcessLifeTime adds again when slot i
							// is revisited with its new target keyframe.
							particles[i].ElapsedTime -= timeInSeconds;
						}
						i--;
						// Skips the birth transfer below; it happens when slot i is revisited and
						// the particle is still alive.
						continue;
					}

					// -------------------------
					// 渲染数据传送
					// -------------------------

					// 将渲染数据传送给出生层。
					ref EmitterContext birthEmitter = ref layerBirth.EmitterContexts[i];
					// Moving Position into PrevPosition before writing the new render position
					// gives the birth context this frame's path, which emission interpolates along
					// when the birth layer runs this same logic.
					birthEmitter.PrevPosition = birthEmitter.Position;
					birthEmitter.Position = particles[i].RenderPosition;
					birthEmitter.Direction = particles[i].Direction;
					birthEmitter.Color.R = particles[i].ColorR;
					birthEmitter.Color.G = particles[i].ColorG;
					birthEmitter.Color.B = particles[i].ColorB;
					birthEmitter.Color.A = particles[i].ColorA;
					birthEmitter.Size.X = particles[i].RenderSizeX;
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
						// A Duration of -1 removes the time limit. The percent window below is
						// measured against the context's LifeTime, so 0.1 to 0.9 of a 2 s lifetime
						// is 0.2 s to 1.8 s.
						if (emitEnv.Duration != -1 && elapsedTime > emitEnv.Duration)
							continue;

						// 只对在发射时间范围内的发射，在发射时间范围内的认为可以发射。
						if (emitEnv.StartEmitTimePercent != 0.0f || emitEnv.EndEmitTimePercent != 1.0f)
						{
							float beginEmitTime = emitEnv.StartEmitTimePercent * context.LifeTime;
							float endEmitTime = emitEnv.EndEmitTimePercent * context.LifeTime;

							// 不满足条件，提前执行下一个动画。
							if (context.ElapsedTime < beginEmitTime || context.ElapsedTime > endEmitTime)
								continue;
						}

						// 因为是离散执行的，所以需要按照需求，离散发射。
						// 类似提线木偶，手的位置不断变化，决定了提线的位置。
						float emitCount = context.EmitCount + timeInSeconds;
						// EmissionRate is an interval in seconds. Rate 0.05, a stored 0.04 and a
						// 0.02 s frame give 0.06, so one particle is emitted and 0.01 is left,
						// which is that particle's age within this frame.
						while (emitCount >= emitRate && layer.ParticlesCount < particleLimit)
						{
							emitCount -= emitRate;

							// 初始化粒子数据
							InitParticle(random, layer, ref context, origin, transform, particles + layer.ParticlesCount, emitCount * inverseTimeInSeconds);

							// 粒子关键帧数据
							NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount);

							// 判断时间，在物理模拟之前执行。
							bool kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, emitCount);
							// Keyframes whose start has already passed are skipped with no further
							// time. A particle left without a keyframe is not counted and gets no
							// birth context.
							while (!kept && NextKeyFrame(random, layer.Emitter, layer.KeyFrames, particles + layer.ParticlesCount))
								kept = ProcessLifeTime(particles + layer.ParticlesCount, layer.KeyFrames, 0);
							if (kept)
							{
								// 将粒子首次位置传送给出生层
								ref EmitterContext birthEmitter = ref layerBirth.AddEmitter();
								// PrevPosition is the render position before the first step and
								// Position the one after, so the birth context starts with the
								// short path covered since birth.
								birthEmitter.PrevPosition = particles[layer.ParticlesCount].RenderPosition;

								// 执行物理模拟
								StepParticle(layer.PhysicsEnvironment, varEnvironment, particles + layer.ParticlesCount, emitCount);

								// 将用于渲染数据传送到出生层。
								birthEmitter.Position = particles[layer.ParticlesCount].RenderPosition;
								birthEmitter.Direction = particles[layer.ParticlesCount].Direction;
								birthEmitter.Color.R = particles[layer.ParticlesCount].ColorR;
								birthEmitter.Color.G = particles[layer.ParticlesCount].ColorG;
								birthEmitter.Color.B = particles[layer.ParticlesCount].ColorB;
								birthEmitter.Color.A = particles[layer.ParticlesCount].ColorA;
								birthEmitter.Size.X = particles[layer.ParticlesCount].RenderSizeX;

								birthEmitter.EmitParticleCount = layerBirth.EmitterEnvironment.InitialParticleCount;
								// When the birth layer runs this emission logic with the same
								// frame time, it adds timeInSeconds to EmitCount before testing
								// it. Pre-subtracting makes its accumulator start at the parent's
								// leftover age.
								birthEmitter.EmitCount = emitCount - timeInSeconds;
								birthEmitter.LifeTime = particles[layer.ParticlesCount].LifeTime;
								// Each birth context gets its own probability roll; a failed roll
								// leaves it at Single.MinValue, so the negative-time check skips
								// it.
								birthEmitter.ElapsedTime = random.NextFloat() <= layerBirth.EmitterEnvironment.EmitProbability ? 0.0f : Single.MinValue;

								// 增加粒子
								layer.ParticlesCount++;
							}
						}

						// 不断的累积发射计数，根据百分比的累计时间做发射，
						// 这样才符合预期结果，如果直接将百分比的时间用来累积，会出现错误的发射时间。
						if (emitCount >= emitRate)
							emitCount %= emitRate;

						// The remainder is kept under one interval, so a backlog built up while
						// the particle limit was reached does not burst out later.
						context.EmitCount = emitCount;
					}
				}
			}
		}

		// 判断时间
		protected unsafe bool ProcessLifeTime(Particle1556552* particle, KeyFrame2[] keyFrames, float timeInSeconds)
		{
			particle->ElapsedTime += timeInSeconds;
			// True while ElapsedTime is before the start of the keyframe at KeyFrameIndex, the one
			// being moved toward. LifeTime 3 and StartTimePercent 1.0 keep it true until 3 s.
			return particle->ElapsedTime < keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime;
		}

		protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
		{
			// Gravity is combined with the scale vector once per frame, and StepParticle reads the
			// result for every particle.
			Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
		}

		/// <summary>
		/// Value fields advance by their deltas. Acceleration from the emit-point offset and from
		/// gravity updates Direction, and the new Direction then moves Position.
		/// </summary>
		protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle1556552* particle, float timeInSeconds)
		{
			// 颜色增加
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// 大小增加
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;

			// 渲染大小
			particle->RenderSizeX = particle->SizeX;

			// 角度增加
			particle->Rotate += particle->DeltaRotate * timeInSeconds;
			Vector2D acceleration = Vector2D.Zero;
			Vector2D radialAccel = default;

			// Gravity Mode
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				// At offset (3, 4) the radial unit is (0.6, 0.8) and the tangent (0.8, -0.6). A
				// zero offset has no direction, so the check above leaves only gravity.
				Vector2D.Normalize(in particle->Position, out radialAccel);

				Vector2D tangentialAccel = new Vector2D(radialAccel.Y, -radialAccel.X);

				radialAccel.X *= particle->RadialAccel;
				radialAccel.Y *= particle->RadialAccel;

				tangentialAccel.X *= particle->TangentialAccel;
				tangentialAccel.Y *= particle->TangentialAccel;

				// A positive RadialAccel pushes away from the emit point, and TangentialAccel
				// pushes along the perpendicular, curving the path around it.
				acceleration.X = radialAccel.X + tangentialAccel.X;
				acceleration.Y = radialAccel.Y + tangentialAccel.Y;
			}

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
		protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle1556552* particle)
		{
			// 需要保证，要播放的帧的个数大于1
			if (particle->KeyFrameIndex >= keyframes.Length - 1)
			{
				// 是否循环
				if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f)
					return false;

				// 数据初始化
				particle->KeyFrameIndex = 0;
				// The restart happens only at the last keyframe, and the checks above ensure that
				// index 1 exists after the increment below.
				particle->ElapsedTime = 0.0f;
			}

			// 将Flags赋值给对应粒子的属性位
			ref KeyFrame2 frame = ref keyframes[particle->KeyFrameIndex];
			// The flags of the keyframe being left decide which fields interpolate. Unflagged
			// fields get a delta of 0 and hold their value until the next keyframe.
			ParticlesFlags flags = frame.UpdateFlags;

			// 推进当前关键帧索引
			++particle->KeyFrameIndex;

			// 关键帧插值器必须大于0
			float inverseFrameTime;
			// inverseFrameTime is one over the seconds until the next keyframe. LifeTime 4, next
			// StartTimePercent 0.5 and ElapsedTime 1 give 1 / 1 = 1.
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
				// The delta is the gap from the current value to the varied target, times
				// inverseFrameTime. ColorG 0 moving toward 1 with 0.25 s left gives 4 per second.
				particle->DeltaColorR = (colorTemp + nextFrame.ColorVariance.R * rand - particle->ColorR) * inverseFrameTime;
			}
			else
			{
				particle->DeltaColorR = 0.0f;
			}

			// 如果不需要计算当前值，将变化值设置成为 0 值。
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				rand = (1.0f - random.NextFloat() * 2.0f);
				float colorTemp = nextFrame.Color.G;
				particle->DeltaColorG = (colorTemp + nextFrame.ColorVariance.G * rand - particle->ColorG) * inverseFrameTime;
			}
			else
			{
				particle->DeltaColorG = 0.0f;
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
