/*
 * Drives the super free spins meter node by posting state-machine event names to it.
 * UpdateProgressAsync and SetProgress both read the milestone under the configured key and do
 * nothing when it is absent. Both fall back to the "default" event when the meter sits at its
 * default value and no super free spins are due. Otherwise they post the milestone value, shifted
 * by IndexOffset, or the fixed super free spins milestone when those spins come next.
 * UpdateProgressAsync uses the animated pattern and waits for the animation. SetProgress uses the
 * idle pattern and returns at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter
{
    public class Slot421SuperFreeSpinsMeterController
    {
        private readonly Lazy<ControlNode> _meterNode;
        private readonly Slot421SuperFreeSpinMeterConfig _meterConfig;
        private readonly Slot421MilestoneProvider _milestoneProvider;
        private readonly ICondition _isSuperFreeSpinsNext;
        private readonly ICondition _wasSuperFreeSpins;

        public Slot421SuperFreeSpinsMeterController(
            Slot421SuperFreeSpinMeterConfig meterConfig,
            ISlotSceneProvider sceneProvider,
            Slot421MilestoneProvider milestoneProvider,
            IConditionProvider conditionProvider)
        {
            _meterConfig = meterConfig;
            _milestoneProvider = milestoneProvider;
            _isSuperFreeSpinsNext = conditionProvider.GetCondition<ICondition>("IsSuperFreeSpinsNext");
            _wasSuperFreeSpins = conditionProvider.GetCondition<ICondition>("WasSuperFreeSpins");
            // Lazy defers the scene lookup until the first event is posted and reuses the node it
            // found after that.
            _meterNode = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(_meterConfig.MeterNodeId));
        }

        public Task UpdateProgressAsync(CancellationToken token)
        {
            // A response without this meter's key leaves the meter untouched and finishes
            // immediately.
            if (!_milestoneProvider.CurrentMilestone.Milestones.TryGetValue(_meterConfig.Key, out var milestoneItem))
            {
                return Task.CompletedTask;
            }

            var isSuperFreeSpinsNext = _isSuperFreeSpinsNext.IsSatisfied();

            // Unlike SetProgress, the animated path also resets to default after super free spins
            // have just been played, even when the milestone is not at its default.
            if ((milestoneItem.Total == _meterConfig.MilestoneDefault && !isSuperFreeSpinsNext)
                || _wasSuperFreeSpins.IsSatisfied())
            {
                SetDefaultState();
                return Task.CompletedTask;
            }

            // The shown value is the total minus IndexOffset. For example, a Total of 4 with an
            // IndexOffset of 1 formats MilestonePattern with 3.
            var milestoneValueOnMeter = milestoneItem.Total - _meterConfig.IndexOffset;
            var animationStepDuration = _meterConfig.AnimationStepDuration;
            if (isSuperFreeSpinsNext)
            {
                milestoneValueOnMeter = _meterConfig.SuperFreeSpinsMilestone;
                // When super free spins are next, the meter jumps to SuperFreeSpinsMilestone, and
                // the wait is extended by WinSuperFreeSpinsAnimationDuration to cover the win
                // animation.
                animationStepDuration += _meterConfig.WinSuperFreeSpinsAnimationDuration;
            }

            _meterNode.Value.PostStateMachineEvent(string.Format(_meterConfig.MilestonePattern, milestoneValueOnMeter));

            // The returned task completes after the animation step duration, and it can be
            // cancelled through the token.
            return Evtero.GameTimer.Wait(animationStepDuration, token: token).WithCancellation(token);
        }

        public void SetProgress()
        {
            if (!_milestoneProvider.CurrentMilestone.Milestones.TryGetValue(_meterConfig.Key, out var milestoneItem))
            {
                return;
            }

            var isSuperFreeSpinsNext = _isSuperFreeSpinsNext.IsSatisfied();

            // There is no WasSuperFreeSpins check here, so the idle state reflects the milestone
            // total alone.
            if (milestoneItem.Total == _meterConfig.MilestoneDefault && !isSuperFreeSpinsNext)
            {
                SetDefaultState();
                return;
            }

            var milestoneValueOnMeter = milestoneItem.Total - _meterConfig.IndexOffset;
            if (isSuperFreeSpinsNext)
            {
                milestoneValueOnMeter = _meterConfig.SuperFreeSpinsMilestone;
            }

            // MilestoneIdlePattern is used instead of MilestonePattern, so the meter shows the
            // value in its idle form, not as an animated step.
            _meterNode.Value.PostStateMachineEvent(string.Format(_meterConfig.MilestoneIdlePattern, milestoneValueOnMeter));
        }

        private void SetDefaultState()
        {
            _meterNode.Value.PostStateMachineEvent("default");
        }
    }
}
