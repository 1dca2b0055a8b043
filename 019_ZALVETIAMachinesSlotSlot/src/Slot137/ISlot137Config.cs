namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>Machine 137's game modes and re-spins' counter delay, as its free spins' animation and slot switcher read them.</summary>
    public interface ISlot137Config
    {
        int RegularSlotMode { get; }

        int RespinSlotMode { get; }

        int FreeSpinSlotMode { get; }

        /// <summary>The wait, in milliseconds, after the re-spins' counter shows.</summary>
        float RespinCounterUpdateDelay { get; }
    }
}
