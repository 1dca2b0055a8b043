/*
 * Hands the current spin answer's award-zone checkpoints to the shared collect controller and
 * returns its task; the worker keeps no state beyond its two dependencies.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    /// <summary>After a re-spin stops and the zone has moved: the cells of each of the re-spin's checkpoints collected into the footer.</summary>
    public class Slot417AwardZoneRespinCollectWorker : IWorker
    {
        private readonly Slot417AwardZoneCollectController _collectController;
        private readonly IResponseProvider<Slot417MaasSpinModel> _responseProvider;

        public Slot417AwardZoneRespinCollectWorker(Slot417AwardZoneCollectController collectController,
            IResponseProvider<Slot417MaasSpinModel> responseProvider)
        {
            _collectController = collectController;
            _responseProvider = responseProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The answer is read when the worker runs, not when it is built, so each run uses the
            // latest spin's checkpoints; returning the controller's task unchanged makes the
            // worker end only when collecting ends, with the token passed through.
            return _collectController.CollectAsync(_responseProvider.Current.AwardZoneCheckpoints.Checkpoints, token);
        }
    }
}
