namespace ZALVETIA.Machines.Shared.Slot.FastSpin
{
    /// <summary>Whether the slot's spins play fast now (the stops, landings and wins shortened).</summary>
    public interface ISlotFastSpinConditionProvider
    {
        bool IsFastSpinEnabled();
    }
}
