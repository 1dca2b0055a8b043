/*
 * Restores the double-respin UI after recovery: the panel controller and the counter controller
 * reset their own values, and the footer win amount is taken from the start-game response.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs
{
	public class Slot409DoubleRsUiStateFacade
	{
		private readonly Slot409DoubleRsPanelController _rsPanelController;
		private readonly FooterWinAmountController _winAmountController;
		private readonly Slot409DoubleReSpinsCounterController _reSpinsCounterController;
		private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

		public Slot409DoubleRsUiStateFacade(
			Slot409DoubleRsPanelController rsPanelController,
			FooterWinAmountController winAmountController,
			Slot409DoubleReSpinsCounterController reSpinsCounterController,
			IResponseProvider<Slot409MaasStartGameModel> startModel)
		{
			_rsPanelController = rsPanelController;
			_winAmountController = winAmountController;
			_reSpinsCounterController = reSpinsCounterController;
			_startModel = startModel;
		}

		public void RecoveryCurrentState()
		{
			_rsPanelController.SetValue();
			// The footer is set to an absolute amount from the start model, not increased, so
			// running recovery twice does not double it.
			_winAmountController.SetAmount(_startModel.Current.ReSpinsFreeSpinsWinAmount);
			_reSpinsCounterController.SetValue();
		}
	}
}
