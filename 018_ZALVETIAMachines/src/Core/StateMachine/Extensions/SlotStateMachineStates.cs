namespace ZALVETIA.Machines.Core.StateMachine.Extensions
{
    /// <summary>The names of the game state machine's states that its core, free spins' and extra win's behaviours add.</summary>
    public static class SlotStateMachineStates
    {
        public const string RegularSpin = "RegularSpin";
        public const string FreeSpin = "FreeSpin";
        public const string Stop = "Stop";
        public const string Scatter = "Scatter";
        public const string Bonus = "Bonus";
        public const string EndOfFreeSpins = "EndOfFreeSpins";
        public const string ExtraWin = "ExtraWin";
    }

    /// <summary>The names of the states that the re-spins' behaviour adds.</summary>
    public static class RespinStateMachineStates
    {
        public const string BeginRespins = "BeginRespins";
    }
}
