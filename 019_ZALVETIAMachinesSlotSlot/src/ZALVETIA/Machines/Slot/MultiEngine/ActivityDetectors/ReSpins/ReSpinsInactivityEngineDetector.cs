namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins
{
    /// <summary>Active whenever re-spins are not (the base engine of a re-spins machine).</summary>
    public class ReSpinsInactivityEngineDetector : InActivityEngineDetector
    {
        public ReSpinsInactivityEngineDetector() : base(new ReSpinsActivityEngineDetector())
        {
        }
    }
}
