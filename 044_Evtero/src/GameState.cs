namespace Evtero
{
    public enum GameState
    {
        None = 0,
        Running = 1,
        Paused = 2,
        Terminated = 3,
    }
}
