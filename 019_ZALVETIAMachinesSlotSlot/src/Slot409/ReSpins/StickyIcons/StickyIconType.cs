namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.StickyIcons
{
    /// <summary>
    /// The double re-spins' sticky icons' controllers by kind, as the modules name their registrations: the grid's
    /// sticky icons (Slot409StickyDoubleRsLogicModule's) and its giant ones.
    /// </summary>
    public enum StickyIconType
    {
        StickyDoubleReSpins,
        GiantStickyDoubleRs
    }
}
