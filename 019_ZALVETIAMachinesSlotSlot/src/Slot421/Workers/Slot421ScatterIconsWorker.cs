/*
 * Plays the scatter coin icon animation after a spin and then counts the footer's free-spins total
 * win up to the round's value; a second worker plays the feature trigger animation. The icon
 * worker runs on the scatter-animation token from the shared provider, not on the token passed in,
 * and checks it before each step. When that token is cancelled, or an OperationCanceledException
 * escapes, it falls back to a plain win update and a footer win reset. Short waits on the current
 * stage's token pace that fallback.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot421.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using Evtero;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using XLog;

    public class Slot421ScatterIconsWorker : IWorker
    {
        private const int InitialDelay = 100;
        /// <summary>
        /// Milliseconds waited before each of the two fallback footer updates.
        /// </summary>
        private const int DisplayDuration = 100;
        
        private readonly Slot421ScatterIconAnimationController _animationController;
        private readonly Slot421ScatterIconAnimationTokenProvider _tokenProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly ICondition _isFreeSpinsMode;
        private readonly ISpinStopFooter _footer;
        private readonly ICondition _isBonusWheel;
        private readonly IEventAggregator _eventAggregator;
        private readonly IStageHolder _stageHolder;

        public Slot421ScatterIconsWorker(
            Slot421ScatterIconAnimationController animationController,
            Slot421ScatterIconAnimationTokenProvider tokenProvider,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            IFooterFreeSpinsTotalWinController totalWinController,
            IConditionProvider conditionProvider,
            ISpinStopFooter footer,
            IEventAggregator eventAggregator,
            IStageHolder stageHolder)
        {
            _animationController = animationController;
            _tokenProvider = tokenProvider;
            _responseProvider = responseProvider;
            _totalWinController = totalWinController;
            _footer = footer;
            _eventAggregator = eventAggregator;
            _stageHolder = stageHolder;
            // Both conditions are looked up once by name here and queried at each use inside
            // DoWorkAsync.
            _isFreeSpinsMode = conditionProvider.GetCondition<ICondition>("IsFreeSpins");
            _isBonusWheel = conditionProvider.GetCondition<ICondition>("IsWheelBonusGame");
        }

        public async Task DoWorkAsync(CancellationToken token)
        { 
            try
            {
                // The icon animation and the digit count follow this provider token, which
                // Slot421SlotStopWorker renews after the reels stop, rather than the worker's own
                // token.
                CancellationToken stageCancellationToken = _tokenProvider.GetToken();
                
                // During free spins or the wheel bonus, the footer is put into its busy-spin state
                // before any cancellation check, so this happens even when the fallback path
                // follows.
                if (_isFreeSpinsMode.IsSatisfied() || _isBonusWheel.IsSatisfied())
                {
                    _footer.ToBusySpin();
                }
            
                // A token that is already cancelled skips the icon animation entirely and goes
                // straight to the fallback update.
                if (stageCancellationToken.IsCancellationRequested)
                {
                    await HandleOperationCanceledExceptionAsync();
                    return;
                }
            
                await _animationController.PlayScatterCoinsIconsAnimationAsync(stageCancellationToken);
                
                // Free spins show the round's accumulated win, while a base spin shows only this
                // spin's WinAmount; Current must be non-null here.
                var totalWin = _isFreeSpinsMode.IsSatisfied() 
                    ? _responseProvider.Current.FreeSpinAccumulatedWin
                    : _responseProvider.Current.WinAmount;
                
                if (stageCancellationToken.IsCancellationRequested)
                {
                    await HandleOperationCanceledExceptionAsync();
                    return;
                }
                // Counts the footer up to totalWin over 400 ms; a cancellation raised here is
                // handled by the catch below.
                await _totalWinController.StartDigitAnimationAsync(totalWin, stageCancellationToken, duration: 400)
                        .WithCancellation(stageCancellationToken);
            }
            catch (OperationCanceledException)
            {
               await HandleOperationCanceledExceptionAsync();
            }
        }

        /// <summary>
        /// Sends the spin's own WinAmount, not the accumulated free-spins win, and clears the
        /// footer win one wait later. Both waits use the current stage's token, so the fallback
        /// still runs after the scatter token is cancelled. An exception from these waits is not
        /// caught here.
        /// </summary>
        private async Task HandleOperationCanceledExceptionAsync()
        {
            await GameTimer.Wait(DisplayDuration, token: _stageHolder.CurrentStage.StageCancellationToken);
            _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(_responseProvider.Current.WinAmount));
            
            await GameTimer.Wait(DisplayDuration, token: _stageHolder.CurrentStage.StageCancellationToken);
            _footer?.ResetWin();
        }
    }
    
    /// <summary>
    /// Plays the feature trigger animation on the worker's own token.
    /// </summary>
    public class Slot421ScatterTriggerAnimationWorker : IWorker
    {
        private readonly Slot421ScatterIconAnimationController _animationController;

        public Slot421ScatterTriggerAnimationWorker(Slot421ScatterIconAnimationController animationController)
        {
            _animationController = animationController;
        }
        public Task DoWorkAsync(CancellationToken token)
        {
            // The catch covers only an OperationCanceledException thrown synchronously while the
            // call starts. A returned task that later ends as cancelled reaches the caller
            // unchanged.
            try
            {
                return _animationController.PlayFeatureTriggerAnimationAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            return Task.CompletedTask;
        }
    }
}
