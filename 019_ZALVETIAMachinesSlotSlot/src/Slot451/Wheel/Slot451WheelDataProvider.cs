/*
 * Reads Slot451 jackpot wheel data from the current server responses: the jackpot icon ids from
 * the start-game response's wheel configuration, and the jackpot icons reported on the latest
 * spin.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel
{
	public class Slot451WheelDataProvider
	{
		private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
		private readonly IResponseProvider<Slot451MaasStartGameModel> _startModel;

		public Slot451WheelDataProvider(IResponseProvider<Slot451MaasSpinModel> spinModel,
			IResponseProvider<Slot451MaasStartGameModel> startModel)
		{
			_spinModel = spinModel;
			_startModel = startModel;
		}

		public IList<int> GetJackpotIconsId()
		{
			// This builds a new list each call, in the order the configuration lists its jackpot
			// items.
			return _startModel.Current.WheelConfiguration.JackpotItemModels.Select(i => i.IconId).ToList();
		}

		public IList<IconIndex> GetJackpotIconsOnSpin()
		{
			// Returns the spin response's own list rather than a copy.
			return _spinModel.Current.JackpotIcons;
		}
	}
}
