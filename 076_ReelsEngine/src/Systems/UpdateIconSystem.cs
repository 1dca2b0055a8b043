/*
 * Refreshes a reel's icons once a full column of its symbols is ready. Each update counts the
 * entities flagged CalculationReady for each reel. When a reel's count reaches the line count, it
 * resets the count and asks the icon enumerator again for the drawable index of that reel's
 * flagged entities. Each flag is removed after it is counted. The counts persist between updates,
 * so a column that is flagged over several updates still triggers once.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.EntityTools;

namespace ReelsEngine.Systems
{
	public class UpdateIconSystem : AbstractSystem
	{
		private readonly Filter _symbolsFilter;
		private readonly Evtero.Utils.IArrayHolder<Entity> _symbols;
		private readonly IIconEnumerator _iconEnumerator;
		private readonly IReelsConfig _config;
		private readonly EntityComponentCollection _components;
		/// <summary>
		/// Holds one counter per reel, indexed by reel index, so reel indices must lie between 0
		/// and ReelCount - 1.
		/// </summary>
		private readonly int[] _reelMask;

		public UpdateIconSystem(Engine entitiesEngine, IIconEnumerator iconEnumerator, IReelsConfig config, EntityComponentCollection components)
			: base(entitiesEngine)
		{
			_iconEnumerator = iconEnumerator;
			_config = config;
			_components = components;
			_reelMask = new int[config.ReelCount];

			_symbolsFilter = entitiesEngine.GetFilterByIndex(_components.CalculationReady);
			_symbols = entitiesEngine.GetEntities(_symbolsFilter);
		}

		public override void Update(GameTime time)
		{
			var symbols = _symbols.Array;

			for (uint i = 0; i < symbols.Length; i++)
			{
				var reel = symbols[i].Get(_components.ReelIndex);

				// With a line count of 3, the third flagged entity of a reel triggers the refresh
				// and sets that reel's counter back to 0.
				if (++_reelMask[reel] == _config.LineCount)
				{
					_reelMask[reel] = 0;
					UpdateDrawableIconsID(symbols, reel);
				}

				symbols[i].Remove(_components.CalculationReady);
			}
		}

		private void UpdateDrawableIconsID(Entity[] entities, int reel)
		{
			// Only the entities passed in are scanned, which here is the flagged set, not every
			// symbol of the reel.
			for (uint i = 0; i < entities.Length; i++)
			{
				if (reel == entities[i].Get(_components.ReelIndex))
				{
					var enumerationId = entities[i].Get(_components.EnumerationIndex);
					var drawableId = _iconEnumerator.GetNext(reel, enumerationId);
					entities[i].Set(_components.DrawableIndex, drawableId);
				}
			}
		}
	}
}
