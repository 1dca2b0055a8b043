namespace ZALVETIA.Machines.Slot.Events.BetEvents
{
    /// <summary>The number of played lines changed, with the total bet; Draw asks for the played lines to be shown.</summary>
    public class LinesChanged
    {
        public LinesChanged(long count, long totalBet, bool activateLine = true)
        {
            Count = count;
            TotalBet = totalBet;
            ActivateLine = activateLine;
        }

        public long Count { get; }

        public long TotalBet { get; }

        public bool ActivateLine { get; }

        public bool Draw { get; set; }
    }
}
