namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Enum of all possible slot types
    /// </summary>
    public enum SlotType : int
    {
        /// <summary>
        /// Values are explicit and not contiguous (0, 2, 16), so keep them as they are if they are
        /// stored or exchanged.
        /// </summary>
        Regular = 0,
        ExpandingWild = 2,
        Double = 16,
        Halves,
        MainSlot,
    }
}
