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
    }
}
