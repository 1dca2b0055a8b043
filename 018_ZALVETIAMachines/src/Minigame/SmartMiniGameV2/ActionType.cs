namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Type of execute action.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Default actions to start an execute action (StatableObject, Animation, Timer)
        /// </summary>
        Default,
        /// <summary>
        /// Execute action from engine side (only execute property).
        /// </summary>
        ExecuterMachine,
        /// <summary>
        /// Actions without conditions (only states).
        /// </summary>
        Manageable,

        /// <summary>
        /// The names the rounds of some games give an entry that, like Default, ends as it starts.
        /// </summary>
        Empty = Default,
        Extra = Default,
        STANDALONE = Default,
        Instant = Default
    }
}
