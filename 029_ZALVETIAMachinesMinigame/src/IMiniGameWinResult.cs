namespace ZALVETIA.Machines.Minigame
{
    /// <summary>The prize tier a pick reveals: its index among the tiers and its name.</summary>
    public interface IMiniGameWinResult
    {
        int Id { get; }

        string Name { get; }
    }
}
