/*
 * Routes counter commands to the counter registered under a tag. Building the map throws on two
 * counters with the same Tag, and every method throws KeyNotFoundException for a tag that was not
 * passed in.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter
{
	public class Slot409ReSpinsCounterAggregationController
	{
		private readonly IDictionary<string, Slot409ReSpinsCounter> _reSpinsCounters;

		public Slot409ReSpinsCounterAggregationController(params Slot409ReSpinsCounter[] reSpinsCounters)
		{
			_reSpinsCounters = reSpinsCounters.ToDictionary(i => i.Tag, i => i);
		}

		public void Win(string tag)
		{
			_reSpinsCounters[tag].Win();
		}

		public void Hide(string tag)
		{
			_reSpinsCounters[tag].Hide();
		}

		public void Show(string tag)
		{
			_reSpinsCounters[tag].Show();
		}

		public void SetText(string tag, long value)
		{
			_reSpinsCounters[tag].SetText(value);
		}
	}
}
