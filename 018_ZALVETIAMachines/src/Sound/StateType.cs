namespace ZALVETIA.Machines.Sound
{
    /// <summary>
    /// Represents the state of the slot machine
    /// </summary>
    public enum StateType : int
    {
        /// <summary>
        /// This machine is a simple video slot
        /// </summary>
        VideoSlot = 0,

        /// <summary>
        /// This machine is a video slot with a minigame
        /// </summary>
        MiniGame = 1,

        // The other states the plug-ins and their rounds make a manager for (made, not tracked).
        Restorable,
        StateGame,
        Bonus,
        BonusClassic,
        WhenBonusLive,
        PlayState,
        None,
        Restore,
        Free,
        FPL,
        Normal,
        SceneMusic,
        BackGround,
        Online,
    }
}
