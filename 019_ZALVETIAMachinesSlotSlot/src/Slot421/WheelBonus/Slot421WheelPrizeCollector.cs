/*
 * Works out the win shown in the footer during a wheel bonus. SetInitialWinAmount runs at bonus
 * start and takes the free-spin total when free spins are running or ending. CollectPrizeAsync
 * later picks the amount to show from the spin response, or from the start-game response when
 * there is none. Outside free spins it also writes that amount into the shared spin response. Both
 * methods animate the footer counter to the chosen value.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus
{
    public class Slot421WheelPrizeCollector
    {
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly IResponseProvider<Core.ReelNetAPI.SpinResponse> _response;
        
        private readonly ICondition _isFreeSpins;
        private readonly ICondition _isFreeSpinsEnd;

        private long _winAmount;
        private long _initialWinAmount;
        public long WinAmount => _winAmount;

        public Slot421WheelPrizeCollector(
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            IFooterFreeSpinsTotalWinController totalWinController,
            IResponseProvider<Core.ReelNetAPI.SpinResponse> response,
            IConditionProvider conditionProvider)
        {
            _responseProvider = responseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _totalWinController = totalWinController;
            _response = response;
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
            _isFreeSpinsEnd = conditionProvider.GetCondition<ICondition>("IsFreeSpinsEnd");
        }

        /// <summary>
        /// A result of zero, which includes every case outside free spins, skips the animation.
        /// CollectPrizeAsync later adds the stored value to the wheel win.
        /// </summary>
        public Task SetInitialWinAmount(CancellationToken token)
        {
            _initialWinAmount = 0;
            if (_isFreeSpins.IsSatisfied() || _isFreeSpinsEnd.IsSatisfied())
            {
                _initialWinAmount = _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
            }

            if (_initialWinAmount == 0)
            {
                return Task.CompletedTask;
            }
            
            return _totalWinController.StartDigitAnimationAsync(_initialWinAmount, token, 400);
        }

        /// <summary>
        /// Outside free spins, a present spin model gives the initial amount plus its wheel win,
        /// for example 500 + 1200 = 1700. Without a spin model, the result is the larger of the
        /// start-game accumulated win and wheel win. The value is then written to the spin
        /// response's win fields.
        /// </summary>
        public Task CollectPrizeAsync(CancellationToken token)
        {
            if (_isFreeSpins.IsSatisfied() || _isFreeSpinsEnd.IsSatisfied())
            {
                _winAmount = _responseProvider.Current?.FreeSpinAccumulatedWin ?? _startGameResponseProvider.Current.TotalFreeSpinAmount;
            }
            else
            {
                _winAmount = _initialWinAmount + _responseProvider.Current?.WheelAccumulatedWin
                    ?? _startGameResponseProvider.Current?.WheelAccumulatedWin 
                    ?? 0;
                
                // With no spin model the sum above is null, so the start-game wheel win it fell
                // back to is replaced here by GetStartGameWinAmount.
                if (_responseProvider.Current == null)
                {
                    _winAmount = GetStartGameWinAmount();
                }
                
                _response.Current.CollapsingWinAmount = _winAmount;
                _response.Current.WinAmount = _winAmount;
            }
            
            // A positive free-spin accumulated win on the spin model replaces the result of either
            // branch for the footer, but it is not written into the response.
            if (_responseProvider.Current?.FreeSpinAccumulatedWin > 0)
            {
                _winAmount = _responseProvider.Current.FreeSpinAccumulatedWin;
            }
            
            return _totalWinController.StartDigitAnimationAsync(_winAmount, token, 400);
        }

        /// <summary>
        /// Clears the stored win at bonus start; SetInitialWinAmount resets the initial amount
        /// separately.
        /// </summary>
        public void ResetWinAmount()
        {
            _winAmount = 0;
        }

        /// <summary>
        /// Example: an accumulated win of 3000 and a wheel win of 2000 give 3000; equal values
        /// return the wheel win.
        /// </summary>
        private long GetStartGameWinAmount()
        {
            var model = _startGameResponseProvider.Current;
            if (model.AccumulatedWin > model.WheelAccumulatedWin)
            {
                return model.AccumulatedWin;
            }

            return model.WheelAccumulatedWin;
        }
    }
}
