/*
 * Rebuilds the respins presentation from the start-game response in a fixed order. The footer goes
 * busy, the background switches to respins, and fake reels are refreshed. The slot switches to
 * index 0, every engine is deactivated and the respin engines are activated. Initial respin icons
 * are placed, the footer enters respin mode, and the accumulated win is shown. Icons are then
 * stuck, multipliers are set and shown, and a Start event is sent. Failures follow the boost
 * worker: cancellation is silent, while other exceptions send a crash event, log, show a blocking
 * popup and end in OperationCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers
{
    public class Slot424ReSpinsRecoveryWorker : IWorker
    {
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFakeReelsController _fakeReels;
        private readonly Slot424ReSpinReelStateController _reSpinReelStateController;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot424BackgroundController _backgroundController;
        private readonly Slot424EngineActivator _engineActivator;
        private readonly Slot424StickyIconsController _stickyIconsController;
        private readonly Slot424StickyAnimationController _stickyAnimationController;
        private readonly FooterWinAmountController _winAmountController;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

        public Slot424ReSpinsRecoveryWorker(ISpinStopFooter footer, IMultiModeSlotSwitcher slotSwitcher,
            IEventAggregator eventAggregator, IFakeReelsController fakeReels,
            Slot424ReSpinReelStateController reSpinReelStateController,
            IResponseProvider<Slot424MaasStartGameModel> startGameResponseProvider,
            Slot424BackgroundController backgroundController,
            Slot424EngineActivator engineActivator, Slot424StickyIconsController stickyIconsController,
            Slot424StickyAnimationController stickyAnimationController, 
            FooterWinAmountController winAmountController, 
            IMachineOpenPopupManager machineOpenPopupManager, 
            IFeaturesErrorsEventStream featuresErrorsEventStream)
        {
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _eventAggregator = eventAggregator;
            _fakeReels = fakeReels;
            _reSpinReelStateController = reSpinReelStateController;
            _startGameResponseProvider = startGameResponseProvider;
            _backgroundController = backgroundController;
            _engineActivator = engineActivator;
            _stickyIconsController = stickyIconsController;
            _stickyAnimationController = stickyAnimationController;
            
            _winAmountController = winAmountController;
            _machineOpenPopupManager = machineOpenPopupManager;
            _featuresErrorsEventStream = featuresErrorsEventStream;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // Nothing is undone on cancellation or error, so an interrupted run leaves every step
            // before the interruption applied, and Start is never sent.
            try
            {
                // Set first, so the footer shows a busy spin for the whole restore, however long
                // the awaits below take.
                _footer.ToBusySpin();
                _backgroundController.ChangeBackgroundToRespins();
                _fakeReels.UpdateFakeReels();
                // Awaited before any engine is touched, so the deactivate and activate pair below
                // runs only after the switch has completed.
                await _slotSwitcher.SwitchAsync(0, token);
                // Deactivating everything first means that, afterwards, only the engines turned on
                // by ActivateRespinEngines are active, whatever state was left before.
                _engineActivator.DeactivateAllEngines();
                _engineActivator.ActivateRespinEngines(true);
                // Icons are placed here but only stuck further down, after the footer mode and win
                // amount have been updated.
                await _reSpinReelStateController.SetInitialRespinIconsAsync(token);
                _footer.SetReSpinMode(true);
                // The amount comes from the start-game response rather than from a spin response.
                _winAmountController.SetAmount(_startGameResponseProvider.Current.AccumulatedWin);
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
                // Unlike the boost worker, multipliers are set and shown here with no
                // boost-condition check.
                _stickyAnimationController.SetMultipliers();
                await _stickyAnimationController.ShowMultipliersAsync(token);
                // Sent only when every step above has completed without an exception.
                _eventAggregator.SendMessage<Start>();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                _eventAggregator.SendMessage<Slot424ReSpinsCrashOccursEvent>();
                _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.RespinsRecoveryWorkerException, e.Message, e);
                // As in the boost worker, the exception thrown after the popup comes from inside
                // this catch block and so propagates out of DoWorkAsync.
                await ShowSomethingWentWrongPopup(token);
            }
        }

        private async Task ShowSomethingWentWrongPopup(CancellationToken token)
        {
            await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(
                Unit.Nothing,
                token,
                BlockingActionCommandType.CustomRespinFlow,
                true,
                BlockingActionSource.Feature
            );
            throw new OperationCanceledException();
        }
    }
}
