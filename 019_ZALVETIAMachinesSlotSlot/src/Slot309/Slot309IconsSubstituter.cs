/*
 * Reads the current response's view reels and writes each value into the reel engine with
 * SetIconId, the outer list by reel and the inner by line.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;

namespace ZALVETIA.Machines.Slot.Slot.Slot309
{
    /// <summary>The icons the reels stopped on become the current answer's view, cell by cell (its wilds where they stick).</summary>
    public class Slot309IconsSubstituter
    {
        private readonly IReelEngine _reelEngine;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot309IconsSubstituter(IReelEngine reelEngine, IResponseProvider<SpinResponse> responseProvider)
        {
            _reelEngine = reelEngine;
            _responseProvider = responseProvider;
        }

        public void SubstituteIcons()
        {
            var viewReels = _responseProvider.Current?.ViewReels;
            // With no response or no view reels the count is zero and nothing is written; each
            // reel's own count bounds its lines.
            for (var reel = 0; reel < (viewReels?.Count ?? 0); reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    _reelEngine.SetIconId(reel, line, viewReels[reel][line]);
                }
            }
        }
    }
}
