namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Type of execute operation
    /// </summary>
    public enum ExecuteType
    {
        /// <summary>
        /// Execute state
        /// </summary>
        State,
        /// <summary>
        /// Execute dynamitcly
        /// </summary>
        DynamicAction,
        /// <summary>
        /// Execute empty stub action, which doesn't have any instructions
        /// </summary>
        EmptyAction,
        /// <summary>
        /// Dynamicly resolve what should be executed
        /// </summary>
        PropertyAction,
        /// <summary>
        /// Execute copy of another state
        /// </summary>
        LinkedState
    }
}
