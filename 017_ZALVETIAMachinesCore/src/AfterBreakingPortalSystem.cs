using Evtero;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.EntityTools;

namespace ZALVETIA.Machines.Core
{
	/// <summary>
	/// The portal for symbols that have come to rest: one left outside the strip by its braking is
	/// moved a whole turn back into it, its strip index a turn with it, so it re-enters at the
	/// edge it would have wrapped to.
	/// </summary>
	public class AfterBreakingPortalSystem : AbstractSystem
	{
		private readonly InternalReelsConfig _config;
		private readonly EntityComponentCollection _components;
		private readonly Evtero.Utils.IArrayHolder<Entity> _symbols;

		public AfterBreakingPortalSystem(Engine engine, InternalReelsConfig config, EntityComponentCollection components)
			: base(engine)
		{
			_config = config;
			_components = components;
			_symbols = engine.GetEntities(engine.GetFilterByIndex(_components.Position, _components.EnumerationIndex, _components.ReelIndex));
		}

		public override void Update(GameTime time)
		{
			var loop = _config.SlotSize.Y + _config.SymbolSize.Y;
			var top = _config.SlotSize.Y + _config.Offset.Y;
			var bottom = -_config.SymbolSize.Y + _config.Offset.Y;
			foreach (var entity in _symbols.Array)
			{
				if (entity.HasComponent<Vector2D>(_components.Velocity.ComponentIndex))
					continue;

				var position = entity.Get(_components.Position);
				var enumerationIndex = entity.Get(_components.EnumerationIndex);
				var moved = false;
				while (position.Y > top)
				{
					position.Y -= loop;
					enumerationIndex += (uint)_config.LineCount;
					moved = true;
				}
				while (position.Y < bottom)
				{
					position.Y += loop;
					enumerationIndex -= (uint)_config.LineCount;
					moved = true;
				}
				if (!moved)
					continue;

				entity.Set(_components.Position, position);
				entity.Set(_components.EnumerationIndex, enumerationIndex);
				entity.Set(_components.LineIndex, (int)(position.Y / _config.SymbolSize.Y));
			}
		}
	}
}
