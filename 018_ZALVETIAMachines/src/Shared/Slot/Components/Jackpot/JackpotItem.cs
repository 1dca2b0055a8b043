using System;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    /// <summary>
    /// One jackpot: its win is its prize pool plus its multiplier of the total bet; a change of either tells its
    /// listeners the new amount.
    /// </summary>
    public class JackpotItem : IJackpotItem
    {
        public event Action<long> WinAmountChanged;
        public event Action<IJackpotItem> Won;

        public int Id { get; }
        public NamedJackpot Name { get; }
        public double Multiplier { get; private set; }
        public long PrizePool { get; private set; }
        public long TotalBet { get; private set; }
        public long WinAmount => PrizePool + (long)(Multiplier * TotalBet);

        public JackpotItem(int id, NamedJackpot name)
        {
            Id = id;
            Name = name;
        }

        public void Recalculate(double multiplier, long prizePool, long totalBet)
        {
            Multiplier = multiplier;
            PrizePool = prizePool;
            Recalculate(totalBet);
        }

        public void Recalculate(long totalBet)
        {
            TotalBet = totalBet;
            WinAmountChanged?.Invoke(WinAmount);
        }

        public void TriggerWin()
        {
            Won?.Invoke(this);
        }
    }
}
