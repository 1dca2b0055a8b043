namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    /// <summary>
    /// Win size, from no win to a mega win.
    /// </summary>
    public enum SweetDoublesWinState
    {
        None,
        Small,
        Big,
        Mega
    }
}
