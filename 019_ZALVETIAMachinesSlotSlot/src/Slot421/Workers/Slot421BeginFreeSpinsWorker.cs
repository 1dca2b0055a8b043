/*
 * Prepares the screen when free spins begin. It hides the prize-bar carts, picks the bet to
 * display, updates the footer, switches the background and shows the free-spin counter. It then
 * waits for the carts to move in and for a further pause before counting one spin down. When the
 * current response carries an average bet, that value is broadcast as a BetChanged message and
 * stored under a shared key that the end-of-free-spins worker clears.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot408.Background;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar;
using Evtero;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
    public class Slot421BeginFreeSpinsWorker: IWorker
    {
        /// <summary>
        /// Pause in milliseconds, measured by the frame pulse, between the carts arriving and the
        /// counter stepping down.
        /// </summary>
        private const int IndicatorUpdateDelay = 1000;
        
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly ISpinStopFooter _footer;
        private readonly IFramePulse _framePulse;
        private readonly Slot408BackgroundController _backgroundController;
        private readonly ICustomFreeSpinsIndicatorController _indicatorController;
        private readonly GameFeatureManager _gameFeatureManager;
        private readonly Slot421PrizeBarController _prizeBarController;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly ICondition _hasAverageBet;
        private readonly IEventAggregator _eventAggregator;

        public Slot421BeginFreeSpinsWorker(
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            ISpinStopFooter footer,
            IFramePulse framePulse,
            Slot408BackgroundController backgroundController,
            ICustomFreeSpinsIndicatorController indicatorController,
            GameFeatureManager gameFeatureManager,
            Slot421PrizeBarController prizeBarController,
            ISlotSharedDataStorage sharedDataStorage,
            IConditionProvider conditionProvider,
            IEventAggregator eventAggregator)
        {
            _responseProvider = responseProvider;
            _footer = footer;
            _framePulse = framePulse;
            _backgroundController = backgroundController;
            _indicatorController = indicatorController;
            _gameFeatureManager = gameFeatureManager;
            _prizeBarController = prizeBarController;
            _sharedDataStorage = sharedDataStorage;
            _eventAggregator = eventAggregator;
            // The condition is looked up once by name and reused on every run.
            _hasAverageBet = conditionProvider.GetCondition<ICondition>("CurrentResponseHasAverageBet");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // A cancelled token skips all work, leaving the footer, background and indicator
            // unchanged.
            if (token.IsCancellationRequested)
            {
                return;
            }

            _prizeBarController.HideCarts();

            var currentFsCount = _responseProvider.Current.CurrentFreeSpinCount;
            var hasAverageBet = _hasAverageBet.IsSatisfied();
            // With an average bet the response's AverageBet is shown; otherwise the feature
            // manager's FeatureValue is used.
            var betValue = hasAverageBet ? _responseProvider.Current.AverageBet : _gameFeatureManager.FeatureValue;
            
            if (hasAverageBet)
            {
                _eventAggregator.SendMessageAsync(new BetChanged(betValue, betValue));
                _sharedDataStorage.Set("AverageBetSocialJackpot", betValue);
            }

            // Total bet and bet both show the same value during free spins, and the win display is
            // reset.
            _footer.SetTotalBet(betValue);
            _footer.SetBet(betValue);
            _footer.ResetWin();

            _backgroundController.ChangeBackground(true);
            _indicatorController.UpdateIndicator(currentFsCount);
            await _prizeBarController.MoveCartsFromTunnelAsync(token);
            await GameTimer.Wait(IndicatorUpdateDelay, _framePulse, token).WithCancellation(token);
            // The counter first shows the response's count and then one less, for example 10 and
            // then 9; this second update runs only after both awaits above complete.
            _indicatorController.UpdateIndicator(currentFsCount - 1);
        }
    }
}
