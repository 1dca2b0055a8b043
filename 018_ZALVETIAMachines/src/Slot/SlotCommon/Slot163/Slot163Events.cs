namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>Machine 163's own events.</summary>
    public static class Slot163Events
    {
        /// <summary>A key that landed on the reels has flown to the chest.</summary>
        public class KeyLandingEnded
        {
        }
    }
}
