namespace Slots.Common.BlockingAction
{
    /// <summary>
    /// Who asked for a blocking action (a popup or a flow that holds the machine until it ends).
    /// </summary>
    public enum BlockingActionSource
    {
        None,
        Machine,
        Spin,
        Feature,
        PopupFlow,
        GameEngine,
        Icm,
        Timer,
        UNCANCLEAR_SYSTEM
    }
}
