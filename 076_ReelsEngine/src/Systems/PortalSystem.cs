/*
 * Wraps moving entities around the slot area. When an entity passes an edge in its direction of
 * travel, it jumps by the slot size plus one symbol size to the opposite side. The system writes a
 * relocation flag on every entity each update: 1 for a wrap in the positive direction, -1 for the
 * negative direction, 0 otherwise.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	public class PortalSystem : AbstractSystem
	{
		private Filter _movableFilter;
		private Evtero.Utils.IArrayHolder<Entity> _movable;
		private readonly InternalReelsConfig _config;
		private readonly EntityComponentCollection _components;

		public PortalSystem(Engine entitiesEngine, InternalReelsConfig config, EntityComponentCollection components)
			: base(entitiesEngine)
		{
			_config = config;
			_components = components;
			_movableFilter = entitiesEngine.GetFilterByIndex(_components.Position, _components.Velocity);
			_movable = entitiesEngine.GetEntities(_movableFilter);
		}

		public override void Update(GameTime time)
		{
			var movable = _movable.Array;
			for (uint i = 0; i < movable.Length; i++)
			{
				Vector2D velocity = movable[i].Get(_components.Velocity);
				Vector2D position = movable[i].Get(_components.Position);

				int vector = 0;
				if (velocity.X > 0 && position.X > _config.SlotSize.X)
				{
					position.X -= _config.SlotSize.X + _config.SymbolSize.X;
					vector = 1;
				}
				else if (velocity.X < 0 && position.X < -_config.SymbolSize.X)
				{
					position.X += _config.SlotSize.X + _config.SymbolSize.X;
					vector = -1;
				}
				
				// The vertical check runs after the horizontal one, so a vertical wrap overrides
				// the flag set by a horizontal wrap. With slot height 300, symbol height 100 and
				// offset 0, an entity moving down at Y 310 moves to 310 - 400 = -90.
				if (velocity.Y > 0 && position.Y > _config.SlotSize.Y+_config.Offset.Y)
				{
					position.Y -= _config.SlotSize.Y + _config.SymbolSize.Y;
					vector = 1;
				}
				else if (velocity.Y < 0 && position.Y < -_config.SymbolSize.Y+_config.Offset.Y)
				{
					position.Y += _config.SlotSize.Y + _config.SymbolSize.Y;
					vector = -1;
				}

				// The flag is rewritten every update, so it stays nonzero only for the update in
				// which the wrap happened.
				movable[i].Set(_components.RelocatedFlag, vector);
				movable[i].Set(_components.Position, position);
			}
		}
	}
}
