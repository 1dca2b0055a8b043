namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    /// <summary>
    /// Machine 93's icons that its parameters and start requestor name: the win banana is the composite icon (12), a
    /// long icon two rows tall, shown as the win bar (icon 3) in the first reels, as its icon enumerator shows it
    /// while the reels spin.
    /// </summary>
    internal enum Slot93IconIndexes
    {
        WinBar = Slot93Constants.Hi4IconId,
        WinBanana = Slot93Constants.CompositeIconId,
    }
}
