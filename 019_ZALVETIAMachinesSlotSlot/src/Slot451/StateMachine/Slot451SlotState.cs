namespace ZALVETIA.Machines.Slot.Slot.Slot451.StateMachine
{
    /// <summary>The game state machine's states that the machine's behaviour names, by their names there.</summary>
    public enum Slot451SlotState
    {
        Scatter,
        BeginFreeSpins,
        EndOfFreeSpins,
        ExtraWin,
    }
}
