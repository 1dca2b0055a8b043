/*
 * Drives the double re-spin counters through the aggregation controller. Show, Hide and Win walk
 * the tags given at construction. SetValue and Reset walk the keys of the provider's current
 * counter dictionary, so each of those keys must also be registered with the aggregation
 * controller, whose indexer is used.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using Evtero.Ext;
using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter
{
	public class Slot409DoubleReSpinsCounterController
	{
		private readonly Slot409DoubleRsCounterProvider _counterProvider;
		private readonly Slot409ReSpinsCounterAggregationController _spinsCounterAggregationController;
		private readonly string[] _tags;

		public Slot409DoubleReSpinsCounterController(
			Slot409DoubleRsCounterProvider counterProvider,
			Slot409ReSpinsCounterAggregationController spinsCounterAggregationController,
			string[] tags = null
		)
		{
			_counterProvider = counterProvider;
			_spinsCounterAggregationController = spinsCounterAggregationController;
			// A null tag list becomes empty, so Show, Hide and Win then do nothing.
			_tags = tags ?? Array.Empty<string>();
		}
		
		public void Show()
		{
			foreach (var tag in _tags)
			{
				_spinsCounterAggregationController.Show(tag);
			}
		}

		public void Hide()
		{
			foreach (var tag in _tags)
			{
				_spinsCounterAggregationController.Hide(tag);
			}
		}

		public void Win()
		{
			foreach (var tag in _tags)
			{
				_spinsCounterAggregationController.Win(tag);
			}
		}

		public void SetValue()
		{
			foreach (var pair in _counterProvider.GetCounters())
			{
				_spinsCounterAggregationController.SetText(pair.Key, pair.Value.ReSpinCount);
			}
		}

		public void Reset()
		{
			foreach (var pair in _counterProvider.GetCounters())
			{
				// Zeroes only the tags present in the current counters; any other counter keeps
				// its text.
				_spinsCounterAggregationController.SetText(pair.Key, 0);
			}
		}
	}
}
