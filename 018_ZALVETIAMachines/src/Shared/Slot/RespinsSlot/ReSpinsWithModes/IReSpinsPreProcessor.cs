namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does before each of its spins is asked (a machine with several kinds of re-spins registers one per kind).</summary>
    public interface IReSpinsPreProcessor : IReSpinsTypeProcessor
    {
    }
}
