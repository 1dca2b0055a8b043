/*
 * Runs the transition into respins as one worker step. It puts the footer in respin mode and fills
 * the respin bowl when the named no-instant-win condition holds. It then shows the start popup and
 * switches the slot to engine 0 with only respin engines active. Next it seeds their icons,
 * refreshes fake reels and the counter, and finally sends Start. Any failure other than
 * cancellation of the given token sends a crash event, logs it, shows the error popup and then
 * ends the worker as cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.BlockingAction;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers
{
    public class Slot424BeginReSpinsWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IReSpinsStartPopupController _startPopupController;
        private readonly IFakeReelsController _fakeReels;
        private readonly Slot424ReSpinReelStateController _reSpinReelStateController;
        private readonly IEventAggregator _eventAggregator;
        private readonly Slot424BackgroundController _backgroundController;
        private readonly Slot424EngineActivator _engineActivator;
        private readonly BowlAggregationController _bowlAggregationController;
        private readonly IResponseProvider<SpinResponse> _spinResponse;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
        /// <summary>
        /// Resolved once in the constructor from the provider under the name NoInstantWinTriggered,
        /// then checked on every run.
        /// </summary>
        private readonly ICondition _noInstantWinCondition;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

        public Slot424BeginReSpinsWorker(ISpinStopFooter footer, IMultiModeSlotSwitcher slotSwitcher, IReSpinsStartPopupController startPopupController,
            IFakeReelsController fakeReels, Slot424ReSpinReelStateController reSpinReelStateController, IEventAggregator eventAggregator,
            Slot424BackgroundController backgroundController, Slot424EngineActivator engineActivator, BowlAggregationController bowlAggregationController,
            IResponseProvider<SpinResponse> spinResponse, ICustomReSpinsIndicatorController reSpinCounterController, IConditionProvider conditionProvider,
            IResponseProvider<Slot424MaasSpinModel> responseProvider,
            IMachineOpenPopupManager machineOpenPopupManager, IFeaturesErrorsEventStream featuresErrorsEventStream)
        {
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _startPopupController = startPopupController;
            _fakeReels = fakeReels;
            _reSpinReelStateController = reSpinReelStateController;
            _eventAggregator = eventAggregator;
            _backgroundController = backgroundController;
            _engineActivator = engineActivator;
            _bowlAggregationController = bowlAggregationController;
            _spinResponse = spinResponse;
            _reSpinCounterController = reSpinCounterController;
            _responseProvider = responseProvider;
            _machineOpenPopupManager = machineOpenPopupManager;
            _featuresErrorsEventStream = featuresErrorsEventStream;
            
            _noInstantWinCondition = conditionProvider.GetCondition<ICondition>("NoInstantWinTriggered");
        }
        
        /// <summary>
        /// Engines are switched and re-activated before SetInitialRespinIconsAsync because it reads
        /// the activator's active respin engines. Fake reels are refreshed only after those icons
        /// are set.
        /// </summary>
        public async Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                _footer.SetReSpinMode(true);
                
                if (_noInstantWinCondition.IsSatisfied())
                {
                    // "ResSpinBowl" is the same bowl the end-of-respins worker resets when respins
                    // finish.
                    await _bowlAggregationController.WinAsync("ResSpinBowl", token).WithCancellation(token);
                }
                
                await _startPopupController.ShowPopupAsync(token);
                _footer.ResetWin();
                _backgroundController.ChangeBackgroundToRespins();
                await _slotSwitcher.SwitchAsync(0, token);
                _engineActivator.DeactivateAllEngines();
                _engineActivator.ActivateRespinEngines(false);
                await _reSpinReelStateController.SetInitialRespinIconsAsync(token);
                _fakeReels.UpdateFakeReels();
                // The remaining respin count comes from the generic SpinResponse, while the
                // accumulated free spin win below comes from the Slot424 model.
                _reSpinCounterController.UpdateIndicator(_spinResponse.Current.ReSpinCount);

                if (_responseProvider.Current.FreeSpinAccumulatedWin > 0)
                {
                    // Only a positive accumulated free spin win is pushed to the display. The send
                    // is not awaited, so Start follows without waiting for it.
                    _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(_responseProvider.Current.FreeSpinAccumulatedWin));
                }
                
                _eventAggregator.SendMessage<Start>();
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Only cancellation of this worker's own token is passed on unchanged. An
                // OperationCanceledException from any other source falls to the handler below and
                // is treated as a crash.
                throw;
            }
            catch (Exception ex)
            {
                _eventAggregator.SendMessage<Slot424ReSpinsCrashOccursEvent>();
                _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.Unknown, ex.Message, ex);
                await ShowSomethingWentWrongPopup(token);
            }
        }
        
        /// <summary>
        /// Opens the blocking something-went-wrong popup. Once that task completes, it throws
        /// OperationCanceledException so the failed worker ends as cancelled rather than
        /// completing. Because it is awaited inside a catch block, this exception leaves
        /// DoWorkAsync.
        /// </summary>
        private async Task ShowSomethingWentWrongPopup(CancellationToken token)
        {
            await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(Unit.Nothing, token,
                BlockingActionCommandType.SomethingWentWrongPopup, true, BlockingActionSource.Machine);
            throw new OperationCanceledException();
        }
    }
}
