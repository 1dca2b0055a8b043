/*
 * Runs a 2D particle layer: each Update ages live particles, retires those past their last
 * keyframe, then spawns new ones from pending bursts and from a per-emitter timed rate. Particles
 * live in the layer's byte buffer, read as an array of Particle15974472 records, and removal swaps
 * the last record into the freed slot. InitParticle seeds a record, and NextKeyFrame turns the
 * next keyframe target into per-second rates. StepParticle then applies those rates along with the
 * forces, blending and turbulence. Every random draw comes from the XorshiftRandom passed in, so
 * the order of calls fixes which values each particle gets.
 */
using Evtero.Utils;
using System;
namespace Evtero.Particles.Emotion {
	public class LayerUpdater1072941052 : LayerUpdater {
		/// <summary>
		/// Gives the byte size of one record, the stride Update relies on when it reads
		/// ParticlesData as an array of Particle15974472.
		/// </summary>
		public override unsafe int ParticleSize {
			get {
				return sizeof(Particle15974472);
			}
		}
		/// <summary>
		/// Fills a new record at the emitter's position, placed back along the emitter's last move
		/// by the fraction delta. Travel is PrevPosition minus Position, so delta 0 puts it at the
		/// current position and delta 1 at the previous one.
		/// </summary>
		protected unsafe void InitParticle(Evtero.Utils.XorshiftRandom random, Emitter emitter, ref EmitterContext emitterContext, in Vector2D origin, in Matrix2D transform, Particle15974472* particle, float delta) {
			Vector2D emitterPosition;
			Vector2D emissionOffset;
			// t = 1 - 2r, so a draw r of 0.25 gives t 0.5; each base value gets its variance added
			// on both sides by the same pattern.
			float t = 1f - random.NextFloat() * 2f;
			(*particle).LifeTime = emitter.LifeTime + emitter.LifeTimeVariance * t;
			(*particle).KeyFrameIndex = 0;
			(*particle).ElapsedTime = 0f;
			Vector2D travel = default;
			Vector2D.Subtract(in emitterContext.PrevPosition, in emitterContext.Position, out travel);
			Vector2D.Multiply(in travel, delta, out travel);
			Vector2D.Add(in emitterContext.Position, in travel, out (*particle).EmitPosition);
			emitter.Function.Function(random, emitter, out emissionOffset);
			// The two draws set the random offset inside the PositionVariance box and are kept to
			// pick the color-mask pixel. That ties a particle's color to where it spawned: r =
			// 0.75 gives +0.5 × PositionVariance.X.
			emitterPosition.X = random.NextFloat();
			emissionOffset.X += (emitterPosition.X * 2f - 1f) * emitter.PositionVariance.X;
			emissionOffset.X += emitter.EmitterPosition.X - origin.X;
			emitterPosition.Y = random.NextFloat();
			emissionOffset.Y += (emitterPosition.Y * 2f - 1f) * emitter.PositionVariance.Y;
			emissionOffset.Y += emitter.EmitterPosition.Y - origin.Y;
			(*particle).Position.X = transform.A * emissionOffset.X + transform.B * emissionOffset.Y;
			(*particle).Position.Y = transform.C * emissionOffset.X + transform.D * emissionOffset.Y;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			t = 1f - random.NextFloat() * 2f;
			float dx, dy;
			// Angle is in degrees; the unit direction is rotated by the same transform and then
			// scaled by a randomized speed.
			MathHelper.CosSin(MathHelper.ToRadians(emitter.Angle + emitter.AngleVariance * t), out dx, out dy);
			(*particle).Direction.X = transform.A * dx + transform.B * dy;
			(*particle).Direction.Y = transform.C * dx + transform.D * dy;
			t = 1f - random.NextFloat() * 2f;
			float speed = emitter.Speed + emitter.SpeedVariance * t;
			(*particle).Direction.X *= speed;
			(*particle).Direction.Y *= speed;
			t = 1f - random.NextFloat() * 2f;
			(*particle).RadialAccel = emitter.RadialAccel + emitter.RadialAccelVariance * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).TangentialAccel = emitter.TangentialAccel + emitter.TangentialAccelVariance * t;
			(*particle).Direction.X += emitterContext.Direction.X * emitter.SpeedInheritance;
			(*particle).Direction.Y += emitterContext.Direction.Y * emitter.SpeedInheritance;
			// Pixel lookup is row-major with a stride of Width, one uint per pixel. For example,
			// Width 64, Height 32 and draws of 0.5 give x 31, y 15 and index 31 + 15 × 64 = 991.
			int x = (int)(emitterPosition.X * (emitter.ColorMaskImageSize.Width - 1));
			int y = (int)(emitterPosition.Y * (emitter.ColorMaskImageSize.Height - 1));
			uint* colorMaskPtr = (uint*)emitter.ColorMaskImage;
			colorMaskPtr += x + y * emitter.ColorMaskImageSize.Width;
			Color colorMask;
			colorMask.Argb = *colorMaskPtr;
			ColorF colorMaskF;
			// Scales each byte channel to a float, so 255 maps to about 1.
			colorMaskF.R = colorMask.R * 0.003921569f;
			colorMaskF.G = colorMask.G * 0.003921569f;
			colorMaskF.B = colorMask.B * 0.003921569f;
			colorMaskF.A = colorMask.A * 0.003921569f;
			// Keyframe 0 color is masked, then blended with the context color by ColorInheritance
			// (0 keeps its own, 1 copies the context), then randomized. The mask is stored so
			// NextKeyFrame masks later targets too.
			t = 1f - random.NextFloat() * 2f;
			(*particle).ColorR = emitter.KeyFrames[0].Color.R;
			(*particle).ColorMaskR = colorMaskF.R;
			(*particle).ColorR *= colorMaskF.R;
			(*particle).ColorR = (*particle).ColorR * (1f - emitter.ColorInheritance) + emitterContext.Color.R * emitter.ColorInheritance;
			(*particle).ColorR += emitter.KeyFrames[0].ColorVariance.R * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).ColorG = emitter.KeyFrames[0].Color.G;
			(*particle).ColorMaskG = colorMaskF.G;
			(*particle).ColorG *= colorMaskF.G;
			(*particle).ColorG = (*particle).ColorG * (1f - emitter.ColorInheritance) + emitterContext.Color.G * emitter.ColorInheritance;
			(*particle).ColorG += emitter.KeyFrames[0].ColorVariance.G * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).ColorB = emitter.KeyFrames[0].Color.B;
			(*particle).ColorMaskB = colorMaskF.B;
			(*particle).ColorB *= colorMaskF.B;
			(*particle).ColorB = (*particle).ColorB * (1f - emitter.ColorInheritance) + emitterContext.Color.B * emitter.ColorInheritance;
			(*particle).ColorB += emitter.KeyFrames[0].ColorVariance.B * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).ColorA = emitter.KeyFrames[0].Color.A;
			(*particle).ColorMaskA = colorMaskF.A;
			(*particle).ColorA *= colorMaskF.A;
			(*particle).ColorA = (*particle).ColorA * (1f - emitter.ColorInheritance) + emitterContext.Color.A * emitter.ColorInheritance;
			(*particle).ColorA += emitter.KeyFrames[0].ColorVariance.A * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).SizeX = emitter.KeyFrames[0].Size.X;
			(*particle).SizeX = (*particle).SizeX * (1f - emitter.SizeInheritance) + emitterContext.Size.X * emitter.SizeInheritance;
			(*particle).SizeX += emitter.KeyFrames[0].SizeVariance.X * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).SizeY = emitter.KeyFrames[0].Size.Y;
			(*particle).SizeY = (*particle).SizeY * (1f - emitter.SizeInheritance) + emitterContext.Size.Y * emitter.SizeInheritance;
			(*particle).SizeY += emitter.KeyFrames[0].SizeVariance.Y * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).Frame = emitter.KeyFrames[0].Frame + emitter.KeyFrames[0].FrameVariance * t;
			t = 1f - random.NextFloat() * 2f;
			(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
		}
		/// <summary>
		/// frameTime is in milliseconds. beatTime converts a leftover time into a fraction of the
		/// frame for InitParticle's delta.
		/// </summary>
		public override unsafe void Update(Layer layer, Evtero.Utils.XorshiftRandom random, in Vector2D origin, in Matrix2D transform, float frameTime) {
			float frameTimeInSeconds = frameTime * 0.001f;
			float beatTime = 1f / frameTimeInSeconds;
			fixed (byte* particlesPtr = layer.ParticlesData) {
				Particle15974472* particles = (Particle15974472*)particlesPtr;
				Emitter description = layer.Emitter;
				EmitterContext[] contexts = layer.EmitterContexts;
				uint particleLimit = (uint)description.ParticleLimit;
				// Clamping to Capacity keeps every spawn write inside the particle buffer.
				if (particleLimit > layer.Capacity) {
					particleLimit = layer.Capacity;
				}
				// A particle that reached its segment end is handled in place and i is stepped
				// back. After a keyframe advance, the same particle is re-run against its new
				// segment. After a removal, the record swapped in from the end is processed
				// instead.
				for (int i = 0; i < layer.ParticlesCount; i++) {
					if (this.ProcessLifeTime(&particles[i], description.KeyFrames, frameTimeInSeconds)) {
						this.StepParticle(description, &particles[i], frameTimeInSeconds);
					} else {
						if (!this.NextKeyFrame(random, description, &particles[i])) {
							layer.ParticlesCount--;
							particles[i] = particles[layer.ParticlesCount];
						}
						else
						{
							// Undoes the time ProcessLifeTime just added, since the re-run adds it
							// again. On a loop-back the age becomes -frameTime and returns to 0.
							particles[i].ElapsedTime -= frameTimeInSeconds;
						}

						i--;
					}
				}
				// Burst emission: pending EmitParticleCount particles spawn at the current
				// position with delta 0 and are not aged this frame.
				for (int i = 0; i < layer.EmittersCount; i++) {
					ref EmitterContext context = ref contexts[i];
					while (context.EmitParticleCount > 0 && layer.ParticlesCount < particleLimit) {
						this.InitParticle(random, description, ref context, origin, transform, &particles[layer.ParticlesCount], 0);
						this.NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
						layer.ParticlesCount++;
						context.EmitParticleCount--;
					}
				}
				float emissionTime = description.EmissionRate;
				if (emissionTime > 0f) {
					for (int i = 0; i < layer.EmittersCount; i++) {
						ref EmitterContext context = ref contexts[i];
						context.ElapsedTime += frameTimeInSeconds;
						// A Duration of -1 means unlimited; past Duration a context stops
						// emitting, although its ElapsedTime keeps growing.
						if (description.Duration != -1 && context.ElapsedTime > description.Duration) {
							continue;
						}
						// Emission is confined to a window measured as a fraction of the context's
						// lifetime. For example, 0.2 and 0.8 with LifeTime 10 emit from 2 s to
						// before 8 s.
						float startEmitTime = description.StartEmitTimePercent * context.LifeTime;
						float endEmitTime = description.EndEmitTimePercent * context.LifeTime;
						if (context.ElapsedTime >= startEmitTime && context.ElapsedTime < endEmitTime) {
							// EmitCount carries the unspent time from earlier frames. Example: 16
							// ms frames, EmissionRate 0.005 and carry 0 emit three particles, with
							// leftovers 0.011, 0.006 and 0.001. Their deltas are 0.6875, 0.375 and
							// 0.0625, and 0.001 carries over.
							float time = context.EmitCount + frameTimeInSeconds;
							while (time >= emissionTime && layer.ParticlesCount < particleLimit) {
								time -= emissionTime;
								this.InitParticle(random, description, ref context, origin, transform, &particles[layer.ParticlesCount], time * beatTime);
								this.NextKeyFrame(random, description, &particles[layer.ParticlesCount]);
								// Each new particle is aged by the leftover time. If that already
								// passes its first segment, the count is not bumped, and the slot
								// is overwritten by the next spawn.
								if (this.ProcessLifeTime(&particles[layer.ParticlesCount], description.KeyFrames, time)) {
									this.StepParticle(description, &particles[layer.ParticlesCount], time);
									layer.ParticlesCount++;
								}
							}
							// Reached only when the limit stopped the loop; the backlog is cut to
							// less than one interval.
							if (time >= emissionTime) {
								time %= emissionTime;
							}
							context.EmitCount = time;
						}
					}
				}
			}
		}
		/// <summary>
		/// Adds the elapsed time and reports whether the particle is still before the start of its
		/// target keyframe. That start is StartTimePercent × LifeTime, so 0.5 of a 2 s life ends
		/// the segment at 1 s.
		/// </summary>
		protected unsafe bool ProcessLifeTime(Particle15974472* particle, KeyFrame2[] keyFrames, float timeInSeconds) {
			(*particle).ElapsedTime += timeInSeconds;
			return (*particle).ElapsedTime < keyFrames[(*particle).KeyFrameIndex].StartTimePercent * (*particle).LifeTime;
		}
		/// <summary>
		/// Moves color, size and frame along the rates set by NextKeyFrame, then integrates
		/// velocity and position. RenderSize is copied fresh from Size each step so turbulence
		/// never builds up.
		/// </summary>
		protected unsafe void StepParticle(Emitter description, Particle15974472* particle, float timeInSeconds) {
			(*particle).ColorR += (*particle).DeltaColorR * timeInSeconds;
			(*particle).ColorG += (*particle).DeltaColorG * timeInSeconds;
			(*particle).ColorB += (*particle).DeltaColorB * timeInSeconds;
			(*particle).ColorA += (*particle).DeltaColorA * timeInSeconds;
			(*particle).SizeX += (*particle).DeltaSizeX * timeInSeconds;
			(*particle).RenderSizeX = (*particle).SizeX;
			(*particle).SizeY += (*particle).DeltaSizeY * timeInSeconds;
			(*particle).RenderSizeY = (*particle).SizeY;
			(*particle).Frame += timeInSeconds * (*particle).FrameSpeed;
			Vector2D travel = Vector2D.Zero;
			Vector2D tanV;
			// Radial and tangential acceleration act around the emit point. They are skipped at
			// the exact origin, where the offset has no direction; the tangent (y, -x) is the
			// normalized offset turned a quarter turn.
			if ((*particle).Position.X != 0 || (*particle).Position.Y != 0) {
				Vector2D pos = default;
				Vector2D.Normalize(in (*particle).Position, out pos);
				tanV = new Vector2D(pos.Y, -pos.X);
				pos.X *= (*particle).RadialAccel;
				pos.Y *= (*particle).RadialAccel;
				tanV.X *= (*particle).TangentialAccel;
				tanV.Y *= (*particle).TangentialAccel;
				travel.X = pos.X + tanV.X;
				travel.Y = pos.Y + tanV.Y;
			}
			travel.X += description.Gravity.X;
			travel.Y += description.Gravity.Y;
			// Magnetic pull grows with the distance from the particle's world position to
			// MagneticPoint.
			Vector2D magneticAccel = new Vector2D((description.MagneticPoint.X - (*particle).EmitPosition.X - (*particle).Position.X) * description.MagneticForce, (description.MagneticPoint.Y - (*particle).EmitPosition.Y - (*particle).Position.Y) * description.MagneticForce);
			Vector2D.Add(in travel, in magneticAccel, out travel);
			Vector2D airResistance;
			airResistance.X = -(*particle).Direction.X * description.AirResistance;
			airResistance.Y = -(*particle).Direction.Y * description.AirResistance;
			Vector2D.Add(in travel, in airResistance, out travel);
			(*particle).Direction.X += travel.X * timeInSeconds;
			(*particle).Direction.Y += travel.Y * timeInSeconds;
			// The exponent is the step truncated to whole milliseconds: a 16.7 ms step gives
			// Viscosity^16, and a step under 1 ms gives exponent 0.
			float visc = MathHelper.Power(description.Viscosity, (int)(timeInSeconds * 1000f));
			(*particle).Direction.X *= visc;
			(*particle).Direction.Y *= visc;
			(*particle).Position.X += (*particle).Direction.X * timeInSeconds;
			(*particle).Position.Y += (*particle).Direction.Y * timeInSeconds;
			(*particle).Position.X += description.Wind.X * timeInSeconds;
			(*particle).Position.Y += description.Wind.Y * timeInSeconds;
			(*particle).RenderPosition.X = (*particle).EmitPosition.X + (*particle).Position.X;
			(*particle).RenderPosition.Y = (*particle).EmitPosition.Y + (*particle).Position.Y;
			// The blend weight grows with the fraction of life used. Half-way through with
			// multiplier 1, the render position is mixed toward BlendPosition by 0.5.
			float blendVisibility = (*particle).ElapsedTime / (*particle).LifeTime * description.BlendAlphaMultiplier;
			Vector2D.Mix(in (*particle).RenderPosition, in description.BlendPosition, blendVisibility, out (*particle).RenderPosition);
			Vector2D coord;
			// Maps the render position into the TurbulenceArea's unit square; turbulence applies
			// only inside it.
			coord.X = ((*particle).RenderPosition.X - description.TurbulenceArea.X) / description.TurbulenceArea.Width;
			coord.Y = ((*particle).RenderPosition.Y - description.TurbulenceArea.Y) / description.TurbulenceArea.Height;
			if (coord.X >= 0 && coord.Y >= 0 && coord.X < 1 && coord.Y < 1) {
				// Turbulence fades in over TurbulenceFadeInTime seconds of age, capped at full
				// strength.
				float turbulenceVisibility = (*particle).ElapsedTime / description.TurbulenceFadeInTime;
				if (turbulenceVisibility > 1) {
					turbulenceVisibility = 1;
				}
				byte* turbulenceMapPtr = (byte*)description.TurbulenceMapImage;
				// The turbulence map holds one byte per texel with a row stride of Width.
				float tmx = turbulenceMapPtr[(int)(coord.X * description.TurbulenceMapImageSize.Width) + (int)(coord.Y * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
				float tmy = turbulenceMapPtr[(int)(coord.Y * description.TurbulenceMapImageSize.Width) + (int)(coord.X * description.TurbulenceMapImageSize.Height) * description.TurbulenceMapImageSize.Width];
				const float div = 1 / 255f;
				tmx *= div;
				tmy *= div;
				// Maps a byte of 0–255 to about -1..1. The offset moves only RenderPosition, not
				// Position, so it does not accumulate.
				coord.X = tmx * 2 - 1;
				coord.Y = tmy * 2 - 1;
				Vector2D.Multiply(in coord, description.TurbulenceAffectPosition * turbulenceVisibility, out coord);
				Vector2D.Add(in (*particle).RenderPosition, in coord, out (*particle).RenderPosition);
				// The same map values also bend the render size, which is floored at zero.
				float turbulenceAffectSize = description.TurbulenceAffectSize * turbulenceVisibility;
				tmx = tmx * 2 - 1;
				tmx *= turbulenceAffectSize;
				(*particle).RenderSizeX += tmx;
				if ((*particle).RenderSizeX < 0) {
					(*particle).RenderSizeX = 0;
				}
				tmy = tmy * 2 - 1;
				tmy *= turbulenceAffectSize;
				(*particle).RenderSizeY += tmy;
				if ((*particle).RenderSizeY < 0) {
					(*particle).RenderSizeY = 0;
				}
			}
		}
		protected unsafe bool NextKeyFrame(Evtero.Utils.XorshiftRandom random, Emitter emitter, Particle15974472* particle) {
			// On the last keyframe, Loopback restarts from the first with the age reset; otherwise
			// false tells the caller to remove the particle. A particle with no lifetime ends even
			// with Loopback.
			if ((*particle).KeyFrameIndex >= emitter.KeyFrames.Length - 1) {
				if (!emitter.Loopback || emitter.KeyFrames.Length < 2 || (*particle).LifeTime <= 0) {
					return false;
				}
				(*particle).KeyFrameIndex = 0;
				(*particle).ElapsedTime = 0;
			}
			// The flags of the keyframe being left decide which properties animate toward the next
			// one; unflagged rates are zeroed.
			KeyFrame2 last = emitter.KeyFrames[(*particle).KeyFrameIndex];
			ParticlesFlags updateFlags = last.UpdateFlags;
			(*particle).KeyFrameIndex++;
			float div, t, fr;
			KeyFrame2 next = emitter.KeyFrames[(*particle).KeyFrameIndex];
			// div is one over the time left until the next keyframe starts, so each rate reaches
			// its target exactly then. For example, LifeTime 2, start 0.75 and age 0.5 give div 1,
			// and color going from 0.2 to 0.8 gets rate 0.6.
			div = 1f / (next.StartTimePercent * (*particle).LifeTime - (*particle).ElapsedTime);
			if ((updateFlags & ParticlesFlags.ColorR) != 0) {
				t = 1f - random.NextFloat() * 2f;
				float t2 = next.Color.R * (*particle).ColorMaskR;
				(*particle).DeltaColorR = (t2 + next.ColorVariance.R * t - (*particle).ColorR) * div;
			} else {
				(*particle).DeltaColorR = 0;
			}
			if ((updateFlags & ParticlesFlags.ColorG) != 0) {
				t = 1f - random.NextFloat() * 2f;
				float t2 = next.Color.G * (*particle).ColorMaskG;
				(*particle).DeltaColorG = (t2 + next.ColorVariance.G * t - (*particle).ColorG) * div;
			} else {
				(*particle).DeltaColorG = 0;
			}
			if ((updateFlags & ParticlesFlags.ColorB) != 0) {
				t = 1f - random.NextFloat() * 2f;
				float t2 = next.Color.B * (*particle).ColorMaskB;
				(*particle).DeltaColorB = (t2 + next.ColorVariance.B * t - (*particle).ColorB) * div;
			} else {
				(*particle).DeltaColorB = 0;
			}
			if ((updateFlags & ParticlesFlags.ColorA) != 0) {
				t = 1f - random.NextFloat() * 2f;
				float t2 = next.Color.A * (*particle).ColorMaskA;
				(*particle).DeltaColorA = (t2 + next.ColorVariance.A * t - (*particle).ColorA) * div;
			} else {
				(*particle).DeltaColorA = 0;
			}
			if ((updateFlags & ParticlesFlags.SizeX) != 0) {
				t = 1f - random.NextFloat() * 2f;
				(*particle).DeltaSizeX = (next.Size.X + next.SizeVariance.X * t - (*particle).SizeX) * div;
			} else {
				(*particle).DeltaSizeX = 0;
			}
			if ((updateFlags & ParticlesFlags.SizeY) != 0) {
				t = 1f - random.NextFloat() * 2f;
				(*particle).DeltaSizeY = (next.Size.Y + next.SizeVariance.Y * t - (*particle).SizeY) * div;
			} else {
				(*particle).DeltaSizeY = 0;
			}
			// This draw happens on both branches, so later random values do not depend on the
			// Frame flag.
			t = 1f - random.NextFloat() * 2f;
			if ((updateFlags & ParticlesFlags.Frame) != 0) {
				(*particle).FrameSpeed = (next.Frame + next.FrameVariance * t - (*particle).Frame) * div;
			} else {
				(*particle).FrameSpeed = emitter.FrameSpeed + emitter.FrameSpeedVariance * t;
			}
			return true;
		}
	}
}
