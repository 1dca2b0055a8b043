namespace ZALVETIA.Machines.Slot.BoardGame
{
    /// <summary>
    /// Tells whether a machine's board game has been collected (no step is left to play).
    /// </summary>
    public interface IBoardGameCollectStatusProvider
    {
        bool IsCollected { get; }
    }
}
