namespace ZALVETIA.Machines.Shared.Providers.ReSpins
{
    /// <summary>The re-spins left to play (0 outside re-spins), as a machine's cheats read them.</summary>
    public interface IReSpinsCountProvider
    {
        int ReSpinsCount { get; }
    }
}
