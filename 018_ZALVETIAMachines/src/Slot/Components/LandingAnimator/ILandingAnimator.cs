using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// Plays the landing animation of chosen icons as the reels stop. A spin's stop action hands it the
    /// response before it is built (ProcessResponse), then asks how long to wait on each reel for it.
    /// </summary>
    public interface ILandingAnimator
    {
        /// <summary>Takes the spin about to stop: which icons land where, and whether landings play at all.</summary>
        void ProcessResponse(SpinResponse current, SpinResponse previous);

        /// <summary>The milliseconds the stop waits on a reel of an engine for its landing; 0 when none plays there.</summary>
        int GetDelayForReel(int engineIndex, int reelIndex);
    }
}
