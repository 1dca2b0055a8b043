namespace Evtero.Fsm
{
    public enum State 
    {
        NotRunning = 0,
        Running = 1
    }
    
    /// <summary>
    /// Progress of a state through entering and exiting.
    /// </summary>
    public enum StateStatus
    {
        Exited,
        Entering, 
        Entered,
        // The names the machines' state observers and the mini-game executor use.
        Finished,
        Unknown,
        ACTIVATED,
        DEACTIVATED
    }
}
