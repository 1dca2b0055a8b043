/*
 * Updates the footer win display after a spin and credits coins to the game session. While free
 * spins are running, and not at their start, it shows the accumulated free-spin win; otherwise it
 * shows the spin's own win. The amount is animated, posted as an event, or set directly when the
 * token is already cancelled. Coins are credited only outside a running free-spin series.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Workers
{
	public class Slot455UpdateFooterWorker : IWorker
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IResponseProvider<Slot455MaasSpinModel> _responseProvider;
		private readonly IResponseProvider<Slot455MaasStartGameModel> _startGameResponseProvider;
		private readonly ICondition _isFreeSpinStart;
		private readonly IFooterFreeSpinsTotalWinController _totalWinController;
		private readonly IFooterWinAmountController _footerWinAmountController;
		private readonly IGameSession _gameSession;

		public Slot455UpdateFooterWorker(IEventAggregator eventAggregator,
			IResponseProvider<Slot455MaasSpinModel> responseProvider,
			IResponseProvider<Slot455MaasStartGameModel> startGameResponseProvider,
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
			// Before any spin response exists, both totals fall back to the start-game response.
			var totalFreeSpins = _responseProvider.Current?.TotalFreeSpinCount ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
			// Example: 10 total free spins in the middle of the series gives
			// FreeSpinAccumulatedWin; 0 total free spins gives the spin's WinAmount, or 0 when
			// there is no spin response.
			var totalWinAmount = totalFreeSpins > 0 && !_isFreeSpinStart.IsSatisfied()
				? _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin
				: _responseProvider.Current?.WinAmount ?? 0;

			if (!token.IsCancellationRequested)
			{
				// The digit animation, given 400 as its last argument, is awaited only for a
				// positive accumulated win; every other case posts a DefaultUpdateWinEvent without
				// awaiting it.
				if (totalFreeSpins > 0 && !_isFreeSpinStart.IsSatisfied() && totalWinAmount > 0)
				{
					await _totalWinController.StartDigitAnimationAsync(totalWinAmount, token, 400);
				}
				else
				{
					_ = _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(totalWinAmount));
				}
			}
			else
			{
				// A cancelled run skips both the animation and the event and sets the final amount
				// at once.
				_footerWinAmountController.SetAmount(totalWinAmount);
			}

			if (totalFreeSpins == 0 || _isFreeSpinStart.IsSatisfied())
			{
				var currentCoins = _responseProvider.Current?.BalanceInCoins;
				// Coins are credited only when the response balance exceeds the session's coins; a
				// null Current gives a null balance, and the lifted comparison is then false.
				if (currentCoins > _gameSession.CurrentCoins)
				{
					_gameSession.AddToCoinsFromSlot(totalWinAmount);
				}
				
			}
		}
	}
}
