/*
 * Updates the footer win display after a spin and credits the session balance. It takes the
 * free-spin total from the spin response, or from the start-game response when there is no spin
 * response yet. During free spins, except on the spin that starts them, it shows the accumulated
 * free-spin win; otherwise it shows this spin's win. If the step was cancelled, the amount is set
 * directly. Coins are added only outside free spins or on the starting spin.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417UpdateFooterWorker : IWorker
    {

        private readonly IResponseProvider<Slot417MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot417MaasSpinModel> _responseProvider;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly IEventAggregator _eventAggregator;
        private readonly IGameSession _gameSession;
        private readonly ICondition _isFreeSpinStart;
        private readonly FooterSplashController _footerSplash;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly IFramePulse _framePulse;

        public Slot417UpdateFooterWorker(
            IEventAggregator eventAggregator,
            IResponseProvider<Slot417MaasSpinModel> responseProvider, 
            IResponseProvider<Slot417MaasStartGameModel> startGameResponseProvider, 
            IFooterFreeSpinsTotalWinController totalWinController,
            IFooterWinAmountController footerWinAmountController,
            IGameSession gameSession,
            IConditionProvider conditionProvider,
            FooterSplashController footerSplash,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            IFramePulse framePulse)
        {
            _eventAggregator = eventAggregator;
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _totalWinController = totalWinController;
            _footerWinAmountController = footerWinAmountController;
            _gameSession = gameSession;
            _footerSplash = footerSplash;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _framePulse = framePulse;
            
            // The condition is looked up by name once and checked on each run.
            _isFreeSpinStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // With no spin response yet, as when resuming a session, the total comes from the
            // start-game response.
            var totalFreeSpinCount = _responseProvider.Current?.TotalFreeSpinCount ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
            // Example: 10 free spins in total, not the starting spin, accumulated win 300, so 300
            // is shown. With 0 free spins, the spin's WinAmount is shown, or 0 if there is no spin
            // response.
            var winAmount = totalFreeSpinCount > 0 && !_isFreeSpinStart.IsSatisfied()
                ? _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin
                : _responseProvider.Current?.WinAmount ?? 0;
            // Only this spin's own win decides whether to animate. The amount shown is still
            // winAmount.
            var win = _responseProvider.Current?.WinInfo.WinAmount ?? 0;

            if (!token.IsCancellationRequested)
            {
                // The total-win digits count up to winAmount, with 400 passed as the third
                // argument, while the footer splash plays in parallel. Both are awaited together.
                if (win > 0 && !_fastSpinConditionProvider.IsFastSpinEnabled())
                {
                    await _framePulse
                        .StartActionAsync(new ParallelInterval(new LazyTaskAction(tkn =>
                            _totalWinController.StartDigitAnimationAsync(winAmount, tkn, 400), token
                        ), _footerSplash.PlayFooterSplashAction())
                        )
                        .WithCancellation(token);
                }
                else
                {
                    // With no win or with fast spin on, the amount is pushed through an event
                    // without animation. The send is not awaited.
                    _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(winAmount));
                }
            }
            else
            {
                // A cancelled run skips animation and sets the amount directly, but only when it
                // is positive.
                if (winAmount > 0)
                {
                    _footerWinAmountController.SetAmount(winAmount);
                }
            }

            // During free spins the balance is left alone until the spin that starts them, which
            // avoids crediting each free spin.
            if (totalFreeSpinCount == 0 || _isFreeSpinStart.IsSatisfied())
            {
                var balance = _responseProvider.Current?.BalanceInCoins;
                var currentBalance = _gameSession.CurrentCoins;
                // The lifted comparison is false when there is no spin response and the balance is
                // null, so nothing is added then. Coins are added only when the server balance
                // exceeds the session's coins.
                if (balance > currentBalance)
                {
                    _gameSession.AddToCoinsFromSlot(winAmount);
                }
            }
        }
    }
}
