namespace ZALVETIA.Machines.Slot.Slot.Slot390.Conditions
{
    /// <summary>
    /// The names 390's family gives its mini game's state and the condition that leads into it (430's
    /// state machine behaviour adds the state and reads the condition; both names invented, as no file gives
    /// them).
    /// </summary>
    public static class Slot390Constants
    {
        public const string MiniGame = "MiniGame";
        public const string IsMiniGame = "IsMiniGame";
    }
}
