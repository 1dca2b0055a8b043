namespace ZALVETIA.Machines.Slot.Slot.Slot167
{
    /// <summary>Machine 167's own events.</summary>
    public static class Slot167Events
    {
        /// <summary>The slot is locked: its jackpot tooltip's button takes no presses until it is unlocked.</summary>
        public class SlotLock
        {
        }

        /// <summary>The slot is unlocked again.</summary>
        public class SlotUnlock
        {
        }
    }
}
