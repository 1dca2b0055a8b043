namespace ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes
{
    /// <summary>
    /// Slot280's modes, each played on its own reel engines (the modes its reel copiers switch between, by their
    /// folders' names).
    /// </summary>
    public enum Slot280GameMode
    {
        BaseGame,
        FreeSpins,
        GiantReelFreeSpins,
        ReSpins,
        GiantReelReSpins,
    }
}
