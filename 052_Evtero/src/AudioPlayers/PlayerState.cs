namespace Evtero.AudioPlayers
{
    /// <summary> A player starts stopped; disposing it ends in Disposed, where it stays. </summary>
    public enum PlayerState
    {
        Stopped = 0,
        Playing = 1,
        Paused = 2,
        Disposed = 3,
    }
}
