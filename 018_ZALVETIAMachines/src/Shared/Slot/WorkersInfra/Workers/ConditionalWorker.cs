/*
 * Picks one of two workers each time it runs: the condition is looked up by name once, at
 * construction, and checked afresh on every DoWorkAsync, whose task is the chosen worker's own.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>Runs its first worker when the named condition holds at its turn, its second otherwise.</summary>
    public class ConditionalWorker : IWorker
    {
        private readonly IWorker _ifSatisfied;
        private readonly IWorker _otherwise;
        private readonly ICondition _condition;

        public ConditionalWorker(IWorker ifSatisfied, IWorker otherwise, IConditionProvider conditionProvider, string conditionName)
        {
            _ifSatisfied = ifSatisfied;
            _otherwise = otherwise;
            _condition = conditionProvider.GetCondition<ICondition>(conditionName);
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The other worker is not started; a condition that changes between runs changes the
            // branch taken.
            return _condition.IsSatisfied() ? _ifSatisfied.DoWorkAsync(token) : _otherwise.DoWorkAsync(token);
        }
    }
}
