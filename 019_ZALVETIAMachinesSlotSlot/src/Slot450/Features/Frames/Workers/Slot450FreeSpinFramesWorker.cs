/*
 * Sticks the initial free-spin frames that are new compared with a baseline of frames already
 * shown. The baseline comes from the start-game response when there is no previous spin. Otherwise
 * it comes from the previous spin's free-spin frame update, minus any frames at positions that had
 * coin icon replacements. The current FramesInitial minus that baseline, matched by position and
 * level, is stuck concurrently, and the worker awaits all of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;
using Slots.Common.Helpers;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Workers
{
    public class Slot450FreeSpinFramesWorker : IWorker
    {
        private readonly Core.ReelNetAPI.IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly ISlot450StickyIconController _stickyIconController;
        private readonly Core.ReelNetAPI.IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;

        public Slot450FreeSpinFramesWorker(
            Core.ReelNetAPI.IResponseProvider<Slot450MaasSpinModel> responseProvider,
            ISlot450StickyIconController stickyIconController,
            Core.ReelNetAPI.IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider)
        {
            _responseProvider = responseProvider;
            _stickyIconController = stickyIconController;
            _startGameResponseProvider = startGameResponseProvider;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            IEnumerable<Slot450FrameInfoModel> freeSpinInitialData;
            // With no previous spin, the baseline comes from the start-game response; any missing
            // level yields an empty list, so every initial frame counts as new.
            if (_responseProvider.Previous == null) { 
                freeSpinInitialData = _startGameResponseProvider.Current?.FramesFreeSpins?.FramesUpdate ?? new List<Slot450FrameInfoModel>();
            } else if (_responseProvider.Previous.CoinIconReplacements == null) {
                freeSpinInitialData = _responseProvider.Previous.FramesFreeSpins?.FramesUpdate ?? new List<Slot450FrameInfoModel>();
            } else {
                // Null when the previous FramesFreeSpins is missing, which ends the worker below.
                // Example: if the previous update held frames at (1,2) and (3,0) and a coin
                // replaced (1,2), only (3,0) remains, so a current initial frame at (1,2) is stuck
                // again.
                freeSpinInitialData = _responseProvider.Previous.FramesFreeSpins == null ? null : (_responseProvider.Previous.FramesFreeSpins.FramesUpdate ?? new List<Slot450FrameInfoModel>()).Where(x =>
                    !_responseProvider.Previous.CoinIconReplacements.Select(y => y.Position).Contains(x.Position));
            }
            
            if (freeSpinInitialData == null)
                return;

            // Except compares by position and level and yields distinct items. Example: (3,0) at
            // level 1 in both lists is skipped, while (3,0) at level 2 is stuck.
            var initLevelData = _responseProvider.Current.FramesFreeSpins?.FramesInitial
                .Except(freeSpinInitialData, new Slot450FramesObjectEqualityComparer())
                .ToList();

            // Null only when the current response has no FramesFreeSpins.
            if (initLevelData == null)
                return;

            var tasks = new System.Collections.Generic.List<Task>();

            foreach (var freeSpin in initLevelData)
            {
                // Calls are started without awaiting each one, so frames stick concurrently; with
                // an empty list, WhenAll completes at once.
                tasks.Add(_stickyIconController.StickInitialFrameFreeSpinAsync(freeSpin, token));
            }

            await Task.WhenAll(tasks);
        }
    }
}
