using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;

namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// The spin response of the machines built on this core: the reels engine's response, which
    /// holds every field they read, and the flows a MAAS machine's response provider sets.
    /// </summary>
    public class SpinResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
    {
        public AsyncFlowModel AsyncFlows { get; set; }

        /// <summary>The re-spins round's win so far, as a MAAS machine's answer gives it.</summary>
        public long ReSpinAccumulatedWinAmount { get; set; }

        /// <summary>
        /// The view's cell at the place, counted row by row (its line times the reels, plus its reel), with its
        /// icon: on a slot that plays one engine a cell, the cell of the engine at that place.
        /// </summary>
        public IconIndex GetIconIndex(int position)
        {
            var reel = position % ViewReels.Count;
            var line = position / ViewReels.Count;
            return new IconIndex(reel, line, ViewReels[reel][line]);
        }
    }
}
