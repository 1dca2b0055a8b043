namespace ZALVETIA.Machines.Slot.Slot.Slot376.BuyBonus.Events
{
    /// <summary>The buy bonus button held (Lock) while the progress bar's length is chosen at the start, and let go (Unlock).</summary>
    public static class Slot376BuyBonusButtonEvents
    {
        public class Lock
        {
        }

        public class Unlock
        {
        }
    }
}
