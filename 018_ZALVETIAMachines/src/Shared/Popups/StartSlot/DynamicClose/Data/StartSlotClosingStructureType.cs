namespace ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Data
{
    /// <summary>What closes the slot's start popup: its transitions' end, or the slot's sounds and the game's first data (or a time out).</summary>
    public enum StartSlotClosingStructureType
    {
        InfinityTransitions,
        WithSlotSoundsAndWithGameEssentialDataOrTimeout
    }
}
