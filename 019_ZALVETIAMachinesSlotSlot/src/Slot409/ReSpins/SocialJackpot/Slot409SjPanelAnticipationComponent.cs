/*
 * Turns the social jackpot item's anticipation on and off during respins. After each stop-respins
 * request finishes, two handlers run in subscription order. The first enables anticipation when a
 * grid's sticky icon count exactly equals a threshold. The second, in double grid mode only,
 * disables it when a grid hits that count but its respin counter is zero. Entering end of respins
 * always disables anticipation. Grid mode is re-read from the current spin response on each check.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.SocialJackpot
{
    public class Slot409SjPanelAnticipationComponent: SlotComponent
    {
        /// <summary>
        /// Threshold for the regular and per-grid sticky providers. The comparison is exact
        /// equality, so a count of 13 or 15 does not trigger anticipation.
        /// </summary>
        private const int IconsToAnticipation = 14;
        /// <summary>
        /// Threshold for the respins-from-free-spins providers, consulted only while the free spins
        /// condition is satisfied.
        /// </summary>
        private const int IconsToAnticipationRsFromFs = 6;
        
        private readonly Slot409DoubleRsCounterProvider _doubleRsCounterProvider;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotItemAnticipationController;
        private readonly ISlot409StickyIconsProvider _singleSlotStickyRsFromFsIconsProvider;
        private readonly ISlot409StickyIconsProvider _doubleSlotStickyRsFromFsIconsProvider;
        private readonly ISlot409StickyIconsProvider _singleSlotStickyIconsProvider;
        private readonly ISlot409StickyIconsProvider _doubleSlotStickyIconsProvider;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly ICondition _isSingleGridMode;
        private readonly ICondition _isDoubleGridMode;
        private readonly ICondition _isFs;

        public Slot409SjPanelAnticipationComponent(IResponseProvider<SpinResponse> responseProvider, Slot409DoubleRsCounterProvider doubleRsCounterProvider,
            IConditionProvider conditionProvider, ISocialJackpotItemAnticipationController socialJackpotItemAnticipationController,
            ISlot409StickyIconsProvider singleSlotStickyRsFromFsIconsProvider, ISlot409StickyIconsProvider doubleSlotStickyRsFromFsIconsProvider,
            ISlot409StickyIconsProvider singleSlotStickyIconsProvider, ISlot409StickyIconsProvider doubleSlotStickyIconsProvider,
            IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _doubleRsCounterProvider = doubleRsCounterProvider;
            _socialJackpotItemAnticipationController = socialJackpotItemAnticipationController;
            _singleSlotStickyRsFromFsIconsProvider = singleSlotStickyRsFromFsIconsProvider;
            _doubleSlotStickyRsFromFsIconsProvider = doubleSlotStickyRsFromFsIconsProvider;
            _singleSlotStickyIconsProvider = singleSlotStickyIconsProvider;
            _doubleSlotStickyIconsProvider = doubleSlotStickyIconsProvider;
            _gameStateMachine = gameStateMachine;
            // Plain condition; unlike the two grid-mode conditions below, it is not bound to the
            // response provider.
            _isFs = conditionProvider.GetCondition<ICondition>("IsFreeSpinsActive");
            // Wrapping with the response provider makes IsSatisfied evaluate against whatever
            // response is current at call time, not the one present at construction.
            _isSingleGridMode = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsSingleRsGridMode").WrapWithProvider(responseProvider);
            _isDoubleGridMode = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsDoubleRsGridMode").WrapWithProvider(responseProvider);

        }
        
        public override void Subscribe()
        {
            base.Subscribe();
            // Both handlers hang on the same Finished event and run in the order they were added.
            // In double mode the disable check therefore runs after the enable check and can undo
            // it on the same event.
            _gameStateMachine.GetMakeRequestToStopRespins().Finished += EnableAnticipationIfNeeded;
            _gameStateMachine.GetMakeRequestToStopRespins().Finished += DisableAnticipationByCondition;
            // Runs whatever the icon counts are, so anticipation never outlives the respins round.
            _gameStateMachine.GetEndOfReSpins().Entering += DisableAnticipation;
        }

        public override void Unsubscribe()
        {
            // Removes exactly the three handlers added in Subscribe; without this, repeated
            // Subscribe calls would stack duplicate handlers.
            _gameStateMachine.GetMakeRequestToStopRespins().Finished -= EnableAnticipationIfNeeded;
            _gameStateMachine.GetMakeRequestToStopRespins().Finished -= DisableAnticipationByCondition;
            _gameStateMachine.GetEndOfReSpins().Entering -= DisableAnticipation;
            base.Unsubscribe();
        }

        private void EnableAnticipationIfNeeded()
        {
            // Single grid succeeds on 14 "Regular" sticky icons, or on 6 from the RS-from-FS
            // provider while free spins are active. Example: 6 RS-from-FS icons with free spins
            // inactive do not enable.
            if (_isSingleGridMode.IsSatisfied() && 
                (_singleSlotStickyIconsProvider.GetAllIcons("Regular").Count == IconsToAnticipation ||
                 (_isFs.IsSatisfied() && _singleSlotStickyRsFromFsIconsProvider.GetAllIcons("Regular").Count == IconsToAnticipationRsFromFs)))
            {
                _socialJackpotItemAnticipationController.Enable();
                // Returning here skips the double-grid check once single-grid anticipation is
                // enabled.
                return;
            }
            
            if (_isDoubleGridMode.IsSatisfied() && ShouldEnableAnticipation())
            {
                _socialJackpotItemAnticipationController.Enable();
            }
        }

        private void DisableAnticipation()
        {
            _socialJackpotItemAnticipationController.Disable();
        }

        /// <summary>
        /// Only double grid mode is handled here. In single grid mode, this class turns
        /// anticipation off only through DisableAnticipation at end of respins.
        /// </summary>
        private void DisableAnticipationByCondition()
        {
            if (_isDoubleGridMode.IsSatisfied() && ShouldDisableAnticipationForDouble())
            {
                _socialJackpotItemAnticipationController.Disable();
            }
        }

        /// <summary>
        /// Checks each grid tag on its own. A grid qualifies when its sticky count matches the
        /// threshold and its respin counter is nonzero. Example: GRID_0 with 14 icons and 0 respins
        /// fails, but GRID_1 with 14 icons and 2 respins makes the result true.
        /// </summary>
        private bool ShouldEnableAnticipation()
        {
            if ((_doubleSlotStickyIconsProvider.GetAllIcons("GRID_0").Count == IconsToAnticipation &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_0").ReSpinCount != 0) ||
                (_doubleSlotStickyIconsProvider.GetAllIcons("GRID_1").Count == IconsToAnticipation &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_1").ReSpinCount != 0))
            {
                return true;
            }
            
            // The free-spins branch repeats the per-grid test with the RS-from-FS provider and the
            // lower threshold.
            if (_isFs.IsSatisfied() &&
                ((_doubleSlotStickyRsFromFsIconsProvider.GetAllIcons("GRID_0").Count == IconsToAnticipationRsFromFs &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_0").ReSpinCount != 0) ||
                (_doubleSlotStickyRsFromFsIconsProvider.GetAllIcons("GRID_1").Count == IconsToAnticipationRsFromFs &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_1").ReSpinCount != 0)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirror of ShouldEnableAnticipation that requires a counter of zero. Example: GRID_0 at
        /// 14 icons with 2 respins and GRID_1 at 14 icons with 0 respins makes both methods return
        /// true, so the enable call is followed by a disable.
        /// </summary>
        private bool ShouldDisableAnticipationForDouble()
        {
            if ((_doubleSlotStickyIconsProvider.GetAllIcons("GRID_0").Count == IconsToAnticipation &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_0").ReSpinCount == 0) ||
                (_doubleSlotStickyIconsProvider.GetAllIcons("GRID_1").Count == IconsToAnticipation &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_1").ReSpinCount == 0))
            {
                return true;
            }
            
            if (_isFs.IsSatisfied() &&
                ((_doubleSlotStickyRsFromFsIconsProvider.GetAllIcons("GRID_0").Count == IconsToAnticipationRsFromFs &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_0").ReSpinCount == 0) ||
                (_doubleSlotStickyRsFromFsIconsProvider.GetAllIcons("GRID_1").Count == IconsToAnticipationRsFromFs &&
                 _doubleRsCounterProvider.GetCounterByTag("GRID_1").ReSpinCount == 0)))
            {
                return true;
            }
            
            return false;
        }
    }
}
