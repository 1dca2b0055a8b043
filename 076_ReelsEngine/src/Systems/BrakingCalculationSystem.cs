using System;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	/// <summary>
	/// Works out where each stopping symbol comes to rest: at least one whole turn of the strip
	/// further, so that every symbol wraps and takes its final icon, and on a slot boundary. The
	/// visible slots are mapped to their final strip indices in the enumerator, and the symbol
	/// gets a braking curve from its top speed down to rest over that distance.
	/// </summary>
	public class BrakingCalculationSystem : AbstractSystem
	{
		protected readonly InternalReelsConfig Config;
		protected readonly IIconEnumerator Enumerator;
		protected readonly EntityComponentCollection Components;
		private readonly IArrayHolder<Entity> _stopping;

		public BrakingCalculationSystem(Engine engine, InternalReelsConfig config, IIconEnumerator enumerator, EntityComponentCollection components)
			: base(engine)
		{
			Config = config;
			Enumerator = enumerator;
			Components = components;
			_stopping = engine.GetEntities(engine.GetFilterByIndex(Components.BrakingCalculationInfo, Components.ReelIndex, Components.EnumerationIndex));
		}

		public override void Update(GameTime time)
		{
			foreach (var entity in _stopping.Array)
			{
				Calculate(entity, entity.Get(Components.BrakingCalculationInfo));
				entity.Remove(Components.BrakingCalculationInfo);
			}
		}

		protected virtual void Calculate(Entity entity, BrakingCalculationInfo info)
		{
			var reel = entity.Get(Components.ReelIndex);
			var symbolHeight = Config.SymbolSize.Y;
			var loop = Config.LineCount * symbolHeight;
			var speed = info.Velocity.Y;
			var direction = speed < 0 ? -1 : 1;

			// Distance to the next slot boundary in the direction of travel, plus a whole turn. Slots
			// lie at whole symbol heights, where the entity factory places the symbols.
			// Slots lie on the grid shifted by the entity's offset (a reel of a rhombus slot sits off the grid).
			var y = info.Position.Y - info.Offset.Y;
			var toBoundary = direction > 0 ? symbolHeight - Mod(y, symbolHeight) : Mod(y, symbolHeight);
			if (toBoundary >= symbolHeight - 0.001f)
				toBoundary = 0;
			var distance = loop + toBoundary;

			// Follows the portal: wrapping past the bottom edge moves a symbol a turn up and its
			// strip index a turn on, and the other way round.
			var finalY = y + distance * direction;
			var enumerationIndex = entity.Get(Components.EnumerationIndex);
			var top = Config.SlotSize.Y + Config.Offset.Y;
			var bottom = -symbolHeight + Config.Offset.Y;
			while (finalY > top + 0.5f)
			{
				finalY -= loop;
				enumerationIndex += (uint)Config.LineCount;
			}
			while (finalY < bottom - 0.5f)
			{
				finalY += loop;
				enumerationIndex -= (uint)Config.LineCount;
			}

			var line = (int)Math.Round(finalY / symbolHeight);
			var finalPosition = new Vector2D(info.Position.X, line * symbolHeight + info.Offset.Y);
			if (line >= 0 && line < Config.VisibleLineCount)
				Enumerator.SetMappedWinIndex(reel, line, enumerationIndex);

			var frames = BrakingFrames(distance, Math.Abs(speed), Config.GetStopEasing(reel));
			var braking = new VelocityInterpolation()
				.WithParameters(frames, info.Velocity, Vector2D.Zero, Vector2D.LinearInterpolationDelegate)
				.WithTimeFunction(Config.GetStopEasing(reel) ?? MathHelper.LinearFloatInterpolationDelegate);

			entity.Add(Components.PositionInReel, line);
			entity.Add(Components.CalculationReady, true);
			entity.Add(Components.BrakingInterpolate, braking);
			entity.Add(Components.FinalPosition, finalPosition);
			entity.Add(Components.FinalEnumerationIndex, enumerationIndex);
		}

		/// <summary>
		/// Frames the curve needs to cover the distance: the speed falls from full to zero, so the
		/// symbol runs at the curve's mean speed. Linear braking from 20 px a frame over 400 px
		/// takes 40 frames.
		/// </summary>
		protected static float BrakingFrames(float distance, float speed, Func<float, float, float, float> easing)
		{
			if (speed <= 0)
				return 0;
			var meanSpeedShare = 0.5f;
			if (easing != null)
			{
				const int samples = 64;
				var sum = 0f;
				for (int i = 1; i <= samples; i++)
					sum += 1f - easing(0f, 1f, (float)i / samples);
				meanSpeedShare = sum / samples;
			}
			if (meanSpeedShare <= 0.01f)
				meanSpeedShare = 0.5f;
			return (float)Math.Ceiling(distance / (speed * meanSpeedShare));
		}

		private static float Mod(float value, float size)
		{
			var result = value % size;
			return result < 0 ? result + size : result;
		}
	}
}
