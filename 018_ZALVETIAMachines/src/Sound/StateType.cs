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
    }
}
