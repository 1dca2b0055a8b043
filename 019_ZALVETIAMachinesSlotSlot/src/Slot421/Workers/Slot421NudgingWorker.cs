/*
 * Starts the reel nudge for the current spin, tying its lifetime to the scatter-animation token
 * instead of the worker's own token.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Slot.Slot.Slot421.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot421.Nudging;

    public class Slot421NudgingWorker : IWorker
    {
        private readonly Slot421NudgingController _nudgingController;
        private readonly Slot421ScatterIconAnimationTokenProvider _tokenProvider;

        public Slot421NudgingWorker(
            Slot421NudgingController nudgingController,
            Slot421ScatterIconAnimationTokenProvider tokenProvider)
        {
            _nudgingController = nudgingController;
            _tokenProvider = tokenProvider;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            // The token passed in is not used, so the nudge follows only the provider's token,
            // which Slot421SlotStopWorker renews through UpdateToken after the reels stop.
            CancellationToken lifetimeToken = _tokenProvider.GetToken();
            return _nudgingController.GetReelNudgeAsync(lifetimeToken);
        }
    }
}
