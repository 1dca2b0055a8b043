namespace ZALVETIA.Machines.Slot.Slot.Slot408.Events
{
    /// <summary>The machine's own messages (sent by its SendEventWorker).</summary>
    public static class Slot408Events
    {
        /// <summary>The free spins' background music stops.</summary>
        public class StopFreeSpinsBackgroundSound
        {
        }
    }
}
