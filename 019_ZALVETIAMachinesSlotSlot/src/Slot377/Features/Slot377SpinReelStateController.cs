using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Features
{
    /// <summary>
    /// The reels after a spin's cash icons were revealed (411's cash icons' worker updates them before the icons go):
    /// each engine's cells set to its part of the spin's answer.
    /// </summary>
    public class Slot377SpinReelStateController
    {
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IReelEngineHelper _reelEngineHelper;

        public Slot377SpinReelStateController(IMultiEngineResponseHolder responseHolder, IReelEngineHelper reelEngineHelper)
        {
            _responseHolder = responseHolder;
            _reelEngineHelper = reelEngineHelper;
        }

        public void UpdateReels()
        {
            if (!_reelEngineHelper.HasEngines)
            {
                return;
            }
            for (var engine = 0; engine < _responseHolder.SubViewReels.Count; engine++)
            {
                var reels = _responseHolder.SubViewReels[engine];
                for (var reel = 0; reel < (reels?.Count ?? 0); reel++)
                {
                    for (var row = 0; row < reels[reel].Count; row++)
                    {
                        _reelEngineHelper.GetEngine(engine).SetIconId(reel, row, reels[reel][row]);
                    }
                }
            }
        }
    }
}
