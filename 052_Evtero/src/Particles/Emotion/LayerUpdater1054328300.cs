/*
 * Updates one layer's particle pool for each frame. It first ages and steps the live particles and
 * removes expired ones by moving the last live particle into the freed slot. It then spawns burst
 * particles queued on each emitter context, and after that continuous particles at the
 * environment's emission rate. Particles are packed as Particle14139464 structs in the layer's
 * byte buffer, and ParticlesCount marks the live prefix. InitParticle seeds a particle,
 * NextKeyFrame sets per-second rates toward the next keyframe, ProcessLifeTime advances the
 * particle's clock and reports whether that keyframe is still ahead, and StepParticle applies the
 * rates and forces. The passed XorshiftRandom supplies the random draws here, so changing the
 * order or number of draws changes the results for a given seed.
 */
using System;

namespace Evtero.Particles.Emotion
{
public class LayerUpdater1054328300 : LayerUpdater
{
	/// <summary>
	/// Byte stride of one particle, matching the struct that Update reads ParticlesData as.
	/// </summary>
	public override unsafe int ParticleSize { get { return sizeof( Particle14139464 ); } }

	/// <summary>
	/// Fills every field of a fresh particle from the emitter, keyframe 0 and the emitter context.
	/// Update passes delta as 0 for burst particles and as the leftover time times framerate for
	/// continuous ones, which places the emit point that far back along the emitter's motion this
	/// frame.
	/// </summary>
	protected unsafe void InitParticle( Evtero.Utils.XorshiftRandom random, Layer layer, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle14139464* particle, float delta )
{
	ref Emitter emitter = ref layer.Emitter;
	// LifeTime
	float randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * randomValueSigned;

	particle->KeyFrameIndex = 0;
	particle->ElapsedTime = 0.0f;

	Vector2D randomValue;

	// Position
	Vector2D directionLine = default;
	// EmitPosition = Position + (PrevPosition - Position) * delta. With Position (10,0),
	// PrevPosition (0,0) and delta 0.25, it is (7.5,0).
	Vector2D.Subtract( in emitterContext.PrevPosition, in emitterContext.Position, out directionLine );
	Vector2D.Multiply( in directionLine, delta, out directionLine );
	Vector2D.Add( in emitterContext.Position, in directionLine, out particle->EmitPosition );

	Vector2D emitPosition;
	layer.EmitterFunction.Emit( random, in layer.EmitterFunctionParameters, out emitPosition );
	
	// The raw X and Y draws are kept in randomValue because the color-mask pixel below is picked
	// with the same values, which ties a particle's mask sample to its position jitter.
	randomValue.X = random.NextFloat();
	emitPosition.X += (randomValue.X * 2.0f - 1.0f) * emitter.PositionVariance.X;
	emitPosition.X += emitter.EmitterPosition.X - origin.X;

	randomValue.Y = random.NextFloat();
	emitPosition.Y += (randomValue.Y * 2.0f - 1.0f) * emitter.PositionVariance.Y;
	emitPosition.Y += emitter.EmitterPosition.Y - origin.Y;

	// The local offset goes through the 2x2 part of the transform only. The world anchor stays in
	// EmitPosition, and RenderPosition is the sum of the two.
	particle->Position.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
	particle->Position.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

	particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
	particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

	// Direction
	emitPosition.X += emitter.DirectionOrigin.X;
	emitPosition.Y += emitter.DirectionOrigin.Y;
	if ( emitPosition.X != 0.0f || emitPosition.Y != 0.0f )
	{
		Vector2D.Normalize( in emitPosition, out emitPosition );
	}
	particle->Direction.X = transform.A * emitPosition.X + transform.B * emitPosition.Y;
	particle->Direction.Y = transform.C * emitPosition.X + transform.D * emitPosition.Y;

	// Speed
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	float speed = emitter.Speed + emitter.SpeedVariance * randomValueSigned;
	particle->Direction.X *= speed;
	particle->Direction.Y *= speed;

	// RadialAccel
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * randomValueSigned;

	// TangentialAccel
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * randomValueSigned;

	// DirectionInheritance
	particle->Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
	particle->Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;

	// Map Mask
	int mx = (int)(randomValue.X * (emitter.ColorMaskImageSize.Width - 1));
	int my = (int)(randomValue.Y * (emitter.ColorMaskImageSize.Height - 1));
	uint* colorMaskImage = (uint*)emitter.ColorMaskImage;
	colorMaskImage += mx + my * emitter.ColorMaskImageSize.Width;
	Color colorMask;
	colorMask.Argb = *colorMaskImage;

	ColorF colorMaskF;
	// Byte channels become 0..1, so 128 becomes about 0.502.
	const float inv255 = (1.0f / 0xff);
	colorMaskF.R = colorMask.R * inv255;
	colorMaskF.G = colorMask.G * inv255;
	colorMaskF.B = colorMask.B * inv255;
	colorMaskF.A = colorMask.A * inv255;

	// Color
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	// For each channel, the keyframe 0 color is masked, then blended with the context color by
	// ColorInheritance, then jittered. With color 1, mask 0.5, inheritance 0.25 and context 1, the
	// result is 0.5*0.75 + 0.25 = 0.625. The mask is stored so NextKeyFrame applies it to later
	// targets as well.
	particle->ColorR = layer.KeyFrames[ 0 ].Color.R;
	particle->ColorMaskR = colorMaskF.R;
	particle->ColorR *= colorMaskF.R;
	particle->ColorR = particle->ColorR * (1.0f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
	particle->ColorR += layer.KeyFrames[ 0 ].ColorVariance.R * randomValueSigned;

	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->ColorG = layer.KeyFrames[ 0 ].Color.G;
	particle->ColorMaskG = colorMaskF.G;
	particle->ColorG *= colorMaskF.G;
	particle->ColorG = particle->ColorG * (1.0f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
	particle->ColorG += layer.KeyFrames[ 0 ].ColorVariance.G * randomValueSigned;

	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->ColorB = layer.KeyFrames[ 0 ].Color.B;
	particle->ColorMaskB = colorMaskF.B;
	particle->ColorB *= colorMaskF.B;
	particle->ColorB = particle->ColorB * (1.0f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
	particle->ColorB += layer.KeyFrames[ 0 ].ColorVariance.B * randomValueSigned;

	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->ColorA = layer.KeyFrames[ 0 ].Color.A;
	particle->ColorMaskA = colorMaskF.A;
	particle->ColorA *= colorMaskF.A;
	particle->ColorA = particle->ColorA * (1.0f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
	particle->ColorA += layer.KeyFrames[ 0 ].ColorVariance.A * randomValueSigned;

	// Size
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	// Only the X size is tracked, and RenderSizeX mirrors it.
	particle->SizeX = layer.KeyFrames[ 0 ].Size.X;
	particle->SizeX = particle->SizeX * (1.0f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
	particle->SizeX += layer.KeyFrames[ 0 ].SizeVariance.X * randomValueSigned;
	particle->RenderSizeX = particle->SizeX;

	// Rotation
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->Rotate = layer.KeyFrames[ 0 ].Rotate + layer.KeyFrames[ 0 ].RotateVariance * randomValueSigned;

	// Frame
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	particle->Frame = layer.KeyFrames[ 0 ].Frame + layer.KeyFrames[ 0 ].FrameVariance * randomValueSigned;

	// FrameSpeed
	randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
	// NextKeyFrame, which runs right after InitParticle in Update, overwrites this value.
	particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValueSigned;
}

	/// <summary>
	/// frameTime is in milliseconds. A value of 16 gives 0.016 s and a framerate of 62.5.
	/// </summary>
	public override unsafe void Update( Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, in Vector2D scale, float frameTime )
	{
		float timeInSeconds = frameTime * 0.001f;
		float framerate = 1.0f / timeInSeconds;

		layer.ElapsedTime += timeInSeconds;

		// The buffer is pinned only inside this block, so no particle pointer may be kept after
		// it.
		fixed (byte* dataPtr = layer.ParticlesData)
		{
			var particles = (Particle14139464*)dataPtr;
			PhysicsEnvironmentContext environmentContext;
			environmentContext.ElapsedTime = layer.ElapsedTime;
			// Gravity and wind are scaled per axis once per frame into a context that every
			// StepParticle call shares.
			TransformPhysicsParameters( in layer.PhysicsEnvironment, scale, &environmentContext );

			// Update particles.
			for ( int i = 0; i < layer.ParticlesCount; i++ )
			{
				if ( ProcessLifeTime( &(particles[ i ]), layer.KeyFrames, timeInSeconds ) )
				{
					StepParticle( in layer.PhysicsEnvironment, &environmentContext, &(particles[ i ]), timeInSeconds );
				}
				else
				{
					// The particle's clock has passed its keyframe. If it has no next keyframe,
					// the last live particle is copied into its slot.
					if ( !NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &(particles[ i ]) ) )
					{
						layer.ParticlesCount--;
						particles[ i ] = particles[ layer.ParticlesCount ];
					}
					else
					{
						// This undoes the time that ProcessLifeTime just added, because the retry
						// below adds it again against the new keyframe.
						particles[ i ].ElapsedTime -= timeInSeconds;
					}
					// Slot i is processed again. It now holds either the moved particle, which has
					// not been updated this frame, or the same particle on its new keyframe.
					i--;
				}
			}

			// Spawn new particles.
			layer.EmitterFunction.Prepare( in layer.EmitterFunctionParameters );
			EmitterContext[] emitterContexts = layer.EmitterContexts;
			// The limit is the smaller of ParticleLimit and Capacity, and the spawn loops write
			// only below it.
			uint particleLimit = (uint)layer.EmitterEnvironment.ParticleLimit;

			if ( particleLimit > layer.Capacity )
				particleLimit = layer.Capacity;

			for ( int i = 0; i < layer.EmittersCount; i++ )
			{
				ref EmitterContext emitterContext = ref emitterContexts[ i ];
				// Bursts drain EmitParticleCount. Whatever is left when the limit is hit waits for
				// a later frame. These particles are not stepped this frame, and they are counted
				// whatever NextKeyFrame returns.
				while ( emitterContext.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit )
				{
					InitParticle( random, layer, ref emitterContext, in origin, in transform, &(particles[ layer.ParticlesCount ]), 0.0f );

					NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &(particles[ layer.ParticlesCount ]) );

					layer.ParticlesCount++;

					emitterContext.EmitParticleCount--;
				}
			}

			// Continuously emission.
			ref EmitterEnvironment environment = ref layer.EmitterEnvironment;
			// EmissionRate is seconds per particle, since the counter below accumulates seconds
			// and pays emitRate for each particle. A value of zero or less turns continuous
			// emission off.
			float emitRate = environment.EmissionRate;
			if ( emitRate <= 0.0f )
				return;

			for ( int i = 0; i < layer.EmittersCount; i++ )
			{
				ref EmitterContext emitterContext = ref emitterContexts[ i ];
				ref float emitterElapsedTime = ref emitterContext.ElapsedTime;
				float eleapsedTime = emitterElapsedTime += timeInSeconds;
				// A context that failed its probability roll never emits over time.
				if ( eleapsedTime < 0 )
					continue;
				// A Duration of -1 means the emitter never stops.
				if ( environment.Duration != -1 && eleapsedTime > environment.Duration )
					continue;

				// This applies only when a window narrower than 0..1 is set, and both bounds are
				// fractions of the context's LifeTime. With LifeTime 4, start 0.25 and end 0.5,
				// emission runs from 1 s to 2 s.
				if ( environment.StartEmitTimePercent != 0 || environment.EndEmitTimePercent != 1.0f )
				{
					float startEmitTime = environment.StartEmitTimePercent * emitterContext.LifeTime;
					float endEmitTime = environment.EndEmitTimePercent * emitterContext.LifeTime;
					if ( emitterContext.ElapsedTime < startEmitTime || emitterContext.ElapsedTime > endEmitTime )
						continue;
				}

				// EmitCount carries leftover seconds between frames. With rate 0.01, carry 0.004
				// and a 0.016 s frame, the counter is 0.02. That yields two particles with
				// leftovers 0.01 and 0, whose delta values are 0.625 and 0.
				float emitCounter = emitterContext.EmitCount + timeInSeconds;

				while ( emitCounter >= emitRate && layer.ParticlesCount < particleLimit )
				{
					emitCounter -= emitRate;
					InitParticle( random, layer, ref emitterContext, in origin, in transform, &(particles[ layer.ParticlesCount ]), emitCounter * framerate );

					NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &(particles[ layer.ParticlesCount ]) );

					// The new particle is stepped by its own leftover time so particles emitted
					// within one frame do not bunch together. If that time passes a keyframe, the
					// particle moves on to its next keyframe as a live particle does, and it is not
					// counted only when NextKeyFrame ends it.
					bool kept = ProcessLifeTime(&(particles[ layer.ParticlesCount ]), layer.KeyFrames, emitCounter);
					while (!kept && NextKeyFrame( random, in layer.Emitter, layer.KeyFrames, &(particles[ layer.ParticlesCount ]) ))
						kept = ProcessLifeTime(&(particles[ layer.ParticlesCount ]), layer.KeyFrames, 0);
					// A particle that was not kept is not counted, so the next iteration
					// overwrites its slot.
					if ( kept )
					{
						StepParticle( in layer.PhysicsEnvironment, &environmentContext, &(particles[ layer.ParticlesCount ]), emitCounter );

						layer.ParticlesCount++;
					}
				}
				// When the limit stops emission, the backlog is cut below one interval so it does
				// not flood out once room frees. For example, 0.035 % 0.01 leaves 0.005.
				if ( emitCounter >= emitRate )
					emitCounter %= emitRate;

				emitterContext.EmitCount = emitCounter;
			}
		}
	}


	/// <summary>
	/// Ages the particle, then reports whether it is still before the start time of the keyframe it
	/// is heading to (StartTimePercent × LifeTime). Passing 0 rechecks without aging.
	/// </summary>
	protected unsafe bool ProcessLifeTime( Particle14139464* particle, KeyFrame2[] keyFrames, float timeInSeconds )
	{
		particle->ElapsedTime += timeInSeconds;

		return particle->ElapsedTime < keyFrames[ particle->KeyFrameIndex ].StartTimePercent * particle->LifeTime;
	}

	protected unsafe void TransformPhysicsParameters( in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context )
	{
		Vector2D.Multiply( in scale, in environment.Gravity, out context->Gravity );
		Vector2D.Multiply( in scale, in environment.Wind, out context->Wind );
	}

	/// <summary>
	/// Property rates are applied linearly, then forces update the velocity (Direction) before the
	/// velocity moves Position. Wind shifts Position directly and does not build up in the
	/// velocity.
	/// </summary>
	protected unsafe void StepParticle( in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle14139464* particle, float timeInSeconds )
	{
		particle->ColorR += particle->DeltaColorR * timeInSeconds;
		particle->ColorG += particle->DeltaColorG * timeInSeconds;
		particle->ColorB += particle->DeltaColorB * timeInSeconds;
		particle->ColorA += particle->DeltaColorA * timeInSeconds;
		particle->SizeX += particle->DeltaSizeX * timeInSeconds;
		particle->RenderSizeX = particle->SizeX;
		particle->Rotate += particle->DeltaRotate * timeInSeconds;
		particle->Frame += timeInSeconds * particle->FrameSpeed;

		Vector2D force = Vector2D.Zero;

		// Radial and tangential forces need a direction from the local origin, so a particle
		// sitting exactly at it gets neither.
		if ( particle->Position.X != 0 || particle->Position.Y != 0 )
		{
			Vector2D radialVector = default;
			Vector2D.Normalize( in particle->Position, out radialVector );

			// Rotates the radial vector by a quarter turn, so (1,0) becomes (0,-1).
			Vector2D tangentialVector = new Vector2D( radialVector.Y, -radialVector.X );
			radialVector.X *= particle->RadialAccel;
			radialVector.Y *= particle->RadialAccel;
			tangentialVector.X *= particle->TangentialAccel;
			tangentialVector.Y *= particle->TangentialAccel;

			force.X = radialVector.X + tangentialVector.X;
			force.Y = radialVector.Y + tangentialVector.Y;
		}

		force.X += context->Gravity.X;
		force.Y += context->Gravity.Y;

		Vector2D magnetic;
		// The pull is proportional to the particle's world-space offset from MagneticPoint.
		magnetic.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
		magnetic.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;

		Vector2D.Add( in force, in magnetic, out force );

		Vector2D resistance;
		// Drag is proportional to the velocity and opposes it.
		resistance.X = -particle->Direction.X * physicsEnvironment.AirResistance;
		resistance.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;

		Vector2D.Add( in force, in resistance, out force );

		particle->Direction.X += force.X * timeInSeconds;
		particle->Direction.Y += force.Y * timeInSeconds;


		particle->Position.X += particle->Direction.X * timeInSeconds;
		particle->Position.Y += particle->Direction.Y * timeInSeconds;

		particle->Position.X += context->Wind.X * timeInSeconds;
		particle->Position.Y += context->Wind.Y * timeInSeconds;

		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		// The blend weight grows with age: half of LifeTime with a multiplier of 0.5 gives 0.25.
		// Only RenderPosition is blended, so the next step rebuilds it from the unblended
		// Position.
		float blendAlpha = particle->ElapsedTime / particle->LifeTime * physicsEnvironment.BlendAlphaMultiplier;
		Vector2D.Mix( in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendAlpha, out particle->RenderPosition );
	}

	/// <summary>
	/// Advances KeyFrameIndex and sets per-second rates so that each flagged property reaches the
	/// new keyframe's jittered target when the clock hits that keyframe's start. The flags come
	/// from the keyframe being left, and unflagged properties get a zero rate and hold their
	/// values. Color targets are scaled by the particle's stored mask. Draws happen only for
	/// flagged properties, so the flags change the random sequence.
	/// </summary>
	protected unsafe bool NextKeyFrame( Evtero.Utils.XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle14139464* particle )
	{
		// After the last keyframe the particle either ends or, with Loopback, starts again from
		// keyframe 0 with its clock reset. Its current values are kept and blended toward keyframe
		// 1. A particle with no lifetime ends even with Loopback.
		if ( particle->KeyFrameIndex >= keyframes.Length - 1 )
		{
			if ( !emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0.0f )
				return false;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0.0f;
		}

		ref KeyFrame2 oldKeyfFrame = ref keyframes[ particle->KeyFrameIndex ];

		ParticlesFlags updateFlags = oldKeyfFrame.UpdateFlags;
		particle->KeyFrameIndex++;

		ref KeyFrame2 keyframe = ref keyframes[ particle->KeyFrameIndex ];

		// This is the reciprocal of the seconds left. With LifeTime 2, start 0.5 and elapsed 0.2,
		// 0.8 s remain, so invFrames is 1.25. A color moving from 0.2 to 1.0 then changes at 1.0
		// per second.
		float invFrames = 1.0f / (keyframe.StartTimePercent * particle->LifeTime - particle->ElapsedTime);
		
		float randomValueSigned;
		float finalValue;

		if ( (updateFlags & ParticlesFlags.ColorR) != 0 )
		{
			randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
			finalValue = keyframe.Color.R * particle->ColorMaskR;
			particle->DeltaColorR = (finalValue + keyframe.ColorVariance.R * randomValueSigned - particle->ColorR) * invFrames;
		}
		else
		{
			particle->DeltaColorR = 0;
		}

		if ( (updateFlags & ParticlesFlags.ColorG) != 0 ) 
		{
			randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
			finalValue = keyframe.Color.G * particle->ColorMaskG;
			particle->DeltaColorG = (finalValue + keyframe.ColorVariance.G * randomValueSigned - particle->ColorG) * invFrames;
		}
		else
		{
			particle->DeltaColorG = 0;
		}

		if ( (updateFlags & ParticlesFlags.ColorB) != 0 )
		{
			randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
			finalValue = keyframe.Color.B * particle->ColorMaskB;
			particle->DeltaColorB = (finalValue + keyframe.ColorVariance.B * randomValueSigned - particle->ColorB) * invFrames;
		}
		else
		{
			particle->DeltaColorB = 0;
		}

		if ( (updateFlags & ParticlesFlags.ColorA) != 0 )
		{
			randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
			finalValue = keyframe.Color.A * particle->ColorMaskA;
			particle->DeltaColorA = (finalValue + keyframe.ColorVariance.A * randomValueSigned - particle->ColorA) * invFrames;
		}
		else
		{
			particle->DeltaColorA = 0;
		}

		if ( (updateFlags & ParticlesFlags.SizeX) != 0 )
		{
			randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
			particle->DeltaSizeX = (keyframe.Size.X + keyframe.SizeVariance.X * randomValueSigned - particle->SizeX) * invFrames;
		}
		else
		{
			particle->DeltaSizeX = 0;
		}

		if ( (updateFlags & ParticlesFlags.Rotate) != 0 )
		{
			randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
			particle->DeltaRotate = (keyframe.Rotate + keyframe.RotateVariance * randomValueSigned - particle->Rotate) * invFrames;
		}
		else
		{
			particle->DeltaRotate = 0;
		}

		// Frame
		randomValueSigned = 1.0f - random.NextFloat() * 2.0f;
		// The draw is made before the branch because both branches use it. With the flag set,
		// FrameSpeed is chosen so Frame reaches its target; otherwise it falls back to the
		// emitter's jittered speed.
		if ( (updateFlags & ParticlesFlags.Frame) != 0 )
		{ 
			particle->FrameSpeed = (keyframe.Frame + keyframe.FrameVariance * randomValueSigned - particle->Frame) * invFrames;
		}
		else
		{
			particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * randomValueSigned;
		}

		return true;
	}
}
}
