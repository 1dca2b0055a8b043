namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does with each of its spins' answers (a machine with several kinds of re-spins registers one per kind).</summary>
    public interface IReSpinsProcessor : IReSpinsTypeProcessor
    {
    }
}
