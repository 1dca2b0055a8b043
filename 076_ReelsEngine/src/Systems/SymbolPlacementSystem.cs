/*
 * Assigns icons to symbols that have just wrapped around their reel. For each entity with a
 * nonzero relocation flag, Update shifts its enumeration index by the line count in the wrap's
 * direction and stores the icon that the enumerator returns for that reel and index. SetDrawableId
 * sets the drawable index directly on the first entity that matches a reel and enumeration index.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	public class SymbolPlacementSystem : AbstractSystem
	{
		private readonly Evtero.Utils.IArrayHolder<Entity> _relocatedHolder;
		private readonly IIconEnumerator _iconEnumerator;
		private readonly InternalReelsConfig _config;
		private readonly EntityComponentCollection _components;

		public SymbolPlacementSystem(Engine engine, IIconEnumerator iconEnumerator, InternalReelsConfig config, EntityComponentCollection components)
			: base(engine)
		{
			this._iconEnumerator = iconEnumerator;
			this._config = config;
			_components = components;

			var relocatedFilter = engine.GetFilterByIndex(_components.ReelIndex, _components.EnumerationIndex, _components.RelocatedFlag, _components.DrawableIndex);
			this._relocatedHolder = engine.GetEntities(relocatedFilter);
		}

		public void SetDrawableId(int drawableId, int groupId, uint enumerationId)
		{
			var relocated = _relocatedHolder.Array;

			for (uint i = 0; i < relocated.Length; i++)
			{
				if (groupId == relocated[i].Get(_components.ReelIndex) && enumerationId == relocated[i].Get(_components.EnumerationIndex))
				{
					relocated[i].Set(_components.DrawableIndex, drawableId);
					// Only the first matching entity is changed.
					break;
				}
			}
		}

		public override void Update(GameTime time)
		{
			var relocated = _relocatedHolder.Array;

			for (uint i = 0; i < relocated.Length; i++)
			{
				var vector = relocated[i].Get(_components.RelocatedFlag);

				// A zero flag means no wrap this update, so the entity keeps its index and icon.
				if (vector != 0)
				{
					var enumerationId = relocated[i].Get(_components.EnumerationIndex);

					if (vector > 0)
					{
						// With a line count of 3, an entity at enumeration index 5 that wraps
						// forward moves to 8, one full reel height further along the sequence.
						enumerationId += ((uint)(_config.LineCount));
					}
					else if (vector < 0)
					{
						enumerationId -= ((uint)(_config.LineCount));
					}

					var groupId = relocated[i].Get(_components.ReelIndex);
					var iconId = _iconEnumerator.GetNext(groupId, enumerationId);
					relocated[i].Set(_components.EnumerationIndex, enumerationId);
					relocated[i].Set(_components.DrawableIndex, iconId);
				}
			}
		}
	}
}
