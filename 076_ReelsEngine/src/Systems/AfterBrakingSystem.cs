using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	/// <summary>
	/// Brings symbols whose braking curve has ended to rest: exactly on their final slot, with
	/// their final strip index, and entered in the entity cache under that slot. A reel is
	/// reported stopped when all its symbols are at rest.
	/// </summary>
	public class AfterBrakingSystem : AbstractSystem
	{
		protected readonly InternalReelsConfig Config;
		protected readonly IIconEnumerator Enumerator;
		protected readonly EntityComponentCollection Components;
		private readonly IArrayHolder<Entity> _braked;
		private readonly int[] _stoppedCount;

		public IEntityCache EntityCache { get; }

		public event Action<int> ReelStoped;
		public event Action<Entity> EntityStoped;

		public AfterBrakingSystem(Engine engine, InternalReelsConfig config, IIconEnumerator enumerator, IEntityCache entityCache, EntityComponentCollection components)
			: base(engine)
		{
			Config = config;
			Enumerator = enumerator;
			EntityCache = entityCache;
			Components = components;
			_stoppedCount = new int[config.ReelCount];
			_braked = engine.GetEntities(engine.GetFilterByIndex(Components.AfterBraking, Components.ReelIndex));
		}

		public override void Update(GameTime time)
		{
			var braked = _braked.Array;
			for (int i = 0; i < braked.Length; i++)
			{
				StopEntity(braked[i]);
			}
		}

		protected virtual void StopEntity(Entity entity)
		{
			var reel = entity.Get(Components.ReelIndex);
			var line = entity.Get(Components.PositionInReel);
			var finalIndex = entity.Get(Components.FinalEnumerationIndex);

			entity.Set(Components.Position, entity.Get(Components.FinalPosition));
			entity.Set(Components.LineIndex, line);
			// The icon came with the last wrap; it is taken again only if the strip index the
			// symbol ends on is not the one worked out.
			if (entity.Get(Components.EnumerationIndex) != finalIndex)
			{
				entity.Set(Components.EnumerationIndex, finalIndex);
				entity.Set(Components.DrawableIndex, Enumerator.GetNext(reel, finalIndex));
			}
			entity.Set(Components.RelocatedFlag, 0);

			entity.Remove(Components.AfterBraking);
			entity.Remove(Components.BrakingInterpolate);
			entity.Remove(Components.Velocity);
			entity.Remove(Components.MaxVelocity);
			entity.Remove(Components.FinalPosition);
			entity.Remove(Components.FinalEnumerationIndex);

			// The symbol leaves the slot it was entered under before.
			for (int slot = -Config.LineCount; slot < 2 * Config.LineCount; slot++)
			{
				if (slot != line && EntityCache.TryGet(reel, slot, out var cached) && cached == entity)
					EntityCache.Remove(reel, slot);
			}
			EntityCache[reel, line] = entity;
			entity.Add(Components.Cached, new Tuple<int, int>(reel, line));

			EntityStoped?.Invoke(entity);

			if (++_stoppedCount[reel] >= Config.LineCount)
			{
				_stoppedCount[reel] = 0;
				ReelStoped?.Invoke(reel);
			}
		}
	}
}
