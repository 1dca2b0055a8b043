namespace ZALVETIA.Machines.Shared.Managers
{
    /// <summary>The bet a bet update sets: the bet per line (Count), the total bet and whether it is a bet multiplier.</summary>
    public class BetsInfoData
    {
        public BetsInfoData(long count, long totalBet, bool isMultyplyBet = false)
        {
            Count = count;
            TotalBet = totalBet;
            IsMultyplyBet = isMultyplyBet;
        }

        public long Count { get; }

        public long TotalBet { get; }

        public bool IsMultyplyBet { get; }
    }
}
