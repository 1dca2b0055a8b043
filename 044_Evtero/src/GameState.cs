namespace Evtero
{
    public enum GameState
    {
        None = 0,
        Running = 1,
        Paused = 2,
        Terminated = 3,
        // The name the automation command processor uses for a game whose loop has not started:
        // there is no game thread to move onto yet.
        Listening = None,
    }
}
