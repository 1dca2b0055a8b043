/*
 * Runs before each double re-spin. It executes the start actions of the left and right double
 * re-spin slots in parallel, each only while its slot is not finished, and then rewrites the
 * counter text of each slot that is still running. Both finished checks are fetched from the
 * condition provider once, at construction. Inverted copies of these checks gate both the actions
 * and the counter update.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Slot.Actions;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.DoubleReSpins.Processors
{
    public class Slot409DoubleReSpinsPreProcessor : IReSpinsPreProcessor
    {
        public string ReSpinsType { get; }

        private readonly Slot409ReSpinsCounterAggregationController _reSpinsCounterAggregationController;
        private readonly Slot409SwitcherConfig _switcherConfig;
        private readonly IMultipleSlotActionExecutionController _executionStartActionController;
        private readonly Slot409DoubleRsCounterProvider _counterProvider;
        private readonly ICondition _isCurrentLeftSlotFinished;
        private readonly ICondition _isCurrentRightSlotFinished;

        public Slot409DoubleReSpinsPreProcessor(
            string reSpinsType,
            Slot409ReSpinsCounterAggregationController reSpinsCounterAggregationController,
            Slot409SwitcherConfig switcherConfig,
            IConditionProvider conditionProvider,
            IMultipleSlotActionExecutionController executionStartActionController,
            Slot409DoubleRsCounterProvider counterProvider)
        {
            _reSpinsCounterAggregationController = reSpinsCounterAggregationController;
            _switcherConfig = switcherConfig;
            _executionStartActionController = executionStartActionController;
            _counterProvider = counterProvider;
            ReSpinsType = reSpinsType;
            // Conditions are looked up by name once and reused on every call.
            _isCurrentLeftSlotFinished = conditionProvider.GetCondition<ICondition>("IsCurrentLeftSlotFinished");
            _isCurrentRightSlotFinished = conditionProvider.GetCondition<ICondition>("IsCurrentRightSlotFinished");
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // The slot ids from the switcher config are turned into strings to select each action
            // set. WhenAll waits for both sides, so counter text changes only after both sets
            // complete.
            await Task.WhenAll(
                _executionStartActionController.ExecuteByConditionAsync(_switcherConfig.DoubleReSpinsSlotLeftId.ToString(),
                    _isCurrentLeftSlotFinished.GetInverted(), token),
                _executionStartActionController.ExecuteByConditionAsync(_switcherConfig.DoubleReSpinsSlotRightId.ToString(),
                    _isCurrentRightSlotFinished.GetInverted(), token)
            );

            // The inverted condition is evaluated again after the actions have run, so the check
            // reflects the slot's state at that point rather than before the actions.
            if (_isCurrentLeftSlotFinished.GetInverted().IsSatisfied())
            {
                var grid0ReSpinCount = _counterProvider.GetCounterByTag("GRID_0").ReSpinCount;
                // Shows one less than the stored count. For example, a GRID_0 ReSpinCount of 3 is
                // displayed as 2, and a count of 0 would be displayed as -1.
                _reSpinsCounterAggregationController.SetText("GRID_0", grid0ReSpinCount - 1);
            }
            
            if (_isCurrentRightSlotFinished.GetInverted().IsSatisfied())
            {
                var grid1ReSpinCount = _counterProvider.GetCounterByTag("GRID_1").ReSpinCount;
                // Same rule for the right slot, whose counter is read and written under the GRID_1
                // tag.
                _reSpinsCounterAggregationController.SetText("GRID_1", grid1ReSpinCount - 1);
            }
        }
    }
}
