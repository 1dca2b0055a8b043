namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does as they begin (a machine with several kinds of re-spins registers one per kind).</summary>
    public interface IBeginReSpinsProcessor : IReSpinsTypeProcessor
    {
    }
}
