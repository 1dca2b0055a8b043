/*
 * Builds a reusable filter over sticky icon controls: each call wraps the stored query in one more
 * step, and nothing is evaluated until Build copies the result to a list. InitializeIcons must
 * come first, because Enumerable.Where throws on a null source. The query stays stored between
 * builds, so a fresh InitializeIcons is needed to start over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider
{
	/// <summary>
	/// Builds a lazy LINQ pipeline over sticky icon controllers.
	/// </summary>
	public class Slot409StickyQueryBuilder
	{
		private IEnumerable<Slot409StickyIconUiControl> _query;
		private readonly IDictionary<string, Func<Slot409StickyIconUiControl, bool>> _predicateBySlotSide;

		public Slot409StickyQueryBuilder(Slot409ParamsConfig paramsConfig)
		{
			// Slot sides are split at ReelCount in the same way as the retrigger controller's
			// split; an unknown side makes the dictionary lookup throw KeyNotFoundException.
			_predicateBySlotSide = new Dictionary<string, Func<Slot409StickyIconUiControl, bool>>
			{
				{ "GRID_0", icon => icon.IconIndex.Reel < paramsConfig.ReelCount },
				{ "GRID_1", icon => icon.IconIndex.Reel >= paramsConfig.ReelCount },
				{ "Regular", icon => true }
			};
		}

		public Slot409StickyQueryBuilder InitializeIcons(IEnumerable<Slot409StickyIconUiControl> items)
		{
			_query = items;
			return this;
		}

		public Slot409StickyQueryBuilder FilterByTags(params string[] tags)
		{
			var set = new HashSet<string>(tags);
			// The set is built at call time but used only when the query is enumerated, and an Id
			// matches when it equals any given tag.
			_query = _query.Where(icon => set.Contains(icon.Id));
			return this;
		}

		public Slot409StickyQueryBuilder FilterByPositions(params IconIndex[] positions)
		{
			// IconIndexComparer decides equality here, so positions match by its rule rather than
			// by reference.
			var set = new HashSet<IconIndex>(positions, new IconIndexComparer());
			_query = _query.Where(icon => set.Contains(icon.IconIndex));
			return this;
		}

		public Slot409StickyQueryBuilder FilterBySlotSide(string slotSide)
		{
			_query = _query.Where(_predicateBySlotSide[slotSide]);
			return this;
		}

		public Slot409StickyQueryBuilder OrderByPosition()
		{
			// Sorts by line, then by reel: (1,3), (0,4), (0,1) becomes (0,1), (0,4), (1,3).
			_query = _query
				.OrderBy(i => i.IconIndex.Line)
				.ThenBy(i => i.IconIndex.Reel);
			return this;
		}

		public IList<Slot409StickyIconUiControl> Build() => _query.ToList();
	}
}
