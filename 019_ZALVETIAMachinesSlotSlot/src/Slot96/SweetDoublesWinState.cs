namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    /// <summary>
    /// Win size, from no win to a mega win. Default is 0, so an unset state gets the name "default"; None, no win,
    /// is that state.
    /// </summary>
    public enum SweetDoublesWinState
    {
        Default,
        None = Default,
        Small,
        Big,
        Mega
    }
}
