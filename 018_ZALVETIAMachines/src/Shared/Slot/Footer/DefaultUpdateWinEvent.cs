namespace ZALVETIA.Machines.Shared.Slot.Footer
{
    /// <summary>The win the footer is to show, set at once (where no count-up plays).</summary>
    public class DefaultUpdateWinEvent
    {
        public DefaultUpdateWinEvent(long winAmount)
        {
            WinAmount = winAmount;
        }

        public long WinAmount { get; }
    }
}
