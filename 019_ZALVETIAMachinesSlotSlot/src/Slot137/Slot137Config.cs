namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>
    /// Machine 137's config (204's builds on it): the regular slot is mode 0, the re-spins' slot mode 1, and free spins
    /// play on the regular slot; the counter's delay is half a second (the values are invented: no file gives them).
    /// </summary>
    public class Slot137Config : ISlot137Config
    {
        public virtual int RegularSlotMode => 0;

        public virtual int RespinSlotMode => 1;

        public virtual int FreeSpinSlotMode => RegularSlotMode;

        public virtual float RespinCounterUpdateDelay => 500;
    }
}
