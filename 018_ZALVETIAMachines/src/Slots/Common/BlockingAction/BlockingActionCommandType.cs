namespace Slots.Common.BlockingAction
{
    /// <summary>
    /// What a blocking action is, as the machines name it when they open a popup or a flow.
    /// </summary>
    public enum BlockingActionCommandType
    {
        Any,
        Popup,
        POPUP,
        Stop,
        GoToLobby,
        PlayFromUILevelUp,
        Scattered,
        WheelPopup,
        EnemyPickingBonus,
        CustomRespinFlow,
        SomethingWentWrongPopup,
        Chilli_minigame
    }
}
