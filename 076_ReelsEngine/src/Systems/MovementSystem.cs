/*
 * Each update moves every entity that has a position and velocity by its velocity. The step is per
 * update, not scaled by elapsed time. It then recomputes the entity's line index from its vertical
 * position.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	public class MovementSystem : AbstractSystem
	{
		private Filter speedFilter;
		private readonly Evtero.Utils.IArrayHolder<Entity> _movable;
		private readonly InternalReelsConfig _config;
		protected readonly EntityComponentCollection Components;

		public MovementSystem(Engine engine, InternalReelsConfig config, EntityComponentCollection components)
			: base(engine)
		{
			Components = components;
			this.speedFilter = engine.GetFilterByIndex(Components.Position, Components.Velocity);
			this._movable = engine.GetEntities(speedFilter);
			this._config = config;
		}

		public override void Update(GameTime time)
		{
			var movable = _movable.Array;

			for (uint i = 0; i < movable.Length; i++)
			{
				Vector2D position = movable[i].Get(Components.Position);
				Vector2D velocity = movable[i].Get(Components.Velocity);

				position.X += velocity.X;
				position.Y += velocity.Y;

				movable[i].Set(Components.Position, position);
				var line = (int)(position.Y / _config.SymbolSize.Y);
				movable[i].Set(Components.LineIndex, line);
			}
		}
	}
}
