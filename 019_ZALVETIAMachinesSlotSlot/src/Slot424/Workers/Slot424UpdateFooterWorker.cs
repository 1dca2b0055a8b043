/*
 * Updates the footer win display and the coin balance after a spin. The free-spin count and win
 * amounts come from the current spin response, or from the start-game response when there is no
 * spin response yet. Inside free spins (count above zero and not the free-spin start), the
 * accumulated free-spin win is shown with a digit animation. Otherwise the single spin win is sent
 * as a DefaultUpdateWinEvent. Coins are added to the session only outside free spins, and only
 * when the server balance is above the local one.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using JetBrains.Annotations;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers;

[UsedImplicitly]
public class Slot424UpdateFooterWorker : IWorker
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
    private readonly IResponseProvider<Slot424MaasStartGameModel> _startGameResponseProvider;
    private readonly ICondition _isFreeSpinStart;
    private readonly IFooterFreeSpinsTotalWinController _totalWinController;
    private readonly IFooterWinAmountController _footerWinAmountController;
    private readonly IGameSession _gameSession;
    private readonly FooterWinAmountController _winAmountController;

    public Slot424UpdateFooterWorker(IEventAggregator eventAggregator, IResponseProvider<Slot424MaasSpinModel> responseProvider, IResponseProvider<Slot424MaasStartGameModel> startGameResponseProvider,
        IFooterFreeSpinsTotalWinController totalWinController, IFooterWinAmountController footerWinAmountController, IGameSession gameSession,
        IConditionProvider conditionProvider, FooterWinAmountController winAmountController)
    {
        _eventAggregator = eventAggregator;
        _responseProvider = responseProvider;
        _startGameResponseProvider = startGameResponseProvider;
        _totalWinController = totalWinController;
        _footerWinAmountController = footerWinAmountController;
        _gameSession = gameSession;
        _winAmountController = winAmountController;
        _isFreeSpinStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
    }

    public async Task DoWorkAsync(CancellationToken token)
    {
        // When no spin response exists yet, the start-game response must be present, or this line
        // fails.
        var freeSpinCount = _responseProvider.Current?.TotalFreeSpinCount ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
        // Inside free spins the footer shows the running total. Otherwise it shows this spin's
        // win, or 0 when there is no spin response.
        var payoutAmount = freeSpinCount > 0 && !_isFreeSpinStart.IsSatisfied()
            ? _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin
            : _responseProvider.Current?.WinAmount ?? 0;

        // On cancellation the amount is set at once, with no animation and no event.
        if (token.IsCancellationRequested)
        {
            _footerWinAmountController.SetAmount(payoutAmount);
        }
        else
        {
            // A zero accumulated win in free spins skips the animation and takes the event path
            // instead.
            if (freeSpinCount > 0 && !_isFreeSpinStart.IsSatisfied() && payoutAmount > 0)
            {
                await _totalWinController.StartDigitAnimationAsync(payoutAmount, token, 400);
                // The amount is set on the concrete controller only after the digit animation has
                // been awaited.
                _winAmountController.SetAmount(payoutAmount);
            }
            else
            {
                _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(payoutAmount));
            }
        }
        
        // During free spins the session coins stay unchanged here.
        if (freeSpinCount == 0 || _isFreeSpinStart.IsSatisfied())
        {
            // With no spin response the lifted comparison is false, so nothing is added. For
            // example, a server balance of 1000 against 900 local coins, with a payout of 100,
            // adds 100.
            if (_responseProvider.Current?.BalanceInCoins > _gameSession.CurrentCoins)
            {
                _gameSession.AddToCoinsFromSlot(payoutAmount);
            }
        }
    }
}
