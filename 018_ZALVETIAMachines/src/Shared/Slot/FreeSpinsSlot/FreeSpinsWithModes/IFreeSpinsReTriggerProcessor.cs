namespace ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes
{
    /// <summary>What a kind of free spins does as a spin gives more of them. (a machine with several kinds of free spins registers one per kind).</summary>
    public interface IFreeSpinsReTriggerProcessor : IFreeSpinsModeProcessor
    {
    }
}
