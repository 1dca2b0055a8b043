using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins
{
    /// <summary>
    /// Re-spins as the respins transitions count them: a response with ReSpinCount above zero has
    /// re-spins left; the first re-spin is the one that starts them (none before, or no previous
    /// response), the last the one that brings the count back to zero.
    /// </summary>
    public class ReSpinsActivityEngineDetector : IActivityReSpinDetector
    {
        /// <summary>
        /// Active for the responses played as re-spins: not on the spin that starts them, still on
        /// the last one. Without a previous response (recovery) the current one decides.
        /// viewReels are ignored.
        /// </summary>
        public virtual bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            if (previous == null)
            {
                return IsActive(current);
            }

            if (IsFirstReSpin(current, previous))
            {
                return false;
            }

            return IsLastReSpin(current, previous) || IsActive(current);
        }

        public bool IsFirstReSpin(SpinResponse current, SpinResponse previous)
        {
            return IsActive(current) && !IsActive(previous);
        }

        public bool IsLastReSpin(SpinResponse current, SpinResponse previous)
        {
            return current != null && current.ReSpinCount == 0 && IsActive(previous);
        }

        /// <summary>Whether the response has re-spins left.</summary>
        protected bool IsActive(SpinResponse response)
        {
            return response != null && response.ReSpinCount > 0;
        }
    }
}
