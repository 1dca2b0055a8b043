/*
 * Runs the wheel bonus from start to finish. It saves the pre-bonus response, starts the music and
 * animates the footer to any amount already won. It then either shows the wheel or, on recovery,
 * collects the stored prize first. Each round waits for a spin click or an idle timeout, requests
 * a spin, stops the wheel on the returned wedge, plays the win, shows the jackpot popup and
 * collects the prize. A response whose NextRoute is "wheel" starts another round. Every await is
 * bound to the current stage's cancellation token: cancellation ends the flow quietly, and other
 * errors go to the slot error handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.UI;
using Evtero;
using ZALVETIA.Machines.Slot.Wheel;
using Slots.Common.StagesBase;
using Core.Utils;
using Slots.Common.Helpers;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus
{
    public class Slot421WheelBonusProcessor : IDisposable
    {
        private const string ReTriggerPopupId = "retriggerWheelPopup";
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly SlotErrorHandler _errorHandler;
        private readonly ISpinRequestor<SpinResponse> _spinRequester;
        private readonly ResponseHolder<SpinResponse> _responseHolder;
        private readonly IFramePulse _framePulse;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly Slot421WheelScreenUiController _wheelScreenUiController;
        private readonly Slot421WheelConfig _wheelConfig;
        private readonly IStageHolder _stageHolder;
        private readonly Slot421WheelPrizeCollector _wheelPrizeCollector;
        private readonly Slot421WheelControllerFacade _wheelControllerFacade;
        private readonly Slot421JackpotPopupController _jackpotPopupController;
        private readonly WheelInitialResponseProvider _wheelInitialResponseProvider;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotItemAnticipationController;
        private readonly Slot421WheelSoundController _soundController;

        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger ("Slot421WheelBonusProcessor", null);
        
        /// <summary>
        /// Read from the stage holder on every access, so it follows whichever stage is current
        /// rather than the one active at construction.
        /// </summary>
        private CancellationToken DisposeToken => _stageHolder.CurrentStage.StageCancellationToken;
        /// <summary>
        /// Bounds the idle timer of the current round; IdleStopTimeAsync replaces it each round,
        /// and a spin click cancels it.
        /// </summary>
        private CancellationTokenSource _idleTimeStopToken = new CancellationTokenSource();
        /// <summary>
        /// Bounds the spin-button wait of the current round; cancelled once the round's spin starts.
        /// </summary>
        private CancellationTokenSource _spinButtonWaitToken;

        public Slot421WheelBonusProcessor(
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            SlotErrorHandler errorHandler,
            ISpinRequestor<SpinResponse> spinRequester,
            ResponseHolder<SpinResponse> responseHolder,
            IFramePulse framePulse,
            Slot421WheelScreenUiController wheelScreenUiController,
            Slot421WheelConfig wheelConfig,
            IStageHolder stageHolder,
            IMachineOpenPopupManager machineOpenPopupManager,
            Slot421WheelPrizeCollector wheelPrizeCollector,
            Slot421WheelControllerFacade wheelControllerFacade,
            Slot421JackpotPopupController jackpotPopupController,
            WheelInitialResponseProvider wheelInitialResponseProvider,
            ISocialJackpotItemAnticipationController socialJackpotItemAnticipationController,
            Slot421WheelSoundController soundController)
        {
            _responseProvider = responseProvider;
            _errorHandler = errorHandler;
            _spinRequester = spinRequester;
            _responseHolder = responseHolder;
            _framePulse = framePulse;
            _wheelScreenUiController = wheelScreenUiController;
            _wheelConfig = wheelConfig;
            _stageHolder = stageHolder;
            _machineOpenPopupManager = machineOpenPopupManager;
            _wheelPrizeCollector = wheelPrizeCollector;
            _wheelControllerFacade = wheelControllerFacade;
            _jackpotPopupController = jackpotPopupController;
            _wheelInitialResponseProvider = wheelInitialResponseProvider;
            _socialJackpotItemAnticipationController = socialJackpotItemAnticipationController;
            _soundController = soundController;
        }

        /// <summary>
        /// The initial response is saved before any spin so DoWheelRequestAsync can copy its belt
        /// awards and view reels onto later responses. InitializeFacade runs only after the wheel
        /// is shown or the prize is collected, because it takes the scene from the UI controller.
        /// With isRecovery true, ShowWheelAsync is not called and the stored prize is animated into
        /// the footer instead.
        /// </summary>
        public async Task ProcessBonusAsync(bool isRecovery = false)
        {
            try
            {
                _wheelInitialResponseProvider.SaveInitialResponse();
                _soundController.PlayBackgroundSound();
                _wheelPrizeCollector.ResetWinAmount();
                await _wheelPrizeCollector.SetInitialWinAmount(DisposeToken);
                
                if (isRecovery)
                {
                    await _wheelPrizeCollector.CollectPrizeAsync(DisposeToken);
                }
                else
                {
                    await _wheelScreenUiController.ShowWheelAsync(DisposeToken);
                }
                
                InitializeFacade();
                await WheelFlowAsync();
                await _wheelScreenUiController.HideWheelAsync(DisposeToken);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Stage cancellation is treated as a normal exit. Any other failure is logged and
                // passed to the error handler. In both cases HideWheelAsync is skipped.
                Log.Error(exception.Message);
                await _errorHandler.Handle(exception, DisposeToken);
            }
        }

        /// <summary>
        /// One round of the bonus. A retrigger calls this method again at its end, so each extra
        /// round nests one call deeper until a response routes elsewhere.
        /// </summary>
        private async Task WheelFlowAsync()
        {
            _wheelControllerFacade.StartIdleRotating();
            _wheelScreenUiController.EnableSpinButton(true);
            
            // Linked to the stage token so the click wait also ends when the stage is cancelled. A
            // new source is made each round because the previous one is disposed below.
            _spinButtonWaitToken = CancellationTokenSource.CreateLinkedTokenSource(DisposeToken);
            // Whichever finishes first starts the spin: a click, or the configured IdleTime
            // running out, so the wheel spins by itself if the player does nothing. Cancelling the
            // source afterwards ends the click wait when the timer won.
            await Task.WhenAny(WaitSpinButtonClickedAsync(), IdleStopTimeAsync());
            _spinButtonWaitToken.Cancel();
            _spinButtonWaitToken.Dispose();
            
            // Jackpot anticipation stays enabled only from the spin request until the wheel stops.
            _socialJackpotItemAnticipationController.Enable();
            await StartSpinAsync();
            
            // The cancellation checks between steps end the round without running the win
            // presentation once the stage has ended.
            if (DisposeToken.IsCancellationRequested)
            {
                return;
            }

            await WaitWheelStopAsync();
            
            if (DisposeToken.IsCancellationRequested)
            {
                return;
            }

            _socialJackpotItemAnticipationController.Disable();
            await _wheelScreenUiController.HideWheelHighlightAsync(DisposeToken);
            await _wheelControllerFacade.WinSectorAsync(_responseProvider.Current.PlayedWheel.WonWedgeId, DisposeToken);

            // Music carries on into a retriggered round. It stops only when the next route leaves
            // the wheel, and the stop runs alongside the jackpot popup.
            var stopMusicTask = _responseProvider.Current.NextRoute != "wheel"
                ? _soundController.StopBackgroundSoundAsync(DisposeToken)
                : Task.CompletedTask;
            
            await Task.WhenAll(
                stopMusicTask,
                _jackpotPopupController.AddJackpotPopupAsync(DisposeToken, 1)
            );
            
            // Collection waits for the popup, so the footer total updates only after the jackpot
            // has been shown.
            await _wheelPrizeCollector.CollectPrizeAsync(DisposeToken);

            // With NextRoute "wheel", the retrigger popup is shown and the method recurses; any
            // other value returns to ProcessBonusAsync, which hides the wheel.
            if (_responseProvider.Current.NextRoute == "wheel")
            {
                await ShowReTriggerPopupAsync(DisposeToken);
                await WheelFlowAsync();
            }
        }

        /// <summary>
        /// The scene must be assigned before Initialize, because the facade reads it for the wheel
        /// transform and the wedge prize labels.
        /// </summary>
        private void InitializeFacade()
        {
            _wheelControllerFacade.WheelScene = _wheelScreenUiController.InitializeWheelUiAsync();
            _wheelControllerFacade.Initialize();
        }

        private Task ShowReTriggerPopupAsync(CancellationToken token)
        {
            return _machineOpenPopupManager
                .OpenPopupAsync<Slot421WheelBasePopupController<Slot421WheelBasePopup, string>, string, Unit>(ReTriggerPopupId, token);
        }

        /// <summary>
        /// After the request, the current spin model's BeltAwards and ViewReels are overwritten
        /// with the values saved at bonus start. The raw response is then pushed to the response
        /// holder.
        /// </summary>
        private async Task DoWheelRequestAsync()
        {
            var response = await _spinRequester.DoRequest();
            _responseProvider.Current.BeltAwards = _wheelInitialResponseProvider.InitialBeltAwards;
            _responseProvider.Current.ViewReels = _wheelInitialResponseProvider.InitialViewReels;
            _responseHolder.PushResponse(response);
        }
        
        /// <summary>
        /// The button is disabled first, so a second click cannot start another request. The stop
        /// target and highlight are set only after the response names the won wedge. Errors are
        /// handled here in the same way as in ProcessBonusAsync.
        /// </summary>
        private async Task StartSpinAsync()
        {
            if (DisposeToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                _wheelScreenUiController.EnableSpinButton(false);
                await DoWheelRequestAsync();
                _wheelControllerFacade.StopRotating(_responseProvider.Current.PlayedWheel.WonWedgeId);
                _wheelScreenUiController.ShowWheelHighlight();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message);
                await _errorHandler.Handle(exception, DisposeToken);
            }
        }

        /// <summary>
        /// Completes with the sector passed by the facade's WheelStopped event, or ends through the
        /// stage token.
        /// </summary>
        private Task<IWheelSector> WaitWheelStopAsync()
        {
            return TaskUtils.FromEvent<IWheelSector>(
                callback => _wheelControllerFacade.WheelStopped += callback,
                callback => _wheelControllerFacade.WheelStopped -= callback, DisposeToken);
        }

        /// <summary>
        /// Disposes the previous round's source and creates a new one, so the timer can be
        /// cancelled apart from the stage. The wait is driven by the frame pulse.
        /// </summary>
        private Task IdleStopTimeAsync()
        {
            try
            {
                _idleTimeStopToken?.Dispose();
                _idleTimeStopToken = new CancellationTokenSource();
                return GameTimer.Wait(_wheelConfig.IdleTime, _framePulse, _idleTimeStopToken.Token)
                    .WithCancellation(_idleTimeStopToken.Token);
            }
            catch (OperationCanceledException)
            {
            }

            return Task.CompletedTask;
        }
        
        /// <summary>
        /// The token is captured before awaiting, so the wait belongs to this round's source. After
        /// a click it cancels the idle timer so that timer does not keep running after the WhenAny
        /// in WheelFlowAsync.
        /// </summary>
        private async Task WaitSpinButtonClickedAsync()
        {
            var token = _spinButtonWaitToken.Token;
            await TaskUtils.FromEvent(evt =>
            {
                _wheelScreenUiController.OnWheelStart += evt;
            }, evt =>
            {
                _wheelScreenUiController.OnWheelStart -= evt;
            }, token)
            .WithCancellation(token);
            
            _idleTimeStopToken?.Cancel();
        }

        /// <summary>
        /// Only the idle timer source lives across rounds; the spin-button source is disposed
        /// inside each round.
        /// </summary>
        public void Dispose()
        {
            _idleTimeStopToken?.Dispose();
        }
    }
}
