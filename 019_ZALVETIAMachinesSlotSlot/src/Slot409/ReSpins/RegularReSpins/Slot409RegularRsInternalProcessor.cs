/*
 * Holds the shared stages of a regular re-spins round: setting up sticky icons at the start,
 * restoring them on recovery, and closing the round. The begin and recovery methods use the
 * IsFreeSpinsActive condition to choose between giant and regular sticky icons, and they update
 * the custom free-spins indicator when free spins are on. EndRsProcessAsync runs the social
 * jackpot controller, waits, and shows the end popup. It then switches to the free-spin or the
 * regular slot mode depending on the conditions, clears all sticky icons and finally sends the End
 * and Win messages. The begin processors call BeginRsProcessAsync, and the multiplier recovery and
 * end processors call RecoveryRsProcessAsync and EndRsProcessAsync.
 */
using System.Threading.Tasks;
using System.Threading;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins;
using Evtero;
using Slots.Common;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.RegularReSpins
{
    internal class Slot409RegularRsInternalProcessor
    {
        private readonly ISlot409ViewReelsModifier _viewReelsModifier;
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        
        /// <summary>
        /// Passed to GameTimer.Wait after the social jackpot step and before the re-spins end
        /// popup.
        /// </summary>
        private readonly int _beforeShowEndPopupDelay;

        private readonly Slot409SocialJackpotController _socialJackpotController;

        private readonly IEventAggregator _eventAggregator;
        
        private readonly IReSpinsEndPopupController _endPopupController;
        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly ISpinStopFooter _footer;
        private readonly Slot409ReSpinsPanelController _reSpinsPanelController;
        /// <summary>
        /// This field and _bowlController have the same type and are injected separately; both get
        /// SetProgress when free spins end together with the round.
        /// </summary>
        private readonly Slot409BowlProgressiveController _bowlProgressiveController;

        private readonly IActiveJackpotPanelController _jackpotPanel;

        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly ICustomFreeSpinsIndicatorController _customFreeSpinsIndicatorController;
        private readonly Slot409GiantStickyIconsController _giantStickyIconsController;
        private readonly ISlot409StickyIconsController _stickyIconsController;
        private readonly Slot409BgIconsSetter _iconsSetterBase;
        private readonly Slot409ReelBackgroundController _reelBackgroundController;
        private readonly IFreeSpinEndPopupController _endFsPopupController;
        private readonly Slot409BowlProgressiveController _bowlController;
        private readonly FooterWinAmountController _winAmountController;
        /// <summary>
        /// Both conditions are resolved once in the constructor, but IsSatisfied is called again at
        /// every check rather than cached.
        /// </summary>
        private readonly ICondition _isFreeSpins;
        private readonly ICondition _isEndOfRsEndOfFs;

        /// <summary>
        /// Stores dependencies and resolves the two conditions from conditionProvider by their
        /// string names, which must match the names the provider knows.
        /// </summary>
        public Slot409RegularRsInternalProcessor(
            int beforeShowEndPopupDelay,
            IConditionProvider conditionProvider,
            Slot409SocialJackpotController socialJackpotController,
            IEventAggregator eventAggregator,
            IReSpinsEndPopupController endPopupController,
            IMultiModeSlotSwitcher multiModeSlotSwitcher,
            Slot409SwitcherConfig switcherConfig,
            ISpinStopFooter footer,
            Slot409ReSpinsPanelController reSpinsPanelController,
            Slot409BowlProgressiveController bowlProgressiveController,
            IActiveJackpotPanelController jackpotPanel,
            IResponseProvider<Slot409MaasSpinModel> spinModel,
            ICustomFreeSpinsIndicatorController customFreeSpinsIndicatorController,
            Slot409GiantStickyIconsController giantStickyIconsController,
            ISlot409StickyIconsController stickyIconsController,
            ISlot409ViewReelsModifier viewReelsModifier,
            IStartGameResponseProvider startGameResponseProvider,
            IResponseProvider<SpinResponse> responseProvider,
            Slot409BgIconsSetter iconsSetterBase,
            Slot409ReelBackgroundController reelBackgroundController,
            IFreeSpinEndPopupController endFsPopupController,
            Slot409BowlProgressiveController bowlController,
            FooterWinAmountController winAmountController)
        {
            _beforeShowEndPopupDelay = beforeShowEndPopupDelay;
            _socialJackpotController = socialJackpotController;
            _eventAggregator = eventAggregator;
            _endPopupController = endPopupController;
            _multiModeSlotSwitcher = multiModeSlotSwitcher;
            _switcherConfig = switcherConfig;
            _footer = footer;
            _reSpinsPanelController = reSpinsPanelController;
            _bowlProgressiveController = bowlProgressiveController;
            _jackpotPanel = jackpotPanel;
            _spinModel = spinModel;
            _customFreeSpinsIndicatorController = customFreeSpinsIndicatorController;
            _giantStickyIconsController = giantStickyIconsController;
            _stickyIconsController = stickyIconsController;
            _viewReelsModifier = viewReelsModifier;
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _iconsSetterBase = iconsSetterBase;
            _reelBackgroundController = reelBackgroundController;
            _endFsPopupController = endFsPopupController;
            _bowlController = bowlController;
            _winAmountController = winAmountController;
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpinsActive");
            _isEndOfRsEndOfFs = conditionProvider.GetCondition<ICondition>("IsEndOfRsAndAndOfFs");
        }

        public async Task BeginRsProcessAsync(CancellationToken token)
        {
            // In free spins the round uses giant sticky icons and the free-spins indicator; in the
            // base game it uses only the regular sticky icons.
            if (_isFreeSpins.IsSatisfied())
            {
                await _giantStickyIconsController.StickAndSetUpIconsAsync(token);
                
                // The indicator is called with false and then updated with CurrentFreeSpinCount
                // from the spin model.
                _customFreeSpinsIndicatorController.ShowIndicator(false);
                _customFreeSpinsIndicatorController.UpdateIndicator(_spinModel.Current.CurrentFreeSpinCount);
            }
            else
            {
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
            }
        }
        
        /// <summary>
        /// Rebuilds the sticky state of a round from the start-game response instead of running a
        /// fresh begin.
        /// </summary>
        public async Task RecoveryRsProcessAsync(CancellationToken token)
        {
            if (_isFreeSpins.IsSatisfied())
            {
                await _giantStickyIconsController.StickAndSetUpIconsAsync(token);
                // The start-game view reels and the current spin response view reels are both
                // adjusted, each with true, before the regular sticky icons are set up on top of
                // the giant ones.
                _viewReelsModifier.UpdateViewReelsForRegularRsFromFs(_startGameResponseProvider.Response.SpinResponse.ViewReels, true);
                _viewReelsModifier.UpdateViewReelsForRegularRsFromFs(_responseProvider.Current.ViewReels, true);
                // Unlike BeginRsProcessAsync, the free-spin branch here runs both sticky
                // controllers, with the giant ones first.
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
                
                _customFreeSpinsIndicatorController.ShowIndicator(false);
                // The free-spin count here comes from the start-game response, not from the spin
                // model used at begin.
                _customFreeSpinsIndicatorController.UpdateIndicator(_startGameResponseProvider.Response.SpinResponse.CurrentFreeSpins);
            }
            else
            {
                await _stickyIconsController.StickAndSetUpIconsAsync(token);
            }
        }

        public async Task EndRsProcessAsync(CancellationToken token)
        {
            // The social jackpot step runs first, while the footer is still in re-spin mode.
            await _socialJackpotController.ProcessAsync(token);
            
            // The current spin response is captured once, and the final Win message reads from
            // this reference. For example, WinAmount 500 and FreeSpinsAmount 3 give Win(500, 3) if
            // free spins are still active at that point and Win(500, 0) if not.
            var responseProvider = _responseProvider.Current;
            // The footer goes busy and leaves re-spin mode before the delay and the popup.
            _footer.ToBusySpin();
            _footer.SetReSpinMode(false);

            await GameTimer.Wait(_beforeShowEndPopupDelay, token: token).WithCancellation(token);
            await _endPopupController.ShowPopupAsync(token);

            // There are three outcomes: free spins ending with this round, free spins continuing,
            // or the base game.
            if (_isFreeSpins.IsSatisfied())
            {
                // When free spins end, the free-spin background is reset to default, bowl progress
                // is set and random background icons are placed. The free-spin end popup is then
                // awaited before switching to the regular mode.
                if (_isEndOfRsEndOfFs.IsSatisfied())
                {
                    _reelBackgroundController.ShowDefaultState(_switcherConfig.FreeSpinSlotMode);
                    _bowlController.SetProgress();
                    
                    _iconsSetterBase.SetRandomIconsForBg();
                    
                    await _endFsPopupController.ShowPopupAsync(token);

                    _multiModeSlotSwitcher.Switch(_switcherConfig.RegularSlotMode);

                    _bowlProgressiveController.SetProgress();
                }
                else
                {
                    // Free spins continue, so only the mode changes back to free spins; the sticky
                    // icons are still cleared below.
                    _multiModeSlotSwitcher.Switch(_switcherConfig.FreeSpinSlotMode);
                }
            }
            else
            {
                // Only this base-game branch enables the BaseGame jackpot panel and resets the
                // footer win amount.
                _multiModeSlotSwitcher.Switch(_switcherConfig.RegularSlotMode);
                _iconsSetterBase.SetRandomIconsForBg();
                
                _jackpotPanel.EnablePanel("BaseGame");

                _bowlProgressiveController.SetProgress();
                
                _winAmountController.Reset();
            }
            
            // Both sticky controllers are cleared in every branch, whichever kind of icon the
            // round used.
            _stickyIconsController.RemoveAll();
            _giantStickyIconsController.RemoveAll();
            _reSpinsPanelController.Hide();
            
            // The footer stays busy while End and Win are sent and turns idle only after them.
            _footer.ToBusySpin();
            
            _eventAggregator.SendMessageAsync<End>();
            
            // Free spins are checked again after the popups. The Win message carries the spin win
            // amount, and beside it the free-spin amount if free spins are still active.
            _eventAggregator.SendMessageAsync(new Win(responseProvider.WinAmount, _isFreeSpins.IsSatisfied() ? responseProvider.FreeSpinsAmount : 0));
            
            _footer.ToIdleSpin();
        }
    }
}
