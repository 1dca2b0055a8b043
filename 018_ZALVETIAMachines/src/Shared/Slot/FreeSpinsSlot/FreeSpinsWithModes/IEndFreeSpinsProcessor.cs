namespace ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes
{
    /// <summary>What a kind of free spins does as they end. (a machine with several kinds of free spins registers one per kind).</summary>
    public interface IEndFreeSpinsProcessor : IFreeSpinsModeProcessor
    {
    }
}
