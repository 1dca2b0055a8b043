/*
 * Holds the parts of the double re-spins flow that the begin, recovery and end processors call,
 * and each part branches on whether free spins are active. Begin sticks the giant icon set in free
 * spins, hands the free-spin count from the regular indicator to the facade, and otherwise sticks
 * the regular icons. Recovery also rewrites the view reels of both the start-game response and the
 * current response, sticks both icon sets, and reads the indicator count from the start-game
 * response. End waits a configured delay and shows the end popup. It then picks the next slot mode
 * and panels, clears both sticky icon sets, and posts the End and Win events before setting the
 * footer to idle.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Events;
using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
using Evtero;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins
{
    internal class Slot409DoubleRsInternalProcessor
    {
        /// <summary>
        /// Delay waited in EndRsProcessAsync between setting the footer to busy spin and showing
        /// the re-spins end popup.
        /// </summary>
        private readonly int _beforeShowEndPopupDelay;
        /// <summary>
        /// The regular indicator and its facade are toggled as a pair. During re-spins inside free
        /// spins the regular one is hidden and the facade shows the count. When re-spins end and
        /// free spins continue, the facade is hidden and the regular one is shown again.
        /// </summary>
        private readonly ICustomFreeSpinsIndicatorController _customFreeSpinsIndicatorRegularController;
        private readonly ICustomFreeSpinsIndicatorControllerFacade _customFreeSpinsIndicatorRegularControllerFacade;
        private readonly Slot409GiantStickyIconsController _giantStickyIconsController;
        private readonly ISlot409StickyIconsController _stickyIconsController;
        private readonly ISlot409ViewReelsModifier _viewReelsModifier;
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot409BgIconsSetter _iconsSetter;
        private readonly IEventAggregator _eventAggregator;
        private readonly IReSpinsEndPopupController _endPopupController;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly ISpinStopFooter _footer;
        private readonly Slot409BowlProgressiveController _bowlProgressiveController;
        private readonly IActiveJackpotPanelController _jackpotPanel;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly Slot409ReelBackgroundController _reelBackgroundController;
        private readonly FooterWinAmountController _winAmountController;
        private readonly IFreeSpinEndPopupController _endFsPopupController;

        /// <summary>
        /// Both conditions are fetched once by name. _isFreeSpins is evaluated again at several
        /// points, including when the Win event is built.
        /// </summary>
        private readonly ICondition _isFreeSpins;
        private readonly ICondition _isEndOfRsEndOfFs;

        public Slot409DoubleRsInternalProcessor(
            int beforeShowEndPopupDelay,
            ICustomFreeSpinsIndicatorController customFreeSpinsIndicatorRegularController,
            ICustomFreeSpinsIndicatorControllerFacade customFreeSpinsIndicatorRegularControllerFacade,
            IConditionProvider conditionProvider,
            Slot409GiantStickyIconsController giantStickyIconsController,
            ISlot409StickyIconsController stickyIconsController,
            ISlot409ViewReelsModifier viewReelsModifier,
            IStartGameResponseProvider startGameResponseProvider,
            IResponseProvider<SpinResponse> responseProvider,
            Slot409BgIconsSetter iconsSetter,
            IEventAggregator eventAggregator,
            IReSpinsEndPopupController endPopupController,
            Slot409SwitcherConfig switcherConfig,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            ISpinStopFooter footer,
            Slot409BowlProgressiveController bowlProgressiveController,
            IActiveJackpotPanelController jackpotPanel,
            IResponseProvider<Slot409MaasSpinModel> spinModel,
            Slot409ReelBackgroundController reelBackgroundController,
            FooterWinAmountController winAmountController,
            IFreeSpinEndPopupController endFsPopupController)
        {
            _beforeShowEndPopupDelay = beforeShowEndPopupDelay;
            _customFreeSpinsIndicatorRegularController = customFreeSpinsIndicatorRegularController;
            _customFreeSpinsIndicatorRegularControllerFacade = customFreeSpinsIndicatorRegularControllerFacade;
            _giantStickyIconsController = giantStickyIconsController;
            _stickyIconsController = stickyIconsController;
            _viewReelsModifier = viewReelsModifier;
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _iconsSetter = iconsSetter;
            _eventAggregator = eventAggregator;
            _endPopupController = endPopupController;
            _switcherConfig = switcherConfig;
            _multiModeSlotSwitcher = multiModeSlotSwitcher;
            _footer = footer;
            _bowlProgressiveController = bowlProgressiveController;
            _jackpotPanel = jackpotPanel;
            _spinModel = spinModel;
            _reelBackgroundController = reelBackgroundController;
            _winAmountController = winAmountController;
            _endFsPopupController = endFsPopupController;
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpinsActive");
            _isEndOfRsEndOfFs = conditionProvider.GetCondition<ICondition>("IsEndOfRsAndAndOfFs");
        }

        public async Task BeginRsProcessAsync(CancellationToken token)
        {
            // In free spins the giant sticky icons are set instead of the regular ones, and the
            // facade indicator is updated with the spin model's CurrentFreeSpinCount.
            if (_isFreeSpins.IsSatisfied())
            {
                await _giantStickyIconsController.StickAndSetUpIconsAsync(token);
                _customFreeSpinsIndicatorRegularController.HideIndicator();
                _customFreeSpinsIndicatorRegularControllerFacade.ShowIndicator(false);
                _customFreeSpinsIndicatorRegularControllerFacade
                    .UpdateIndicator(_spinModel.Current.CurrentFreeSpinCount);
            }
            else
            {
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
            }
        }

        public async Task RecoveryRsProcessAsync(CancellationToken token)
        {
            if (_isFreeSpins.IsSatisfied())
            {
                // In free spins, recovery sticks the giant set, rewrites the reels and then sticks
                // the regular set as well. BeginRsProcessAsync sticks only the giant set in free
                // spins.
                await _giantStickyIconsController.StickAndSetUpIconsAsync(token);

                // The start-game response's reels and the current response's reels both go through
                // the modifier with the same false flag, before the regular icons are stuck.
                _viewReelsModifier
                    .UpdateViewReelsForRegularRsFromFs(_startGameResponseProvider.Response.SpinResponse.ViewReels,
                        false);
                _viewReelsModifier.UpdateViewReelsForRegularRsFromFs(_responseProvider.Current.ViewReels, false);

                await _stickyIconsController.StickAndSetUpIconsAsync(token);
                _customFreeSpinsIndicatorRegularController.HideIndicator();
                _customFreeSpinsIndicatorRegularControllerFacade.ShowIndicator(false);
                // Here the count comes from the start-game response's CurrentFreeSpins, not from
                // the spin model as in BeginRsProcessAsync.
                _customFreeSpinsIndicatorRegularControllerFacade
                    .UpdateIndicator(_startGameResponseProvider.Response.SpinResponse.CurrentFreeSpins);
            }
            else
            {
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
            }
        }

        public async Task EndRsProcessAsync(CancellationToken token)
        {
            // The response is captured before any await, and the Win event at the end is built
            // from this captured object.
            var spinResponse = _responseProvider.Current;
            _footer.ToBusySpin();
            _footer.SetReSpinMode(false);

            // The end popup is shown only after this wait completes. WithCancellation lets the
            // token end the wait.
            await Evtero.GameTimer.Wait(_beforeShowEndPopupDelay, token: token).WithCancellation(token);
            await _endPopupController.ShowPopupAsync(token);

            // There are three outcomes: free spins that end together with the re-spins, free spins
            // that continue, or the base game.
            if (_isFreeSpins.IsSatisfied())
            {
                if (_isEndOfRsEndOfFs.IsSatisfied())
                {
                    // When re-spins and free spins end together, the free-spin reel background and
                    // the bowl progress are set before the free-spin end popup. The regular mode
                    // is switched to only after that popup closes, and SetProgress runs again
                    // after the switch.
                    _reelBackgroundController.ShowDefaultState(_switcherConfig.FreeSpinSlotMode);
                    _bowlProgressiveController.SetProgress();
                    
                    _iconsSetter.SetRandomIconsForBg();
                    await _endFsPopupController.ShowPopupAsync(token);
                    _multiModeSlotSwitcher.Switch(_switcherConfig.RegularSlotMode);
                    _customFreeSpinsIndicatorRegularControllerFacade.HideIndicator();
                    _bowlProgressiveController.SetProgress();
                }
                else
                {
                    // Free spins continue: the facade indicator is hidden, the regular indicator
                    // is shown again, and the slot returns to free-spin mode.
                    _customFreeSpinsIndicatorRegularControllerFacade.HideIndicator();
                    _customFreeSpinsIndicatorRegularController.ShowIndicator(false);
                    _multiModeSlotSwitcher.Switch(_switcherConfig.FreeSpinSlotMode);
                }
            }
            else
            {
                // Base-game path: back to regular mode, base-game jackpot panel, bowl progress and
                // a reset of the footer win amount. Only this branch resets the win amount.
                _multiModeSlotSwitcher.Switch(_switcherConfig.RegularSlotMode);
                _customFreeSpinsIndicatorRegularControllerFacade.HideIndicator();

                _iconsSetter.SetRandomIconsForBg();
                _jackpotPanel.EnablePanel("BaseGame");
                _bowlProgressiveController.SetProgress();
                _winAmountController.Reset();
            }

            // Both sticky icon sets are cleared on every path, after the branch above has switched
            // modes.
            _stickyIconsController.RemoveAll();
            _giantStickyIconsController.RemoveAll();

            // The footer is set to busy spin again before the events are posted, and it is set to
            // idle last.
            _footer.ToBusySpin();

            // Both events are sent without awaiting, so ToIdleSpin runs without waiting for their
            // handlers.
            _ = _eventAggregator.SendMessageAsync<RespinEvents.End>();
            // _isFreeSpins is evaluated again here, after the popups and mode switch. The
            // free-spins amount is sent only when it still holds. For example, a base-game end
            // reports the captured WinAmount with 0 free spins.
            _ = _eventAggregator.SendMessageAsync(new SlotEvents.Win(
                spinResponse.WinAmount, _isFreeSpins.IsSatisfied() ? spinResponse.FreeSpinsAmount : 0));

            _footer.ToIdleSpin();
        }
    }
}
