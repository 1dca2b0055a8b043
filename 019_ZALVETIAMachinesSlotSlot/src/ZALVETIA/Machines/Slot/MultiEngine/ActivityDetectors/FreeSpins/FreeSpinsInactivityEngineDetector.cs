namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins
{
    /// <summary>Active whenever free spins are not (the base engine of a free-spins machine).</summary>
    public class FreeSpinsInactivityEngineDetector : InActivityEngineDetector
    {
        public FreeSpinsInactivityEngineDetector() : base(new FreeSpinsActivityEngineDetector())
        {
        }
    }
}
