namespace ZALVETIA.Machines.Slot.Slot.Slot190.Events
{
    /// <summary>Machine 190's events.</summary>
    public static class Slot190Events
    {
        /// <summary>190's in-game bonus finished, with what it won (added to the locked stacks' rewards).</summary>
        public class BonusFinished
        {
            public double WinAmount { get; set; }
        }
    }
}
