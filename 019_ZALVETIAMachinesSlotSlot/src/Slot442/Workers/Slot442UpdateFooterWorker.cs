/*
 * Updates the footer's win display after a spin and, outside free spins, may add the win to the
 * session coins. It reads the free-spin count and win from the current spin response, falling back
 * to the start-game response when there is no current spin. During free spins, other than at their
 * start, it shows the accumulated win; otherwise it shows the spin's own win. A cancelled token
 * sets the amount directly instead of animating it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

public class Slot442UpdateFooterWorker : IWorker
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;
    private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameResponseProvider;
    private readonly ICondition _isFreeSpinStart;
    private readonly IFooterFreeSpinsTotalWinController _totalWinController;
    private readonly IFooterWinAmountController _footerWinAmountController;
    private readonly IGameSession _gameSession;

    public Slot442UpdateFooterWorker(IEventAggregator eventAggregator,
        IResponseProvider<Slot442MaasSpinModel> responseProvider,
        IResponseProvider<Slot442MaasStartGameModel> startGameResponseProvider,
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
        // When there is no current spin response, the count comes from the start-game response
        // instead.
        var totalFs = _responseProvider.Current?.TotalFreeSpinCount ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
        // With 10 free spins counted and the start condition not met, a free-spins accumulated win
        // of 250 is used; with 0 free spins, the spin's WinAmount is used, or 0 when there is no
        // current spin response.
        var amount = totalFs > 0 && !_isFreeSpinStart.IsSatisfied()
            ? _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin
            : _responseProvider.Current?.WinAmount ?? 0;

        if (!token.IsCancellationRequested)
        {
            // Only a positive accumulated win during free spins is animated and awaited; an amount
            // of 0 falls through to the win event.
            if (totalFs > 0 && !_isFreeSpinStart.IsSatisfied() && amount > 0)
            {
                await _totalWinController.StartDigitAnimationAsync(amount, token);
            }
            else
            {
                // The win event is sent without being awaited, so the worker moves on to the
                // balance check at once.
                _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(amount));
            }
        }
        else
        {
            // On cancellation the amount is set directly, so the footer still shows the right
            // value without animation.
            _footerWinAmountController.SetAmount(amount);
        }
            
        // Coins are only considered outside free spins or at their start, the same cases that show
        // the spin's own win.
        if (totalFs == 0 || _isFreeSpinStart.IsSatisfied())
        {
            var balance = _responseProvider.Current?.BalanceInCoins;
            var current = _gameSession.CurrentCoins;
            // The balance is nullable: with no current spin response it is null, the comparison is
            // false, and no coins are added.
            if (balance > current)
            {
                _gameSession.AddToCoinsFromSlot(amount);
            }
        }
    }
}
