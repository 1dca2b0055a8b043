using System;
using System.Linq;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures
{
	/// <summary>
	/// The multiplier's effect: its popup runs through the multipliers of the spin's WIN_MULTIPLIER feature and stops on
	/// the last, the one won (a reading: no file tells the order of the feature's values).
	/// </summary>
	partial class Slot212MultiplierFeatureHandlerComponent
	{
		private AbstractIntervalAction GetMultiplierAction()
		{
			var values = LastResponse.GetFeatureValues<int>("WIN_MULTIPLIER");
			_popup.FakeValues = values.Take(Math.Max(values.Count - 1, 0)).ToList();
			_popup.WinValue = values.LastOrDefault();
			_popup.Reset();
			return _popup.GetAnim();
		}
	}
}
