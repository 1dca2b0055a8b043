/*
 * Reads re-spin counters keyed by tag from the latest available model: the spin model first, then
 * the start-game model, then an empty dictionary. The current and previous lookups differ only in
 * which spin response they read. Both fall back to the start-game model's current value, which is
 * dereferenced without a null check and so must exist whenever the spin side gives nothing.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Counter;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter
{
	public class Slot409DoubleRsCounterProvider
	{
		private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
		private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;
		
		public Slot409DoubleRsCounterProvider(
			IResponseProvider<Slot409MaasSpinModel> spinModel,
			IResponseProvider<Slot409MaasStartGameModel> startModel
		)
		{
			_spinModel = spinModel;
			_startModel = startModel;
		}

		public Slot409ReSpinsCounterModel GetCounterByTag(string tag)
		{
			// A tag missing from the dictionary yields Slot409ReSpinsCounterModel.Default instead
			// of throwing.
			return GetCounters().TryGetValue(tag, out var model) ? model : Slot409ReSpinsCounterModel.Default;
		}

		public IDictionary<string, Slot409ReSpinsCounterModel> GetCounters()
		{
			return _spinModel.Current?.ReSpinsCountersModel?.ReSpinsCounterByTag
			       ?? _startModel.Current.ReSpinsCountersModel?.ReSpinsCounterByTag
			       ?? new Dictionary<string, Slot409ReSpinsCounterModel>();
		}
		
		public Slot409ReSpinsCounterModel GetPrevCounterByTag(string tag)
		{
			return GetPrevCounters().TryGetValue(tag, out var model)
				? model
				: Slot409ReSpinsCounterModel.Default;
		}
		
		public IDictionary<string, Slot409ReSpinsCounterModel> GetPrevCounters()
		{
			return _spinModel.Previous?.ReSpinsCountersModel?.ReSpinsCounterByTag
			       ?? _startModel.Current.ReSpinsCountersModel?.ReSpinsCounterByTag
			       ?? new Dictionary<string, Slot409ReSpinsCounterModel>();
		}
	}
}
