/*
 * Runs after each respin stops. For single-lion modes it plays the trail animations of the
 * processor that matches the grid and starts the pot hit action; for BothLions both are skipped.
 * It then updates the respin counter. Finally it returns a task that processes sticky icons and,
 * after a short wait, cleans the reels, with both starting at once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails;
using Evtero;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers
{
    public class Slot414ReSpinStopWorker : IWorker
    {
        private const int Delay = 50;
        private readonly ISlot414ReSpinReelStateController _reSpinsReelStateController;
        private readonly ISlot367StickyIconProcessor _stickyIconProcessor;
        private readonly ISlot414PotController _potController;
        private readonly Slot367ReSpinCounterController _reSpinCounterController;
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IFramePulse _framePulse;
        /// <summary>
        /// Trail processors keyed by IsExtendedGrid; ToDictionary throws on a duplicate flag, and a
        /// lookup throws if no processor exists for the flag used.
        /// </summary>
        private readonly Dictionary<bool, ISlot414TrailProcessor> _trailProcessors;

        public Slot414ReSpinStopWorker(
            ISlot414ReSpinReelStateController reSpinsReelStateController,
            ISlot367StickyIconProcessor stickyIconProcessor,
            ISlot414PotController potController,
            Slot367ReSpinCounterController reSpinCounterController,
            IResponseProvider<Slot367MaasSpinModel> responseProvider,
            IFramePulse framePulse,
            IList<ISlot414TrailProcessor> trailProcessors
        )
        {
            _trailProcessors = trailProcessors.ToDictionary(x => x.IsExtendedGrid);
            _reSpinsReelStateController = reSpinsReelStateController;
            _stickyIconProcessor = stickyIconProcessor;
            _potController = potController;
            _reSpinCounterController = reSpinCounterController;
            _responseProvider = responseProvider;
            _framePulse = framePulse;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            if (_responseProvider.Current.RespinMode != Slot367RespinMode.BothLions)
            {
                // IsReSpinFromFreeSpin serves as the IsExtendedGrid key, so respins from free
                // spins use the extended-grid trail processor.
                _trailProcessors[_responseProvider.Current.IsReSpinFromFreeSpin].PlayTrailAnimations();
                _potController.GetHitActionAsync(token);
            }

            // The counter is updated on every stop, in every respin mode.
            _reSpinCounterController.SetCounter(_responseProvider.Current.ReSpinCount);

            // Both tasks start together, so sticky processing is already under way when the
            // delayed reel cleanup runs.
            return Task.WhenAll(
                CleanReelsWithDelay(token),
                _stickyIconProcessor.ProcessStickyIconsAsync(false, false, token)
            ).WithCancellation(token);
        }

        /// <summary>
        /// Waits Delay on the frame pulse, then clears the respin reels.
        /// </summary>
        private async Task CleanReelsWithDelay(CancellationToken token)
        {
            await GameTimer.Wait(Delay, _framePulse, token);
            _reSpinsReelStateController.CleanReels();
        }
    }
}
