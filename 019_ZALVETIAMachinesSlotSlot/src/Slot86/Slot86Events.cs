namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// This machine's own events.
    /// </summary>
    public static class Slot86Events
    {
        /// <summary>Sent as free spins start (not on a retrigger): the running elephants play over the reels.</summary>
        public class ShowRunningElephants
        {
        }
    }
}
