/*
 * Runs the wheel bonus: it sets up the wheel screen and music, waits for a spin click or an idle
 * timeout, requests the result, spins the wheel to the won prize, collects it, and repeats while
 * the response routes back to the wheel. ProcessBonusAsync is the entry point and wraps the whole
 * flow in error handling. WheelFlowAsync plays one round and calls itself for the next.
 * WaitSpinButtonClickedAsync and IdleStopTimeAsync race each other through the shared
 * _idleTimeStopToken, and most awaits use the current stage's token, so leaving the stage ends the
 * flow quietly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Evtero;
using Slots.Common;
using Slots.Common.BlockingAction;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using GameTimer = Evtero.GameTimer;
using TaskUtils = Core.Utils.TaskUtils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel
{
    public class Slot450WheelProcessor
    {
        private readonly SlotErrorHandler _errorHandler;
        private readonly Slot450JackpotPopupController _jackpotPopupController;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly ResponseHolder<SpinResponse> _responseHolder;
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly Slot450WheelSoundController _soundController;
        private readonly MaasSpinRequestor _spinRequester;
        private readonly IStageHolder _stageHolder;
        private readonly IResponseProvider<Slot450MaasStartGameModel>_startGameResponseProvider;
        private readonly Slot450WheelInitialResponseProvider _wheelInitialResponseProvider;
        private readonly Slot450WheelPrizeCollector _wheelPrizeCollector;
        private readonly Slot450WheelScreenUiController _wheelScreenUiController;
        private readonly Slot450MainConfig _config;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Read anew on each access, so it follows whichever stage is current at that moment;
        /// cancellation of it is treated as a silent stop of the flow.
        /// </summary>
        private CancellationToken DisposeToken => _stageHolder.CurrentStage.StageCancellationToken;
        /// <summary>
        /// Shared by the two waiters of a round: IdleStopTimeAsync replaces it each round and
        /// WaitSpinButtonClickedAsync cancels it once the player spins.
        /// </summary>
        private CancellationTokenSource _idleTimeStopToken = new CancellationTokenSource();
        
        private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(Slot450WheelProcessor));

        public Slot450WheelProcessor(
            IResponseProvider<Slot450MaasSpinModel> responseProvider,
            SlotErrorHandler errorHandler,
            MaasSpinRequestor spinRequester,
            ResponseHolder<SpinResponse> responseHolder,
            Slot450WheelScreenUiController wheelScreenUiController,
            IStageHolder stageHolder,
            IMachineOpenPopupManager machineOpenPopupManager,
            Slot450WheelPrizeCollector wheelPrizeCollector,
            Slot450WheelSoundController soundController,
            Slot450JackpotPopupController jackpotPopupController,
            Slot450WheelInitialResponseProvider wheelInitialResponseProvider,
            IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider,
            Slot450MainConfig config,
            IFramePulse framePulse
        )
        {
            _responseProvider = responseProvider;
            _errorHandler = errorHandler;
            _spinRequester = spinRequester;
            _responseHolder = responseHolder;
            _wheelScreenUiController = wheelScreenUiController;
            _stageHolder = stageHolder;
            _machineOpenPopupManager = machineOpenPopupManager;
            _wheelPrizeCollector = wheelPrizeCollector;
            _soundController = soundController;
            _jackpotPopupController = jackpotPopupController;
            _wheelInitialResponseProvider = wheelInitialResponseProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _config = config;
            _framePulse = framePulse;
        }

        public async Task ProcessBonusAsync(bool isSuperWheel = false, bool isRecovery = false)
        {
            try
            {
                // Snapshot taken before any wheel request; DoWheelRequestAsync later writes its
                // InitialViewReels back into the current response.
                _wheelInitialResponseProvider.SaveInitialResponse();
                
                // Uses the spin response's wheel when a spin response exists, otherwise falls back
                // to the start-game response's wheel.
                _wheelScreenUiController.InitializeFakeReels(
                    isSuperWheel,
                    _responseProvider.Current?.Wheel ??
                    _startGameResponseProvider.Current.Wheel,
                    isFirstSpin: true
                    );
                
                _soundController.PlayBackgroundSound(isSuperWheel);
                // The win amount is zeroed before the initial amount is set, so a previous bonus
                // total does not carry over.
                _wheelPrizeCollector.ResetWinAmount();
                
                await _wheelPrizeCollector.SetInitialWinAmountAsync(DisposeToken);
                
                // On recovery, prize collection runs in place of the show animation;
                // Slot450WheelShowComponent shows the wheel during initialization when the
                // recovery condition holds.
                if (isRecovery)
                    await _wheelPrizeCollector.CollectPrizeAsync(DisposeToken);
                else
                   await _wheelScreenUiController.ShowWheelAsync(isSuperWheel, DisposeToken);
                
                _wheelScreenUiController.InitializeWheelUi();
                
                // Returns only after the last round, when a response no longer routes to the
                // wheel, or after cancellation.
                await WheelFlowAsync(isSuperWheel);
                
                await _wheelScreenUiController.HideWheelAsync(isSuperWheel, DisposeToken);
            }
            catch (OperationCanceledException)
            {
                // just stop the flow
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                await _errorHandler.Handle(ex, DisposeToken);
            }
        }

        /// <summary>
        /// One round: enable the button, wait for a click or the idle timeout, request the result,
        /// animate to PlayedWheel, stop the music on the final round, show the jackpot popup,
        /// collect the prize, and recurse when NextRoute is "wheel", adding one nested call per
        /// extra round.
        /// </summary>
        private async Task WheelFlowAsync(bool isSuperWheel)
        {
            _wheelScreenUiController.EnableSpinButton(true);
            using (var buttonWaitToken = CancellationTokenSource.CreateLinkedTokenSource(DisposeToken))
            {
                // Whichever finishes first starts the spin, so an idle player gets an automatic
                // spin after WheelConfig.IdleTime; the linked source is then cancelled so the
                // click wait stops if the timer won.
                await Task.WhenAny(
                    WaitSpinButtonClickedAsync(buttonWaitToken.Token),
                    IdleStopTimeAsync()
                );
                buttonWaitToken.Cancel();
            }
            // StartSpinAsync disables the button first, so clicks during the request cannot start
            // a second one.
            await StartSpinAsync();
            _wheelScreenUiController.SetWheelWonPrize(
                isSuperWheel, _responseProvider.Current.PlayedWheel
                );
            await _wheelScreenUiController.SpinWheelAsync(isSuperWheel, DisposeToken);

            // Skips prize handling when the stage ended during the spin animation.
            if (DisposeToken.IsCancellationRequested) return;

            // Music stops only on the last round and keeps playing between chained rounds; for
            // example, NextRoute "wheel" yields a completed task, while "spin" starts the stop.
            var wheelStopSoundTask = _responseProvider.Current.NextRoute != "wheel"
                ? _soundController.StopBackgroundSoundAsync(isSuperWheel, DisposeToken)
                : Task.CompletedTask;

            // Music stop and jackpot popup run concurrently; the prize is collected only after
            // both finish.
            await Task.WhenAll(
                wheelStopSoundTask,
                _jackpotPopupController.AddJackpotPopupAsync(DisposeToken, 1)
                );

            await _wheelPrizeCollector.CollectPrizeAsync(DisposeToken);

            // Another round follows: the fake reels are rebuilt from the wheel just played with
            // isFirstSpin false, and the wheel idles until the next click or timeout.
            if (_responseProvider.Current.NextRoute == "wheel")
            {
                _wheelScreenUiController.ResetFakeReels(
                    isSuperWheel,
                    _responseProvider.Current.PlayedWheel);
                _wheelScreenUiController.InitializeFakeReels(
                    isSuperWheel,
                    _responseProvider.Current.PlayedWheel
                        .Wheel,
                    isFirstSpin: false
                    );
                _wheelScreenUiController.IdleWheel(isSuperWheel);
                await WheelFlowAsync(isSuperWheel);
            }
        }

        /// <summary>
        /// Sends the wheel spin request and pushes the result into the response holder; exceptions
        /// are caught here and passed to the error handler.
        /// </summary>
        private async Task DoWheelRequestAsync()
        {
            try
            {
                var response = await _spinRequester.DoRequest();
                // A null response opens the error popup and nothing is pushed.
                if (response == null)
                {
                    // CancellationToken.None keeps the popup from being cancelled with the stage;
                    // the popup's source command is GoToLobby.
                    await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(
                        Unit.Nothing,
                        CancellationToken.None,
                        sourceButtonCommand: BlockingActionCommandType.GoToLobby
                        );
                    return;
                }

                // Written before PushResponse: the provider's current response gets the ViewReels
                // saved by SaveInitialResponse.
                _responseProvider.Current.ViewReels =
                    _wheelInitialResponseProvider.InitialViewReels;
                _responseHolder.PushResponse(response);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                await _errorHandler.Handle(ex, DisposeToken);
            }
        }

        private async Task StartSpinAsync()
        {
            // Returns at once if the stage is already cancelled, so no request is sent.
            if (DisposeToken.IsCancellationRequested) return;

            try
            {
                _wheelScreenUiController.EnableSpinButton(false);
                await DoWheelRequestAsync();
            }
            catch (OperationCanceledException)
            {
                // just stop the flow
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                await _errorHandler.Handle(ex, DisposeToken);
            }
        }

        /// <summary>
        /// Completes when OnWheelStarted fires, then cancels the idle timer so it stops counting.
        /// </summary>
        private async Task WaitSpinButtonClickedAsync(CancellationToken token)
        {
            await TaskUtils.FromEvent(
                e => _wheelScreenUiController.OnWheelStarted += e,
                e => _wheelScreenUiController.OnWheelStarted -= e,token)
                .WithCancellation(token);
            
            _idleTimeStopToken?.Cancel();
        }

        /// <summary>
        /// A cancelled CancellationTokenSource cannot be reused, so each round disposes the old one
        /// and creates a fresh one; the returned task completes after WheelConfig.IdleTime, counted
        /// by the frame pulse, unless cancelled.
        /// </summary>
        private Task IdleStopTimeAsync()
        {
            try
            {
                _idleTimeStopToken?.Dispose();
                _idleTimeStopToken = new CancellationTokenSource();
                return GameTimer.Wait(_config.WheelConfig.IdleTime, _framePulse, _idleTimeStopToken.Token)
                    .WithCancellation(_idleTimeStopToken.Token);
            }
            catch (OperationCanceledException)
            {
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Disposes only the current idle source.
            _idleTimeStopToken?.Dispose();
        }
    }
}
