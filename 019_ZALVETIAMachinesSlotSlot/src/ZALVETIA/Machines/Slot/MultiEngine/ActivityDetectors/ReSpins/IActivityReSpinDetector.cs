using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins
{
    /// <summary>
    /// An activity detector for re-spins that also tells the round's first and last re-spin.
    /// </summary>
    public interface IActivityReSpinDetector : IActivityEngineDetector
    {
        bool IsFirstReSpin(SpinResponse current, SpinResponse previous);

        bool IsLastReSpin(SpinResponse current, SpinResponse previous);
    }
}
