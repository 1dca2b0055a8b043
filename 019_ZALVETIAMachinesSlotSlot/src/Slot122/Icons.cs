namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    /// <summary>
    /// The machine's icon ids that its icon corrector names: the vampires, which turn into the wild feature only as a
    /// whole reel (3 and 4 in the regular spins, 28 in the free spins), as its helper numbers them.
    /// </summary>
    internal enum Icons
    {
        ICON_3 = 3,
        ICON_4 = 4,
        ICON_28 = 28,
    }
}
