namespace ZALVETIA.Machines.Slot.Slot.Slot105
{
    /// <summary>
    /// The machine's icon ids that its surprise wilds name: the wild (icon 19, whose animation the feature halves to
    /// swap the icon under it) and the scatter, which keeps its place (icon 1, as the machines beside it number it).
    /// </summary>
    internal enum Icons
    {
        scatter = 1,
        wild = 19,
    }
}
