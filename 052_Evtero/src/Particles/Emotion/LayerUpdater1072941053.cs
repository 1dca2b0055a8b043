/*
 * Advances one layer of 2D particles each frame and spawns new ones from the layer's emitter
 * contexts, mirroring each live particle into an emitter context of a birth layer so that layer
 * can emit from it. Update pins the layer's byte buffer, steps or retires each particle, then runs
 * burst emission from EmitParticleCount and timed emission at a fixed interval. InitParticle seeds
 * a particle from keyframe 0 plus random variance, NextKeyFrame sets per-second deltas toward the
 * next keyframe, ProcessLifeTime ages the particle and reports whether that keyframe is still
 * ahead, and StepParticle moves it and applies color, size and turbulence. Every spawn calls
 * InitParticle and then NextKeyFrame before the particle is stepped, and the birth layer's context
 * i is kept paired with particle i.
 */
using System;
using Evtero.Utils;

namespace Evtero.Particles.Emotion
{
	#region Template

	/// <summary>
	/// Updater whose particle record is Particle15974472; all per-particle work goes through raw
	/// pointers into the layer's buffer, so every method that touches particles is unsafe.
	/// </summary>
	public class LayerUpdater1072941053 : LayerUpdater
	{
		#region サイズ(サイズは暫定。仕様によって変わるため)
		/// <summary>
		/// Byte size of one particle record; Update reads ParticlesData as a packed array of this
		/// struct.
		/// </summary>
		public override unsafe int ParticleSize => sizeof(Particle15974472);
		#endregion

		// 以下、今回のユニークな部分

		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		// @brief	パーティクルの初期化。
		// @param	random			乱数。
		// @param	emitter			パーティクルを出すエミッター。
		// @param	emitterContext	エミッターコンテキスト。
		// @param	origin			エミッターの原点。
		// @param	transform		エミッターのアフィン変換行列。
		// @param	particle		初期化するパーティクル。
		// @param	delta			1-δ秒進める。δは0以上1未満。
		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		protected unsafe void InitParticle(
			XorshiftRandom	random,
			Emitter			emitter,	// ここ以下で、パーティクルの個別効果として、エミッターの状態がコピーされます。
			ref EmitterContext	emitterContext,
			in Vector2D		origin,		// ここ以下で、エミッターの座標変換処理として、原点とアフィン変換行列が指定されます。
			in Matrix2D		transform,
			Particle15974472*		particle,
			float			delta)
		{
			// uv keeps the two random position-jitter values and reuses them as the color mask
			// sample coordinate, so the mask color follows where inside PositionVariance the
			// particle lands.
			var uv = new Vector2D();
			Vector2D offset;
			// variance maps a NextFloat value u to 1 - 2u: u = 0 gives +1, u = 0.5 gives 0, u near
			// 1 gives near -1. Each property draws its own value in a fixed order, so reordering
			// the draws changes every particle produced from the same seed.
			float variance = 1.0f - random.NextFloat() * 2.0f;
			particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * variance;
			// KeyFrameIndex and ElapsedTime start at 0; no deltas are set here, so NextKeyFrame
			// must follow, which Update does at every spawn.
			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;

			// 前フレームの位置との間で出現位置を補間する
			var interpolation = new Vector2D();
			// EmitPosition = Position + (PrevPosition - Position) * delta: delta 0 spawns at the
			// context's current position and delta 0.5 halfway back to its previous one, spreading
			// particles spawned in one frame along the context's path.
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out interpolation);
			Vector2D.Multiply(in interpolation, delta, out interpolation);
			Vector2D.Add(in emitterContext.Position, in interpolation, out particle->EmitPosition);

			// 位置
			emitter.Function.Function(random, emitter, out offset);
			uv.X = random.NextFloat();
			offset.X += (uv.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
			offset.X += emitter.EmitterPosition.X - origin.X;
			uv.Y = random.NextFloat();
			offset.Y += (uv.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
			offset.Y += emitter.EmitterPosition.Y - origin.Y;
			// Only the 2x2 part A, B, C, D of the transform is applied; Position stays relative to
			// EmitPosition and RenderPosition is their sum.
			particle->Position.X = transform.A * offset.X + transform.B * offset.Y;
			particle->Position.Y = transform.C * offset.X + transform.D * offset.Y;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// 方向と速度
			variance = 1.0f - random.NextFloat() * 2.0f;
			float directionX, directionY;
			// The angle is in degrees; the cosine and sine pair goes through the same 2x2
			// transform as the position and is then multiplied by speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * variance), out directionX, out directionY);
			particle->Direction.X = transform.A * directionX + transform.B * directionY;
			particle->Direction.Y = transform.C * directionX + transform.D * directionY;
			variance = 1.0f - random.NextFloat() * 2.0f;
			float speed = emitter.Speed + emitter.SpeedVariance * variance;
			particle->Direction.X *= speed;
			particle->Direction.Y *= speed;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * variance;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * variance;
			// Inherited context velocity is added after the speed scaling, so SpeedInheritance 1
			// adds the context's full Direction whatever this particle's speed is.
			particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

			// カラーマスク
			int maskX = (int)(uv.X * (emitter.ColorMaskImageSize.Width - 1));
			int maskY = (int)(uv.Y * (emitter.ColorMaskImageSize.Height - 1));
			// The mask is read as 32-bit pixels in rows of ColorMaskImageSize.Width, indexed x + y
			// * width.
			uint* maskPixels = (uint*)(IntPtr)emitter.ColorMaskImage;
			maskPixels += maskX + maskY * emitter.ColorMaskImageSize.Width;
			var maskColor = default(Color);
			maskColor.Argb = *maskPixels;
			var colorMask = default(ColorF);
			// Channels become 0..1 factors and are kept on the particle so NextKeyFrame masks
			// every later keyframe color the same way.
			colorMask.R = maskColor.R * (1.0f / 255.0f);
			colorMask.G = maskColor.G * (1.0f / 255.0f);
			colorMask.B = maskColor.B * (1.0f / 255.0f);
			colorMask.A = maskColor.A * (1.0f / 255.0f);

			// 色
			variance = 1.0f - random.NextFloat() * 2.0f;
			// Each channel is keyframe 0 color times mask, blended toward the context color by
			// ColorInheritance, then varied: color 1, mask 0.5, inheritance 0.25 and context 0.2
			// give 0.5 * 0.75 + 0.2 * 0.25 = 0.425 before variance.
			particle->ColorR = emitter.KeyFrames[0].Color.R;
			particle->ColorMaskR = colorMask.R;
			particle->ColorR *= colorMask.R;
			particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			particle->ColorR += emitter.KeyFrames[0].ColorVariance.R * variance;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorG = emitter.KeyFrames[0].Color.G;
			particle->ColorMaskG = colorMask.G;
			particle->ColorG *= colorMask.G;
			particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			particle->ColorG += emitter.KeyFrames[0].ColorVariance.G * variance;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorB = emitter.KeyFrames[0].Color.B;
			particle->ColorMaskB = colorMask.B;
			particle->ColorB *= colorMask.B;
			particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			particle->ColorB += emitter.KeyFrames[0].ColorVariance.B * variance;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->ColorA = emitter.KeyFrames[0].Color.A;
			particle->ColorMaskA = colorMask.A;
			particle->ColorA *= colorMask.A;
			particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			particle->ColorA += emitter.KeyFrames[0].ColorVariance.A * variance;

			// サイズ
			variance = 1.0f - random.NextFloat() * 2.0f;
			// Size uses the same inheritance blend as color but no mask.
			particle->SizeX = emitter.KeyFrames[0].Size.X;
			particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			particle->SizeX += emitter.KeyFrames[0].SizeVariance.X * variance;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->SizeY = emitter.KeyFrames[0].Size.Y;
			particle->SizeY = particle->SizeY * (1.0f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			particle->SizeY += emitter.KeyFrames[0].SizeVariance.Y * variance;

			// フレーム
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * variance;
			variance = 1.0f - random.NextFloat() * 2.0f;
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
		}


		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		// @brief	パーティクルを更新します。
		// @param	layer		通常のレイヤー。
		// @param	random		乱数。
		// @param	origin		エミッターの原点。
		// @param	transform	エミッターのアフィン変換行列。
		// @param	frameTime	1フレームに何秒使ったか。[ms]単位
		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		public override unsafe void Update(
			Layer layer,
			XorshiftRandom random,
			in Vector2D origin,
			in Matrix2D transform,
			float frameTime)
		{
			// frameTime is in milliseconds; oneFrameTimeDigit turns leftover seconds into a
			// fraction of this frame: 16 ms gives 0.016 s and 62.5.
			float secondFrameTime = frameTime * (1.0f / 1000.0f);
			float oneFrameTimeDigit = 1.0f / secondFrameTime;

			// Pinning ParticlesData keeps the pointer valid for the whole update.
			fixed (byte* dataPtr = layer.ParticlesData)
			{
				Particle15974472* particlePtr = (Particle15974472*)dataPtr;
				var birthLayer = layer.BirthLayer;
				var description = layer.Emitter;
				EmitterContext[] emitterContexts = layer.EmitterContexts;
				// New particles are written at index ParticlesCount, so the limit is clamped to
				// layer.Capacity to keep writes within that many slots.
				uint particleLimit = (uint)description.ParticleLimit;
				if (particleLimit > layer.Capacity)
					particleLimit = layer.Capacity;
				// EmissionRate is used as seconds between particles: the accumulator below gains
				// seconds and releases one particle per full interval.
				float emitInterval = description.EmissionRate;

				for (int i = 0; i < layer.ParticlesCount; i++)
				{
					// True means the particle is still before its target keyframe and is just
					// stepped.
					if (this.ProcessLifeTime(&particlePtr[i], description.KeyFrames, secondFrameTime) == true)
					{
						this.StepParticle(description, &particlePtr[i], secondFrameTime);
					}
					else
					{
						// Past the target keyframe: with no next keyframe the particle is removed;
						// otherwise deltas are rebuilt toward the new target.
						if (this.NextKeyFrame(random, description, &particlePtr[i]) == false)
						{
							// Removal swaps the last particle into slot i, so order is not kept;
							// the pairing of birth-layer context i with particle i relies on
							// RemoveEmitter(i) mirroring this swap.
							birthLayer.RemoveEmitter(i);
							layer.ParticlesCount--;
							particlePtr[i] = particlePtr[layer.ParticlesCount];
						}
						else
						{
							// Undo the time ProcessLifeTime just added, since the retry adds it
							// again; after a loop reset ElapsedTime goes from 0 to
							// -secondFrameTime and back to 0.
							particlePtr[i].ElapsedTime -= secondFrameTime;
						}
						// Reprocess slot i: it now holds the swapped-in, not yet updated particle
						// or the same particle under its new keyframe, which may already be passed
						// too.
						i--;
						continue;
					}
					// The birth-layer context follows particle i; the old position moves to
					// PrevPosition so that layer can interpolate spawns along this frame's motion.
					ref var emitter = ref birthLayer.EmitterContexts[i];
					emitter.PrevPosition = emitter.Position;
					emitter.Position = particlePtr[i].RenderPosition;
					emitter.Direction = particlePtr[i].Direction;
					emitter.Color.R = particlePtr[i].ColorR;
					emitter.Color.G = particlePtr[i].ColorG;
					emitter.Color.B = particlePtr[i].ColorB;
					emitter.Color.A = particlePtr[i].ColorA;
					emitter.Size.X = particlePtr[i].SizeX;
					emitter.Size.Y = particlePtr[i].SizeY;
				}

				// Burst emission: pending EmitParticleCount particles are emitted at once with
				// delta 0, stopping at the limit and leaving the rest for the next frame; they are
				// not stepped this frame.
				for (int i = 0; i < layer.EmittersCount; i++)
				{
					ref var emitter = ref emitterContexts[i];
					while (emitter.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit)
					{
						this.InitParticle(random, description, ref emitter, origin, transform, &particlePtr[layer.ParticlesCount], 0);
						this.NextKeyFrame(random, description, &particlePtr[layer.ParticlesCount]);
						// Each spawned particle gets its own birth-layer context from AddEmitter,
						// filled from the particle's state before ParticlesCount is incremented.
						ref var emitter2 = ref birthLayer.AddEmitter();
						emitter2.Position = particlePtr[layer.ParticlesCount].RenderPosition;
						emitter2.PrevPosition = emitter2.Position;
						emitter2.Direction = particlePtr[layer.ParticlesCount].Direction;
						emitter2.Color.R = particlePtr[layer.ParticlesCount].ColorR;
						emitter2.Color.G = particlePtr[layer.ParticlesCount].ColorG;
						emitter2.Color.B = particlePtr[layer.ParticlesCount].ColorB;
						emitter2.Color.A = particlePtr[layer.ParticlesCount].ColorA;
						emitter2.Size.X = particlePtr[layer.ParticlesCount].SizeX;
						emitter2.Size.Y = particlePtr[layer.ParticlesCount].SizeY;
						emitter2.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
						emitter2.EmitCount = 0;
						emitter2.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
						// A context that fails the EmitProbability draw gets ElapsedTime
						// float.MinValue; adding a frame time cannot move a value that large, so
						// in a window check like the one below it never reaches a non-negative
						// start time.
						emitter2.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
						layer.ParticlesCount++;

						emitter.EmitParticleCount--;
					}
				}

				if (emitInterval > 0)
				{
					for (int i = 0; i < layer.EmittersCount; i++)
					{
						ref var emitter = ref emitterContexts[i];
						float elapsedTime = emitter.ElapsedTime += secondFrameTime;
						// Duration -1 means no limit; emission also needs the context's age inside
						// [StartEmitTimePercent, EndEmitTimePercent) of its LifeTime.
						if (description.Duration == -1 || elapsedTime <= description.Duration)
						{
							float startTime = description.StartEmitTimePercent * emitter.LifeTime;
							float endTime = description.EndEmitTimePercent * emitter.LifeTime;
							if (emitter.ElapsedTime >= startTime && emitter.ElapsedTime < endTime)
							{
								// Example with interval 0.005 and a 0.016 s frame from 0: spawns
								// leave 0.011, 0.006 and 0.001 s, giving deltas 0.6875, 0.375 and
								// 0.0625, and 0.001 is carried over.
								float emitCount = emitter.EmitCount + secondFrameTime;
								while (emitCount >= emitInterval && layer.ParticlesCount < particleLimit)
								{
									emitCount -= emitInterval;
									// The leftover time is how long ago in this frame the particle
									// was born, so it is placed that far back along the path and
									// then aged and stepped by the same amount.
									this.InitParticle(random, description, ref emitter, origin, transform, &particlePtr[layer.ParticlesCount], emitCount * oneFrameTimeDigit);
									this.NextKeyFrame(random, description, &particlePtr[layer.ParticlesCount]);
									// If the leftover time already carries the particle past its
									// first target keyframe, ParticlesCount is not incremented, so
									// the slot is reused and that particle is dropped.
									if (this.ProcessLifeTime(&particlePtr[layer.ParticlesCount], description.KeyFrames, emitCount) == true)
									{
										ref var emitter2 = ref birthLayer.AddEmitter();
										// PrevPosition is taken before the partial step and
										// Position after, so the child context covers the
										// particle's motion since birth.
										emitter2.PrevPosition = particlePtr[layer.ParticlesCount].RenderPosition;
										this.StepParticle(description, &particlePtr[layer.ParticlesCount], emitCount);
										emitter2.Position = particlePtr[layer.ParticlesCount].RenderPosition;
										emitter2.Direction = particlePtr[layer.ParticlesCount].Direction;
										emitter2.Color.R = particlePtr[layer.ParticlesCount].ColorR;
										emitter2.Color.G = particlePtr[layer.ParticlesCount].ColorG;
										emitter2.Color.B = particlePtr[layer.ParticlesCount].ColorB;
										emitter2.Color.A = particlePtr[layer.ParticlesCount].ColorA;
										emitter2.Size.X = particlePtr[layer.ParticlesCount].SizeX;
										emitter2.Size.Y = particlePtr[layer.ParticlesCount].SizeY;
										emitter2.EmitParticleCount = birthLayer.Emitter.InitialParticleCount;
										// When the birth layer adds a frame of the same length,
										// its accumulator starts at the particle's age: 0.011 -
										// 0.016 = -0.005, plus 0.016 = 0.011.
										emitter2.EmitCount = emitCount - secondFrameTime;
										emitter2.LifeTime = particlePtr[layer.ParticlesCount].LifeTime;
										emitter2.ElapsedTime = random.NextFloat() <= birthLayer.Emitter.EmitProbability ? 0 : float.MinValue;
										layer.ParticlesCount++;
									}
								}
								// When the limit stopped emission, whole pending intervals are
								// dropped rather than released later: 0.012 with interval 0.005
								// keeps 0.002.
								if (emitCount >= emitInterval)
									emitCount = emitCount % emitInterval;
								emitter.EmitCount = emitCount;
							}
						}
					}
				}
			}
		}

		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		// @brief	パーティクルに経過時間timeInSeconds[s]を加算し、寿命が切れているかを判定する。
		// @param	particle		対象のパーティクル。
		// @param	keyFrames		キーフレーム配列。
		// @param	timeInSeconds	1フレーム以上経過している場合は、1ステップあたりの秒数。0より大きい。1フレーム未満の経過時間は各プロパティを線形補間するために使います。
		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		protected unsafe bool ProcessLifeTime(
			Particle15974472* particle,
			KeyFrame2[] keyFrames,
			float timeInSeconds)
		{
			// ElapsedTime counts from the particle's start or last loop, and KeyFrameIndex already
			// points at the target set by NextKeyFrame: with LifeTime 2 and StartTimePercent 0.5
			// this returns true while ElapsedTime < 1.
			particle->ElapsedTime += timeInSeconds;
			return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent) * particle->LifeTime;
		}

		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		// @brief	対象パーティクルをtimeInSeconds[s]だけ更新する。
		// @param	particle		更新対象パーティクル。
		// @param	timeInSeconds	1フレーム以上経過している場合は、1ステップあたりの秒数。0より大きい。1フレーム未満の経過時間は各プロパティを線形補間するために使います。
		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		protected unsafe void StepParticle(
			Emitter description,
			Particle15974472* particle,
			float timeInSeconds)
		{
			// 色は直線移動。単にtimeを足してるだけ
			particle->ColorR += particle->DeltaColorR * timeInSeconds;
			particle->ColorG += particle->DeltaColorG * timeInSeconds;
			particle->ColorB += particle->DeltaColorB * timeInSeconds;
			particle->ColorA += particle->DeltaColorA * timeInSeconds;

			// サイズは直線移動。単にtimeを足してるだけ
			particle->SizeX += particle->DeltaSizeX * timeInSeconds;
			// RenderSize restarts from Size each step, so turbulence changes below affect display
			// only and never accumulate into Size.
			particle->RenderSizeX = particle->SizeX;
			particle->SizeY += particle->DeltaSizeY * timeInSeconds;
			particle->RenderSizeY = particle->SizeY;

			particle->Frame += timeInSeconds * particle->FrameSpeed;

			var accel = new Vector2D();

			// Radial and tangential acceleration use the offset from EmitPosition and are skipped
			// at zero offset, since a zero vector has no direction to normalize.
			if (particle->Position.X != 0 || particle->Position.Y != 0)
			{
				Vector2D.Normalize(in particle->Position, out accel);
				// (y, -x) is the offset direction turned by a right angle, giving the tangential
				// axis.
				var accel2 = new Vector2D(accel.Y, -accel.X);

				accel.X *= particle->RadialAccel;
				accel.Y *= particle->RadialAccel;

				accel2.X *= particle->TangentialAccel;
				accel2.Y *= particle->TangentialAccel;

				accel.X = accel.X + accel2.X;
				accel.Y = accel.Y + accel2.Y;
			}

			accel.X += description.Gravity.X;
			accel.Y += description.Gravity.Y;
			var magneticAccel = new Vector2D();
			// The magnetic pull grows with distance from the physics position EmitPosition +
			// Position to MagneticPoint, not from RenderPosition.
			magneticAccel.X = (description.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * description.MagneticForce;
			magneticAccel.Y = (description.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * description.MagneticForce;
			Vector2D.Add(in accel, in magneticAccel, out accel);
			var airResistanceForce = new Vector2D();
			airResistanceForce.X = -particle->Direction.X * description.AirResistance;
			airResistanceForce.Y = -particle->Direction.Y * description.AirResistance;
			Vector2D.Add(in accel, in airResistanceForce, out accel);


			particle->Direction.X += accel.X * timeInSeconds;
			particle->Direction.Y += accel.Y * timeInSeconds;

			// Viscosity applies once per whole millisecond of the step: 0.999 over 16 ms gives
			// 0.999^16, about 0.984; steps under 1 ms truncate to exponent 0.
			float viscosityForce = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000));
			particle->Direction.X *= viscosityForce;
			particle->Direction.Y *= viscosityForce;

			particle->Position.X += particle->Direction.X * timeInSeconds;
			particle->Position.Y += particle->Direction.Y * timeInSeconds;
			// Wind moves the position directly without changing Direction, so it never feeds air
			// resistance or later velocity.
			particle->Position.X += description.Wind.X * timeInSeconds;
			particle->Position.Y += description.Wind.Y * timeInSeconds;
			particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
			particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

			// The pull toward BlendPosition grows with age: ElapsedTime 1 of LifeTime 2 with
			// multiplier 1 gives ratio 0.5. Only RenderPosition changes, so Position keeps the
			// physics path.
			float ratio = (particle->ElapsedTime / particle->LifeTime) * description.BlendAlphaMultiplier;
			Vector2D.Mix(in particle->RenderPosition, in description.BlendPosition, ratio, out particle->RenderPosition);

			var turbulenceUV = new Vector2D();
			// The render position is normalized to TurbulenceArea; the map acts only inside [0, 1)
			// on both axes.
			turbulenceUV.X = (particle->RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			turbulenceUV.Y = (particle->RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;

			if (turbulenceUV.X >= 0 && turbulenceUV.Y >= 0 && turbulenceUV.X < 1 && turbulenceUV.Y < 1)
			{
				// fadeIn ramps from 0 to 1 over TurbulenceFadeInTime seconds of age and then holds
				// at 1.
				float fadeIn = (particle->ElapsedTime / description.TurbulenceFadeInTime);
				if (fadeIn > 1)
					fadeIn = 1;

				// The map holds one byte per texel, in rows of TurbulenceMapImageSize.Width.
				byte* pixels = (byte*)(IntPtr)description.TurbulenceMapImage;
				float affectR = pixels[(int)(turbulenceUV.X * description.TurbulenceMapImageSize.Width) + (int)(turbulenceUV.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
				float affectG = pixels[(int)(turbulenceUV.Y * description.TurbulenceMapImageSize.Width) + (int)(turbulenceUV.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];

				affectR *= 1.0f / 255.0f;
				affectG *= 1.0f / 255.0f;

				// Bytes become offsets in -1..1: 0 gives -1 and 255 gives 1.
				turbulenceUV.X = affectR * 2.0f - 1.0f;
				turbulenceUV.Y = affectG * 2.0f - 1.0f;
				var deltaPosition = new Vector2D(turbulenceUV.X, turbulenceUV.Y);
				Vector2D.Multiply(in deltaPosition, description.TurbulenceAffectPosition * fadeIn, out deltaPosition);
				Vector2D.Add(in particle->RenderPosition, in deltaPosition, out particle->RenderPosition);
				float affectSize = description.TurbulenceAffectSize * fadeIn;

				// The same two samples scale the render size by TurbulenceAffectSize, clamped so
				// it never goes below 0.
				affectR = affectR * 2.0f - 1.0f;
				affectR *= affectSize;
				particle->RenderSizeX += affectR;
				if (particle->RenderSizeX < 0.0f)
					particle->RenderSizeX = 0.0f;

				affectG = affectG * 2.0f - 1.0f;
				affectG *= affectSize;
				particle->RenderSizeY += affectG;
				if (particle->RenderSizeY < 0.0f)
					particle->RenderSizeY = 0.0f;
			}
		}

		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		// @brief	対象パーティクルのキーフレームを更新する。
		// @param	random		使用する乱数。
		// @param	emitter		更新に使用するキーフレーム配列を持つエミッター。
		// @param	particle	更新対象パーティクル。
		// ===========≡≡≡≡≡≡≡≡≡≡≡===========
		protected unsafe bool NextKeyFrame(
			XorshiftRandom random,
			Emitter emitter,
			Particle15974472* particle)
		{
			// On the last keyframe, a looping emitter restarts from keyframe 0 and resets
			// ElapsedTime; otherwise false tells the caller to remove the particle. A particle
			// with no lifetime ends even with Loopback.
			if (particle->KeyFrameIndex >= emitter.KeyFrames.Length - 1)
			{
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || particle->LifeTime <= 0)
				{
					return false;
				}
				particle->KeyFrameIndex = 0;
				particle->ElapsedTime = 0;
			}
			// Flags come from the keyframe being left and targets from the one after it, so each
			// keyframe's flags choose what animates over the following segment.
			ref var keyFrame = ref emitter.KeyFrames[particle->KeyFrameIndex];
			var flag = keyFrame.UpdateFlags;
			particle->KeyFrameIndex++;
			float lifeTime, variance, digit, r, g, b, a;
			ParticlesFlags flags;
			ref var keyFrame2 = ref emitter.KeyFrames[particle->KeyFrameIndex];

			lifeTime = particle->LifeTime;
			// digit is one over the seconds left until the target keyframe, so each delta lands on
			// its target then: current 0.2, target 1.0, StartTimePercent 0.5, LifeTime 2 and
			// ElapsedTime 0.4 give 0.8 / 0.6, about 1.33 per second.
			digit = 1.0f / (keyFrame2.StartTimePercent * lifeTime - particle->ElapsedTime);

			flags = flag;
			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				// Target colors are masked the same way InitParticle masked keyframe 0.
				r = keyFrame2.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (r + keyFrame2.ColorVariance.R * variance - particle->ColorR) * digit;
			}
			else
			{
				// A clear flag holds the channel at its current value for the segment.
				particle->DeltaColorR = 0;
			}
			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				g = keyFrame2.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (g + keyFrame2.ColorVariance.G * variance - particle->ColorG) * digit;
			}
			else
			{
				particle->DeltaColorG = 0;
			}
			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				b = keyFrame2.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (b + keyFrame2.ColorVariance.B * variance - particle->ColorB) * digit;
			}
			else
			{
				particle->DeltaColorB = 0;
			}
			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				a = keyFrame2.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (a + keyFrame2.ColorVariance.A * variance - particle->ColorA) * digit;
			}
			else
			{
				particle->DeltaColorA = 0;
			}
			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeX = (keyFrame2.Size.X + keyFrame2.SizeVariance.X * variance - particle->SizeX) * digit;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}
			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				variance = 1.0f - random.NextFloat() * 2.0f;
				particle->DeltaSizeY = (keyFrame2.Size.Y + keyFrame2.SizeVariance.Y * variance - particle->SizeY) * digit;
			}
			else
			{
				particle->DeltaSizeY = 0;
			}
			// This variance is drawn whether or not the Frame flag is set, so the random sequence
			// does not depend on the flag.
			variance = 1.0f - random.NextFloat() * 2.0f;
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (keyFrame2.Frame + keyFrame2.FrameVariance * variance - particle->Frame) * digit;
			}
			else
			{
				// Without the Frame flag, FrameSpeed is re-rolled from the emitter's speed and
				// variance instead of interpolated.
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * variance;
			}
			return true;
		}
	}
	#endregion
}
