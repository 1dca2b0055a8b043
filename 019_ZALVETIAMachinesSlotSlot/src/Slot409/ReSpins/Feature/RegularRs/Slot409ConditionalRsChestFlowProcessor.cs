/*
 * Routes the re-spin chest flow to one of two processors: the from-free-spins one when the
 * "IsFreeSpinsActive" condition holds, the regular one otherwise. The condition object is fetched
 * once in the constructor but checked on every call. As a result, ProcessAsync and
 * BeginRsProcessAsync each follow the state at the moment they are called, and can pick different
 * processors if the state changes between them.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.RegularRs
{
    public class Slot409ConditionalRsChestFlowProcessor : ISlot409RsChestFlowProcessor
    {
        private readonly ISlot409RsChestFlowProcessor _rsChestFlowProcessor;
        private readonly ISlot409RsChestFlowProcessor _rsFromFsChestFlowProcessor;
        private readonly ICondition _isFreeSpins;

        public Slot409ConditionalRsChestFlowProcessor(IConditionProvider conditionProvider,
            ISlot409RsChestFlowProcessor rsChestFlowProcessor,
            ISlot409RsChestFlowProcessor rsFromFsChestFlowProcessor)
        {
            _rsChestFlowProcessor = rsChestFlowProcessor;
            _rsFromFsChestFlowProcessor = rsFromFsChestFlowProcessor;
            _isFreeSpins = conditionProvider.GetCondition<ICondition>("IsFreeSpinsActive");
        }

        /// <summary>
        /// The condition is re-checked here rather than cached, so the choice between processors is
        /// never remembered from an earlier call.
        /// </summary>
        public Task ProcessAsync(CancellationToken token) =>
            _isFreeSpins.IsSatisfied() ? 
                _rsFromFsChestFlowProcessor.ProcessAsync(token) : 
                _rsChestFlowProcessor.ProcessAsync(token);

        public Task BeginRsProcessAsync(CancellationToken token) =>
            _isFreeSpins.IsSatisfied() ? 
                _rsFromFsChestFlowProcessor.BeginRsProcessAsync(token) : 
                _rsChestFlowProcessor.BeginRsProcessAsync(token);
    }
}
