/*
 * Updates the footer win display after a spin and, outside free spins, credits the win to the game
 * session. The free-spin count and win amount come from the spin response, or from the start-game
 * response when no spin response exists yet. During free spins, other than at their start, it
 * shows the accumulated free-spin win. Otherwise it shows this spin's win. A cancelled token skips
 * the animation and sets the amount directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Workers
{
	public class Slot451UpdateFooterWorker : IWorker
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IResponseProvider<Slot451MaasSpinModel> _responseProvider;
		private readonly IResponseProvider<Slot451MaasStartGameModel> _startGameResponseProvider;
		private readonly ICondition _isFreeSpinStart;
		private readonly IFooterFreeSpinsTotalWinController _totalWinController;
		private readonly IFooterWinAmountController _footerWinAmountController;
		private readonly IGameSession _gameSession;

		public Slot451UpdateFooterWorker(
			IEventAggregator eventAggregator,
			IResponseProvider<Slot451MaasSpinModel> responseProvider,
			IResponseProvider<Slot451MaasStartGameModel> startGameResponseProvider,
			IFooterFreeSpinsTotalWinController totalWinController,
			IFooterWinAmountController footerWinAmountController,
			IGameSession gameSession,
			IConditionProvider conditionProvider)
		{
			_eventAggregator = eventAggregator;
			_responseProvider = responseProvider;
			_startGameResponseProvider = startGameResponseProvider;
			_totalWinController = totalWinController;
			_footerWinAmountController = footerWinAmountController;
			_gameSession = gameSession;
			_isFreeSpinStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
		}

		public async Task DoWorkAsync(CancellationToken token)
		{
			// With no spin response yet, this falls back to the start-game free-spin total, for
			// example when resuming into free spins.
			var remainingFsCount = _responseProvider.Current?.TotalFreeSpinCount ??
				_startGameResponseProvider.Current.TotalFreeSpinAmount;
			// Example: 3 free spins left, not the start spin, accumulated 500, so winMoney is 500.
			// With 0 left and no spin response it is 0.
			var winMoney = remainingFsCount > 0 && !_isFreeSpinStart.IsSatisfied()
				? _responseProvider.Current?.FreeSpinAccumulatedWin ??
				_startGameResponseProvider.Current.AccumulatedWin
				: _responseProvider.Current?.WinAmount ?? 0;
			if (!token.IsCancellationRequested)
			{
				if (remainingFsCount > 0 && !_isFreeSpinStart.IsSatisfied() && winMoney > 0)
				{
					// The count-up animation runs only for a positive win inside free spins. A
					// zero win goes through the plain update event instead.
					await _totalWinController.StartDigitAnimationAsync(winMoney, token, 400);
				}
				else
				{
					// The event is sent without awaiting, so the method can return before the
					// display updates.
					_eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(winMoney));
				}
			}
			else
			{
				_footerWinAmountController.SetAmount(winMoney);
			}

			if (remainingFsCount == 0 || _isFreeSpinStart.IsSatisfied())
			{
				// With no spin response the lifted comparison is false and nothing is added.
				// Example: balance 1200 against 1000 current coins with a win of 200 adds 200.
				if (_responseProvider.Current?.BalanceInCoins > _gameSession.CurrentCoins)
				{
					_gameSession.AddToCoinsFromSlot(winMoney);
				}
			}
		}
	}
}
