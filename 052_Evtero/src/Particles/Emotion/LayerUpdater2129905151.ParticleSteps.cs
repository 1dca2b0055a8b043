/*
 * Moves one particle through its keyframed life. ProcessLifeTime ages the particle and reports
 * whether it is still before the start of its target keyframe. StepParticle integrates color,
 * size, frame and motion for one time step. When the target is reached, NextKeyFrame moves the
 * index on and sets per-second rates that carry each animated value to the following keyframe by
 * that keyframe's start time. TransformPhysicsParameters must fill the shared context before
 * StepParticle reads its gravity and wind.
 */
using Evtero.Utils;

using System.Runtime.CompilerServices;

using static System.Math;

namespace Evtero.Particles.Emotion;

partial class LayerUpdater2129905151
{
	/// <summary>
	/// KeyFrameIndex names the keyframe being moved toward, since NextKeyFrame increments it. The
	/// particle stays in its current segment while its age is below that keyframe's
	/// StartTimePercent times LifeTime. For example, with a start of 0.5 and a lifetime of 4, the
	/// result is true until 2 seconds.
	/// </summary>
	protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds)
	{
		particle->ElapsedTime += timeInSeconds;
		return particle->ElapsedTime < (keyFrames[particle->KeyFrameIndex].StartTimePercent * particle->LifeTime);
	}

	/// <summary>
	/// Only gravity and wind are scaled into the context; the other physics values are read
	/// unscaled from the environment.
	/// </summary>
	protected unsafe void TransformPhysicsParameters(in PhysicsEnvironment environment, in Vector2D scale, PhysicsEnvironmentContext* context)
	{
		Vector2D.Multiply(in scale, in environment.Gravity, out context->Gravity);
		Vector2D.Multiply(in scale, in environment.Wind, out context->Wind);
	}

	/// <summary>
	/// Position is local to EmitPosition, and Direction is the velocity. Colors, sizes and frame
	/// change linearly at the rates NextKeyFrame set.
	/// </summary>
	protected unsafe void StepParticle(in PhysicsEnvironment physicsEnvironment, PhysicsEnvironmentContext* context, Particle15974472* particle, float timeInSeconds)
	{
		particle->ColorR += particle->DeltaColorR * timeInSeconds;
		particle->ColorG += particle->DeltaColorG * timeInSeconds;
		particle->ColorB += particle->DeltaColorB * timeInSeconds;
		particle->ColorA += particle->DeltaColorA * timeInSeconds;

		particle->SizeX += particle->DeltaSizeX * timeInSeconds;
		particle->RenderSizeX = particle->SizeX;
		particle->SizeY += particle->DeltaSizeY * timeInSeconds;
		particle->RenderSizeY = particle->SizeY;
		particle->Frame += timeInSeconds * particle->FrameSpeed;

		Vector2D localGravity = Vector2D.Zero;

		// Radial acceleration points along the normalized local position. Tangential acceleration
		// uses that vector turned by 90 degrees, (y, -x). At the exact emit point there is no
		// direction, so both are skipped.
		if (particle->Position.X != 0 || particle->Position.Y != 0)
		{
            Vector2D norm = default;
			Vector2D.Normalize(in particle->Position, out norm);
			Vector2D c = new Vector2D(norm.Y, -norm.X);
			norm.X *= particle->RadialAccel;
			norm.Y *= particle->RadialAccel;
			c.X *= particle->TangentialAccel;
			c.Y *= particle->TangentialAccel;
            localGravity.X = norm.X + c.X;
            localGravity.Y = norm.Y + c.Y;
		}

        localGravity.X += context->Gravity.X;
        localGravity.Y += context->Gravity.Y;

        Vector2D magneticDirection;
		// Pulls toward MagneticPoint in proportion to distance, measured from the particle's
		// absolute position (EmitPosition plus Position).
		magneticDirection.X = (physicsEnvironment.MagneticPoint.X - particle->EmitPosition.X - particle->Position.X) * physicsEnvironment.MagneticForce;
		magneticDirection.Y = (physicsEnvironment.MagneticPoint.Y - particle->EmitPosition.Y - particle->Position.Y) * physicsEnvironment.MagneticForce;
		Vector2D.Add(in localGravity, in magneticDirection, out localGravity);

        Vector2D airResistanceDirection;
		// Drag opposes the current velocity and scales with its size.
		airResistanceDirection.X = -particle->Direction.X * physicsEnvironment.AirResistance;
		airResistanceDirection.Y = -particle->Direction.Y * physicsEnvironment.AirResistance;
		Vector2D.Add(in localGravity, in airResistanceDirection, out localGravity);

		// Velocity is updated before position, so this step's position change already uses the new
		// velocity.
		particle->Direction.X += localGravity.X * timeInSeconds;
		particle->Direction.Y += localGravity.Y * timeInSeconds;
		particle->Position.X += particle->Direction.X * timeInSeconds;
		particle->Position.Y += particle->Direction.Y * timeInSeconds;

		// Wind moves the position directly and is never added to the velocity, so it does not
		// build up over time.
		particle->Position.X += context->Wind.X * timeInSeconds;
		particle->Position.Y += context->Wind.Y * timeInSeconds;

		// RenderPosition is rebuilt from EmitPosition and Position on every step, so the blend and
		// the path offset below never build up across frames.
		particle->RenderPosition.X = particle->EmitPosition.X + particle->Position.X;
		particle->RenderPosition.Y = particle->EmitPosition.Y + particle->Position.Y;

		// The factor grows with age. For example, at 1 of 4 seconds with a multiplier of 0.5,
		// 0.125 is passed to Mix.
		float blendPosInterpolation = (particle->ElapsedTime / particle->LifeTime) * physicsEnvironment.BlendAlphaMultiplier;
		Vector2D.Mix(in particle->RenderPosition, in physicsEnvironment.BlendPosition, blendPosInterpolation, out particle->RenderPosition);

		float plannedPathInterpolation = particle->ElapsedTime / particle->LifeTime;
		Vector2D plannedPath = default;
		Vector2D.CubicBezierInterpolation(in physicsEnvironment.StartPoint, in physicsEnvironment.CPoint1, in physicsEnvironment.CPoint2, in physicsEnvironment.EndPoint, plannedPathInterpolation, out plannedPath);
		Vector2D.Add(in particle->RenderPosition, in plannedPath, out particle->RenderPosition);
	}

	protected unsafe bool NextKeyFrame(XorshiftRandom random, in Emitter emitter, KeyFrame2[] keyframes, Particle15974472* particle)
	{
		// Past the last keyframe, the particle ends unless the emitter loops and there are at
		// least two keyframes with a positive lifetime. On a loop, age and index restart at zero.
		if (particle->KeyFrameIndex >= (keyframes.Length - 1))
		{
			if (!emitter.Loopback || keyframes.Length < 2 || particle->LifeTime <= 0)
				return false;

			particle->KeyFrameIndex = 0;
			particle->ElapsedTime = 0;
		}

		ref KeyFrame2 cur = ref keyframes[particle->KeyFrameIndex];
		// The flags of the keyframe being left decide which channels animate toward the next
		// keyframe.
		ParticlesFlags flags = cur.UpdateFlags;
		particle->KeyFrameIndex++;

		ref KeyFrame2 next = ref keyframes[particle->KeyFrameIndex];
		// This is the reciprocal of the seconds left until the next keyframe starts. For example,
		// with the next start at 0.5 of a 2-second life and an age of 0.6, the value is 1/0.4 =
		// 2.5. Moving R from 0.2 to 1.0 then gives a rate of 0.8 × 2.5 = 2 per second, which
		// arrives exactly on time.
		float leftToNextTime = 1 / (next.StartTimePercent * particle->LifeTime - particle->ElapsedTime);

		{
			float f, c;

			if ((flags & ParticlesFlags.ColorR) != 0)
			{
				// 1 - 2r maps a random r in [0, 1] to [-1, 1] for the variance. The color target
				// is scaled by the mask sampled at birth.
				f = (1 - random.NextFloat() * 2);
				c = next.Color.R * particle->ColorMaskR;
				particle->DeltaColorR = (c + next.ColorVariance.R * f - particle->ColorR) * leftToNextTime;
			}
			else
			{
				particle->DeltaColorR = 0;
			}

			if ((flags & ParticlesFlags.ColorG) != 0)
			{
				f = (1 - random.NextFloat() * 2);
				c = next.Color.G * particle->ColorMaskG;
				particle->DeltaColorG = (c + next.ColorVariance.G * f - particle->ColorG) * leftToNextTime;
			}
			else
			{
				particle->DeltaColorG = 0;
			}

			if ((flags & ParticlesFlags.ColorB) != 0)
			{
				f = (1 - random.NextFloat() * 2);
				c = next.Color.B * particle->ColorMaskB;
				particle->DeltaColorB = (c + next.ColorVariance.B * f - particle->ColorB) * leftToNextTime;
			}
			else
			{
				particle->DeltaColorB = 0;
			}

			if ((flags & ParticlesFlags.ColorA) != 0)
			{
				f = (1 - random.NextFloat() * 2);
				c = next.Color.A * particle->ColorMaskA;
				particle->DeltaColorA = (c + next.ColorVariance.A * f - particle->ColorA) * leftToNextTime;
			}
			else
			{
				particle->DeltaColorA = 0;
			}

			if ((flags & ParticlesFlags.SizeX) != 0)
			{
				f = (1 - random.NextFloat() * 2);
				particle->DeltaSizeX = (next.Size.X + next.SizeVariance.X * f - particle->SizeX) * leftToNextTime;
			}
			else
			{
				particle->DeltaSizeX = 0;
			}

			if ((flags & ParticlesFlags.SizeY) != 0)
			{
				f = (1 - random.NextFloat() * 2);
				particle->DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * f - particle->SizeY) * leftToNextTime;
			}
			else
			{
				particle->DeltaSizeY = 0;
			}

			// This value is drawn before the flag test, so one draw is used whether or not Frame
			// is set. Without the flag, FrameSpeed is re-rolled from the emitter's base speed.
			f = (1 - random.NextFloat() * 2);
			if ((flags & ParticlesFlags.Frame) != 0)
			{
				particle->FrameSpeed = (next.Frame + next.FrameVariance * f - particle->Frame) * leftToNextTime;
			}
			else
			{
				particle->FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * f;
			}
		}
        return true;
	}
}
