/*
 * Winds down respins and returns the machine to the base game. It settles the sticky icons and
 * sends Stop and End, then plays the icon win sequence under a skippable token. Next it shows the
 * end popup, credits the respin win to the session and restores the background, jackpot panel,
 * regular engines and footer. When the round has free spins, it adds the respin win to the free
 * spin total and fills the instant win bowl; otherwise it only advances that bowl. Cancellation
 * ends the worker quietly, while other errors follow the crash path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.SkippableToken;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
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
    public class Slot424EndOfReSpinsWorker : IWorker
    {
        private readonly Slot424StickyIconsController _stickyIconsController;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly BowlsController _bowlsController;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IFakeReelsController _fakeReels;
        private readonly IReSpinsEndPopupController _reSpinsEndController;
        private readonly DefaultParamsConfig _paramsConfig;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly Slot424BackgroundController _backgroundController;
        private readonly IActiveJackpotPanelController _jackpotPanel;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotController;
        private readonly IGameSession _gameSession;
        private readonly Slot424EngineActivator _engineActivator;
        private readonly Slot424RespinStickyIconsHolder _stickyIconsHolder;
        private readonly Slor424RespinIconWinController _iconWinController;
        private readonly Slot424RespinBoosIconsDataHolder _boosIconsDataHolder;
        private readonly IStickyIconController _stickyIconController;
        /// <summary>
        /// Supplies the token passed to the icon win sequence; the using block disposes it once
        /// that sequence ends.
        /// </summary>
        private readonly SlotSkippableTokenProvider _slotSkippableTokenProvider;
        private readonly FooterWinAmountController _winAmountController;
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;

        public Slot424EndOfReSpinsWorker(Slot424StickyIconsController stickyIconsController,
            IResponseProvider<SpinResponse> responseProvider,
            BowlsController bowlsController, IEventAggregator eventAggregator, ISpinStopFooter footer,
            IMultiModeSlotSwitcher slotSwitcher, IFakeReelsController fakeReels,
            IReSpinsEndPopupController reSpinsEndController, DefaultParamsConfig paramsConfig,
            IResponseProvider<Slot424MaasSpinModel> spinModel, Slot424BackgroundController backgroundController,
            IActiveJackpotPanelController jackpotPanel, ISocialJackpotItemAnticipationController socialJackpotController,
            IGameSession gameSession, Slot424EngineActivator engineActivator,
            Slot424RespinStickyIconsHolder stickyIconsHolder, Slor424RespinIconWinController iconWinController,
            Slot424RespinBoosIconsDataHolder boosIconsDataHolder, IStickyIconController stickyIconController,
            SlotSkippableTokenProvider slotSkippableTokenProvider, FooterWinAmountController winAmountController,
            IMachineOpenPopupManager machineOpenPopupManager, IFeaturesErrorsEventStream featuresErrorsEventStream)
        {
            _stickyIconsController = stickyIconsController;
            _responseProvider = responseProvider;
            _bowlsController = bowlsController;
            _eventAggregator = eventAggregator;
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _fakeReels = fakeReels;
            _reSpinsEndController = reSpinsEndController;
            _paramsConfig = paramsConfig;
            _spinModel = spinModel;
            _backgroundController = backgroundController;
            _jackpotPanel = jackpotPanel;
            _socialJackpotController = socialJackpotController;
            _gameSession = gameSession;
            _engineActivator = engineActivator;
            _stickyIconsHolder = stickyIconsHolder;
            _iconWinController = iconWinController;
            _boosIconsDataHolder = boosIconsDataHolder;
            _stickyIconController = stickyIconController;
            _slotSkippableTokenProvider = slotSkippableTokenProvider;
            _winAmountController = winAmountController;
            _machineOpenPopupManager = machineOpenPopupManager;
            _featuresErrorsEventStream = featuresErrorsEventStream;
        }

        /// <summary>
        /// Icons are stuck before the win sequence plays, and the win is credited only after the
        /// end popup. The slot switches to the regular engine before base game engines are
        /// activated.
        /// </summary>
        public async Task DoWorkAsync(CancellationToken token)
        {
            // An OperationCanceledException from any step below makes the method return normally,
            // leaving the later reset steps undone. Other exceptions take the crash path.
            try
            {
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
                // The footer goes to busy stop and Stop and End are sent before the win sequence
                // starts.
                _footer.ToBusyStop();
                _eventAggregator.SendMessage<Stop>();
                _eventAggregator.SendMessage<End>();

                try
                {
                    using (var slotSkippableToken = _slotSkippableTokenProvider.GetSkippableToken())
                    {
                        // The sequence runs on the skippable token rather than the worker token,
                        // so skipping it does not cancel the rest of this worker.
                        await _iconWinController.ProcessWinAsync(slotSkippableToken.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                    // When the sequence is cancelled, the win box is set straight to the final
                    // WinAmount, so a skipped sequence still shows the full respin win.
                    await _iconWinController.ForceUpdateWinBox(_spinModel.Current.WinAmount, token);
                }
                
                await _reSpinsEndController.ShowPopupAsync(token);
                // WinAmount is added to the session's coins here, after the popup, whether or not
                // the win sequence was skipped.
                _gameSession.AddToCoinsFromSlot(_spinModel.Current.WinAmount);

                _backgroundController.ChangeBackgroundToBaseGame();
                _socialJackpotController.Disable();
                _jackpotPanel.EnableStaticPanel("BaseGame");

                _fakeReels.UpdateFakeReels();
                _stickyIconsHolder.ClearIcons();

                // RegularEngineIndex comes from config, while respins ran on engine 0.
                await _slotSwitcher.SwitchAsync(_paramsConfig.RegularEngineIndex, token);

                _engineActivator.DeactivateAllEngines();
                _engineActivator.ActivateBaseGameEngines();

                _footer.SetReSpinMode(false);
                // Resets the same "ResSpinBowl" that the begin worker fills.
                _bowlsController.Reset("ResSpinBowl");

                // With free spins in the round, the shown total is the accumulated free spin win
                // plus this respin win. For example, 500 + 200 shows 700.
                if (_spinModel.Current.TotalFreeSpinCount > 0)
                {
                    var totalAmount = _spinModel.Current.FreeSpinAccumulatedWin + _spinModel.Current.WinAmount;
                    _winAmountController.UpdateAmount(totalAmount, 1000);

                    // Only when the current free spin count is 0 is that total written back into
                    // both response models, so later reads see 700 as the free spin amount.
                    // Otherwise only the display changes.
                    if (_spinModel.Current.CurrentFreeSpinCount == 0)
                    {
                        _spinModel.Current.FreeSpinAccumulatedWin = totalAmount;
                        _responseProvider.Current.FreeSpinsAmount = totalAmount;
                    }
                    
                    _bowlsController.SetToMaxState("InstantWinBowl");
                }
                else
                {
                    _bowlsController.SetProgress("InstantWinBowl");
                }
                
                _boosIconsDataHolder.ClearBoostedIcons();
                _stickyIconController.RemoveIcons();
                _footer.ToIdleSpin();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Same crash path as the begin worker: a crash event, then an error log with the
                // exception message, then the popup.
                _eventAggregator.SendMessage<Slot424ReSpinsCrashOccursEvent>();
                _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.Unknown, ex.Message, ex);
                await ShowSomethingWentWrongPopup(token);
            }
        }
        
        /// <summary>
        /// Throws OperationCanceledException after the popup task completes. Since it is raised
        /// inside the catch block, the handler above does not catch it, and it leaves DoWorkAsync.
        /// </summary>
        private async Task ShowSomethingWentWrongPopup(CancellationToken token)
        {
            await _machineOpenPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(Unit.Nothing, token,
                BlockingActionCommandType.SomethingWentWrongPopup, true, BlockingActionSource.Machine);
            throw new OperationCanceledException();
        }
    }
}
