namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231
{
    /// <summary>The features a free spins mode of slot 231 plays with (names as the slot's data has them).</summary>
    public enum FreeSpinsFeature
    {
        fs_multipliers,
        fs_crazy_chip,
        fs_streaks
    }
}
