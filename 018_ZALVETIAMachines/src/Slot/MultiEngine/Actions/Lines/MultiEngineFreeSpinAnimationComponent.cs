using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines
{
    /// <summary>
    /// Free spins' animations of the slots whose free spins go on into other features (re-spins): the free spins' own
    /// animations, and whether a response continues free spins that were not interrupted.
    /// </summary>
    public class MultiEngineFreeSpinAnimationComponent : FreeSpinAnimationComponent
    {
        /// <summary>The scatter win that gives the free spins: each engine that plays shows its own, all at once.</summary>
        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            if (_reelEngines == null)
                return base.CreateScatterAnimation(response);
            return CreateAllEnginesScatterAnimation();
        }

        /// <summary>Whether the free spins ran before this response and still run with it.</summary>
        protected bool FreeSpinWasNotInterrupted(SpinResponse current, SpinResponse previous)
        {
            return previous != null && previous.CurrentFreeSpins > 0 && current.CurrentFreeSpins > 0;
        }
    }
}
