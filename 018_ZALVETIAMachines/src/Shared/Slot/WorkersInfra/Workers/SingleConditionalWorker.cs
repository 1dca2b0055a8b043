using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers
{
    /// <summary>Runs its worker only when the named condition holds at its turn; otherwise the step is skipped.</summary>
    public class SingleConditionalWorker : IWorker
    {
        private readonly IWorker _worker;
        private readonly ICondition _condition;

        public SingleConditionalWorker(IWorker worker, IConditionProvider conditionProvider, string conditionName)
        {
            _worker = worker;
            _condition = conditionProvider.GetCondition<ICondition>(conditionName);
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            return _condition.IsSatisfied() ? _worker.DoWorkAsync(token) : Task.CompletedTask;
        }
    }
}
