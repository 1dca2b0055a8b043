/*
 * Restores the on-screen state of a free-spins round when a game is resumed. It switches the
 * background, fills both footer bet fields with the bet value, and republishes the average bet
 * when the start-game response carries one. It then refreshes the prize bar and, after a
 * one-second wait, steps the free-spins indicator down by one. The free-spin count comes from the
 * latest spin response when there is one, and otherwise from the start-game response, so the
 * worker serves both a fresh reload and a session that already has a spin.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot408.Background;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using Evtero;
using Slots.Common;
using Slots.Common.Helpers;

    public class Slot421FreeSpinRecoveryWorker : IWorker
    {
        /// <summary>
        /// Milliseconds, measured on the frame pulse, between showing the restored count and
        /// lowering it by one.
        /// </summary>
        private const int IndicatorUpdateDelay = 1000;
        
        private readonly IFramePulse _framePulse;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly ICustomFreeSpinsIndicatorController _indicatorController;
        private readonly ISpinStopFooter _footer;
        private readonly Slot421PrizeBarController _prizeBarController;
        private readonly Slot408BackgroundController _backgroundController;
        private readonly ISlot421BetProvider _betProvider;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IEventAggregator _eventAggregator;

        public Slot421FreeSpinRecoveryWorker(
            IFramePulse framePulse,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            Slot408BackgroundController backgroundController,
            ICustomFreeSpinsIndicatorController indicatorController,
            ISpinStopFooter footer,
            ISlot421BetProvider betProvider,
            Slot421PrizeBarController prizeBarController,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            ISlotSharedDataStorage sharedDataStorage,
            IEventAggregator eventAggregator)
        {
            _framePulse = framePulse;
            _startGameResponseProvider = startGameResponseProvider;
            _backgroundController = backgroundController;
            _indicatorController = indicatorController;
            _footer = footer;
            _betProvider = betProvider;
            _prizeBarController = prizeBarController;
            _responseProvider = responseProvider;
            _sharedDataStorage = sharedDataStorage;
            _eventAggregator = eventAggregator;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
              _backgroundController.ChangeBackground(true);
              var betValue = _betProvider.GetBetValue();
              // Current is null until a spin response exists, so the count falls back to the
              // start-game response, which is read without a null check and must already be set.
              // Example: a start-game amount of 5 shows 5 first and 4 after the delay.
              var currentFsCount = _responseProvider.Current?.CurrentFreeSpinCount 
                  ?? _startGameResponseProvider.Current.FreeSpins.CurrentFreeSpinAmount;
              
              _indicatorController.ShowIndicator(false);
              _indicatorController.UpdateIndicator(currentFsCount);
              
              _footer.SetTotalBet(betValue);
              _footer.SetBet(betValue);
              // Only a positive AverageBet sends the BetChanged message and writes the shared
              // "AverageBetSocialJackpot" entry. At zero, neither happens and this worker leaves
              // any existing entry as it is.
              if (_startGameResponseProvider.Current.AverageBet > 0)
              {
                  // The send is not awaited, so the worker goes on without waiting for
                  // subscribers.
                  _eventAggregator.SendMessageAsync(new BetChanged(betValue, betValue, BetUpdateSource.FeatureLogic, false));
                  _sharedDataStorage.Set("AverageBetSocialJackpot", _startGameResponseProvider.Current.AverageBet);
              }

              // Awaited before the delay, so the indicator decrement comes only after the prize
              // bar refresh and the full wait.
              await _prizeBarController.UpdateSpinCartsPrizesAsync(token);
              
              await GameTimer.Wait(IndicatorUpdateDelay, _framePulse, token).WithCancellation(token);
              // Lowers the shown count by one from the restored value, e.g. 5 becomes 4.
              _indicatorController.UpdateIndicator(currentFsCount - 1);
          }
    }
}
