namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    /// <summary>
    /// Default is 0, so an unset state gets the name "default".
    /// </summary>
    public enum SweetDoublesWinState
    {
        Default,
        Big,
        Mega,
        Small
    }
}
