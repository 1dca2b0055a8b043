namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does as they end (a machine with several kinds of re-spins registers one per kind).</summary>
    public interface IEndReSpinsProcessor : IReSpinsTypeProcessor
    {
    }
}
