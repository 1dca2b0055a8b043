/*
 * Runs the main work of each double re-spin. It first executes the per-slot actions of the left
 * and right double re-spin slots in parallel, each gated by its own condition. It then runs
 * retrigger handling, icon sticking, the chest flow and the social jackpot strictly one after
 * another. Every step receives the same cancellation token. The parallel actions and the icon step
 * are also wrapped in WithCancellation, so their waits end once the token is cancelled.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.DoubleRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.SocialJackpot;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors
{
    internal class Slot409DoubleReSpinsProcessor : IReSpinsProcessor
    {
        public string ReSpinsType { get; }

        private readonly Slot409DoubleRsUiStateFacade _uiStateFacade;
        private readonly Slot409SocialJackpotController _socialJackpotController;
        private readonly Slot409DoubleRsRetriggerController _rsRetriggerController;
        private readonly ISlot409RsChestFlowProcessor _chestFlowProcessor;
        private readonly Slot409SwitcherConfig _slotSwitcherConfig;
        private readonly IMultipleSlotActionExecutionController _actionExecutionController;
        private readonly ISlot409StickyIconsController _iconsController;

        /// <summary>
        /// Per-slot conditions, fetched by name at construction, that decide whether each slot's
        /// action set runs on this spin.
        /// </summary>
        private readonly ICondition _isNotFinishedWithFirstFinishedSpinLeftSlot;
        private readonly ICondition _isNotFinishedWithFirstFinishedSpinRightSlot;

        public Slot409DoubleReSpinsProcessor(
            string reSpinsType,
            Slot409SocialJackpotController socialJackpotController,
            Slot409DoubleRsRetriggerController rsRetriggerController,
            ISlot409RsChestFlowProcessor chestFlowProcessor,
            IConditionProvider conditionProvider,
            Slot409SwitcherConfig switcherConfig,
            IMultipleSlotActionExecutionController actionExecutionController,
            ISlot409StickyIconsController iconsController,
            Slot409DoubleRsUiStateFacade uiStateFacade)
        {
            _socialJackpotController = socialJackpotController;
            _rsRetriggerController = rsRetriggerController;
            _chestFlowProcessor = chestFlowProcessor;
            _slotSwitcherConfig = switcherConfig;
            _actionExecutionController = actionExecutionController;
            _iconsController = iconsController;
            _uiStateFacade = uiStateFacade;
            ReSpinsType = reSpinsType;

            _isNotFinishedWithFirstFinishedSpinLeftSlot =
                conditionProvider.GetCondition<ICondition>("IsNotFinishedWithFirstFinishedSpinLeftSlot");
            _isNotFinishedWithFirstFinishedSpinRightSlot =
                conditionProvider.GetCondition<ICondition>("IsNotFinishedWithFirstFinishedSpinRightSlot");
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // Each slot id, as a string, selects its action set, and each set runs only if its own
            // condition holds. WhenAll waits for both sides, and WithCancellation stops the wait
            // if the token is cancelled.
            await Task.WhenAll(
                _actionExecutionController.ExecuteByConditionAsync(_slotSwitcherConfig.DoubleReSpinsSlotLeftId.ToString(),
                    _isNotFinishedWithFirstFinishedSpinLeftSlot, token),
                _actionExecutionController.ExecuteByConditionAsync(_slotSwitcherConfig.DoubleReSpinsSlotRightId.ToString(),
                    _isNotFinishedWithFirstFinishedSpinRightSlot, token)).WithCancellation(token);

            // Retrigger handling starts only after both slots' action sets have finished, and it
            // completes before any icons are stuck.
            await _rsRetriggerController.RetriggerProcessAsync(token);

            // Sticky icons are set up before the chest flow and the social jackpot, which run
            // afterwards in that order.
            await _iconsController.StickAndSetUpIconsAsync(token).WithCancellation(token);
            await _chestFlowProcessor.ProcessAsync(token);
            await _socialJackpotController.ProcessAsync(token);
        }
    }
}
