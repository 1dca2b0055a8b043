using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Shared.Slot.Actions
{
    /// <summary>
    /// Animation providers told apart by their kind (a double grid's left and right side's spin start); the one of
    /// the kind asked plays on the frame pulse while the condition holds, else nothing plays.
    /// </summary>
    public class MultipleSlotActionExecutionController : IMultipleSlotActionExecutionController
    {
        private readonly IFramePulse _framePulse;
        private readonly IList<ISlotActionProvider<string>> _actionProviders;

        public MultipleSlotActionExecutionController(IFramePulse framePulse, params ISlotActionProvider<string>[] actionProviders)
        {
            _framePulse = framePulse;
            _actionProviders = actionProviders;
        }

        public Task ExecuteByConditionAsync(string actionType, ICondition condition, CancellationToken token)
        {
            if (!condition.IsSatisfied())
            {
                return Task.CompletedTask;
            }

            var provider = _actionProviders.First(p => p.ActionType == actionType);
            return _framePulse.StartActionSafeAsync(provider.GetAction(), token);
        }
    }
}
