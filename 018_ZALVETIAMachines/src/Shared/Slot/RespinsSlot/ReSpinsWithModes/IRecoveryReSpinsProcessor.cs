namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ReSpinsWithModes
{
    /// <summary>What a kind of re-spins does as the game opens in them (a machine with several kinds of re-spins registers one per kind).</summary>
    public interface IRecoveryReSpinsProcessor : IReSpinsTypeProcessor
    {
    }
}
