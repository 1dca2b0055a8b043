/*
 * Stops reels and tracks their braking. StopReel and StopEntity drop the acceleration
 * interpolation from the matching entities and attach a BrakingCalculationInfo built from their
 * position and maximum velocity. Each update advances every braking interpolation by one step and
 * writes its value into the entity's velocity. It raises DirectionChange with the reel index when
 * the vertical velocity changes sign, and flags the entity with AfterBraking once the
 * interpolation is done.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.EntityTools;
using System;

namespace ReelsEngine.Systems
{
	public class BrakingSystem : AbstractSystem
	{
		private readonly Filter _interpolationFilter;
		private readonly Evtero.Utils.IArrayHolder<Entity> _interpolations;
		private readonly Filter _movedFilter;
		private readonly Evtero.Utils.IArrayHolder<Entity> _movables;
		protected readonly EntityComponentCollection Components;
		
		/// <summary>
		/// The empty default handler lets Update raise the event without a null check.
		/// </summary>
		public event Action<int> DirectionChange = a => {};

		public BrakingSystem(Engine engine, EntityComponentCollection components)
			: base(engine)
		{
			Components = components;
			this._interpolationFilter = engine.GetFilterByIndex(Components.Velocity, Components.BrakingInterpolate);
			this._interpolations = engine.GetEntities(_interpolationFilter);
			this._movedFilter = engine.GetFilterByIndex(Components.Velocity, Components.Position, Components.ReelIndex);
			this._movables = engine.GetEntities(_movedFilter);
		}

		protected virtual void StopEntity(Entity entity)
		{
			entity.Remove(Components.AccelerationInterpolate);
			var position = entity.Get(Components.Position);
			// The braking info starts from the maximum velocity, not the entity's current
			// velocity.
			var velocity = entity.Get(Components.MaxVelocity);

			entity.Add(Components.BrakingCalculationInfo, new BrakingCalculationInfo() { Position = position, Velocity = velocity });
		}

		public void StopReel(int reel)
		{
			var movables = _movables.Array;

			// Every entity of the reel is stopped, not only the first match.
			for (uint i = 0; i < movables.Length; i++)
			{
				if (movables[i].Get(Components.ReelIndex) == reel)
				{
					StopEntity(movables[i]);
				}
			}
		}

		public void StopEntity(int reel, int line)
		{
			var movables = _movables.Array;

			for (uint i = 0; i < movables.Length; i++)
			{
				if (movables[i].Get(Components.ReelIndex) == reel && movables[i].Get(Components.LineIndex) == line)
				{
					StopEntity(movables[i]);
				}
			}
		}

		public override void Update(GameTime time)
		{
			var interpolations = _interpolations.Array;

			for (uint i = 0; i < interpolations.Length; i++)
			{
				VelocityInterpolation interpolation = interpolations[i].Get(Components.BrakingInterpolate);

				if (!interpolation.IsDone)
				{
					var oldVelocity = interpolation.Value;
					// The step is a fixed 1 per update, so braking speed depends on the update
					// count and not on the elapsed time.
					interpolation.Step(1f);
					interpolations[i].Set(Components.Velocity, interpolation.Value);
					// The product is negative only when the signs strictly differ: going from 2 to
					// -1 gives -2 and fires the event, but reaching exactly 0 does not.
					if (oldVelocity.Y * interpolation.Value.Y < 0)
					{
						DirectionChange(interpolations[i].Get(Components.ReelIndex));
					}
				}
				else
				{
					// This branch runs on every update while the interpolation stays done and the
					// entity still matches the filter.
					interpolations[i].Add(Components.AfterBraking, true);
				}
			}
		}
	}
}
