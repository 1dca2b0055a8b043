/*
 * Sets a shared flag asking the award zone to stop immediately, then completes at once.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Workers
{
    public class Slot417ImmediatelyStopWorker : IWorker
    {
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot417ImmediatelyStopWorker(ISlotSharedDataStorage sharedDataStorage)
        {
            _sharedDataStorage = sharedDataStorage;
        }
        public Task DoWorkAsync(CancellationToken token)
        {
            // Readers of this flag must use exactly this key, since the storage is looked up by
            // string.
            _sharedDataStorage.Set("AwardZoneImmediatelyStop", true);
            return Task.CompletedTask;
        }
    }
}
