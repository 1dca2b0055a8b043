/*
 * Updates the footer win after a spin or on recovery. It picks which win total to show and, when
 * free spins or the wheel bonus end, credits that total to the session's coins. Every value
 * prefers the latest spin response and falls back to the start-game response when no spin exists
 * yet. Free-spin rounds with a positive total use the counted digit animation; all other cases
 * send a plain win update.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using Slots.Common;
using Slots.Common.Helpers;

    public class Slot421UpdateFooterWorker : IWorker
    {
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly IGameSession _gameSession;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly ICondition _isFreeSpinStart;
        private readonly Slot421WheelPrizeCollector _wheelPrizeCollector;
        private readonly ICondition _isWheelRecovery;
        private readonly ICondition _isWheelGame;

        public Slot421UpdateFooterWorker(
            IEventAggregator eventAggregator,
            IGameSession gameSession,
            IFooterFreeSpinsTotalWinController totalWinController,
            IFooterWinAmountController footerWinAmountController,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            IConditionProvider conditionProvider,
            Slot421WheelPrizeCollector wheelPrizeCollector)
        {
            _eventAggregator = eventAggregator;
            _gameSession = gameSession;
            _totalWinController = totalWinController;
            _footerWinAmountController = footerWinAmountController;
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _wheelPrizeCollector = wheelPrizeCollector;
            _isFreeSpinStart = conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
            _isWheelRecovery = conditionProvider.GetCondition<ICondition>("IsWheelBonusGameRecovery");
            _isWheelGame = conditionProvider.GetCondition<ICondition>("IsWheelBonusGame");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;
            // Taken from the spin response's total free-spin count, or from the start-game total
            // amount when no spin exists; 0 is the case treated below as leaving free spins.
            int fsLeft = _responseProvider.Current?.TotalFreeSpinCount ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
            // While free spins remain and this is not the spin that starts them, the accumulated
            // free-spins win is used; otherwise it is the spin's WinAmount, or 0 with no spin
            // response. Example: fsLeft 3, not a start spin, accumulated 500 gives 500.
            long totalWinAmount = fsLeft > 0 && !_isFreeSpinStart.IsSatisfied() 
                ? _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.AccumulatedWin 
                : _responseProvider.Current?.WinAmount ?? 0L;

            // Wheel recovery replaces that choice with the larger of the start-game AccumulatedWin
            // and WheelAccumulatedWin; 300 and 450 gives 450, and equal values take
            // WheelAccumulatedWin.
            if (_isWheelRecovery.IsSatisfied())
            {
                var max = _startGameResponseProvider.Current.AccumulatedWin > _startGameResponseProvider.Current.WheelAccumulatedWin
                    ? _startGameResponseProvider.Current.AccumulatedWin
                    : _startGameResponseProvider.Current.WheelAccumulatedWin;
                totalWinAmount = max;
            }

            // A played wheel in the current spin response overrides both earlier choices with the
            // collector's WinAmount. With no spin response, isWheelGame is false.
            Slot421WheelDto wheelDto = _responseProvider.Current?.PlayedWheel;
            var isWheelGame = wheelDto != null;
            if(isWheelGame)
                totalWinAmount = _wheelPrizeCollector.WinAmount;
            
            if (token.IsCancellationRequested)
                return;

            // The digit animation needs free spins left and a positive total; otherwise
            // DefaultUpdateWinEvent is sent without being awaited.
            if (fsLeft > 0 && totalWinAmount > 0)
            {
                await _totalWinController.StartDigitAnimationAsync(totalWinAmount, token, duration:400).WithCancellation(token);
            }
            else
            {
                _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(totalWinAmount));
            }

            // If the token is cancelled at this point, the footer amount is set directly to the
            // final total.
            if (token.IsCancellationRequested)
                _footerWinAmountController.SetAmount(totalWinAmount);

            //Exit free spins
            if (fsLeft == 0)
            {
                // Coins are added only when the spin response's balance exceeds the session's
                // current coins; a missing response counts as a balance of 0.
                if ((_responseProvider.Current?.BalanceInCoins ?? 0) > _gameSession.CurrentCoins)
                {
                    _gameSession.AddToCoinsFromSlot(totalWinAmount);
                }
            }
            
            //exit wheel bonus
            if (_isFreeSpinStart.IsSatisfied() && isWheelGame)
            {
                // Uses the same balance guard. When fsLeft is 0 and this branch also applies, the
                // comparison here uses the coins already raised by the add above.
                if ((_responseProvider.Current?.BalanceInCoins ?? 0) > _gameSession.CurrentCoins)
                {
                    _gameSession.AddToCoinsFromSlot(totalWinAmount);
                }
            }
        }
    }
}
