namespace ZALVETIA.Machines.Slot.SlotCommon.Slot153
{
    /// <summary>
    /// The wheel bonuses' shared helpers (as the mini game 162 calls them).
    /// </summary>
    public static class Slot159Helper
    {
        /// <summary>The start button's state: "up" when the player may spin, "dis" when not.</summary>
        public static string GetButtonState(bool enabled)
        {
            return enabled ? "up" : "dis";
        }
    }
}
