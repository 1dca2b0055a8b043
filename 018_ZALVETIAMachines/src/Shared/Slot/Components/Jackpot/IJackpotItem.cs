/*
 * One jackpot's figures (multiplier, prize pool, total bet, win amount), with events for a changed
 * win amount and for a win; Won passes the item itself, so one handler can serve several items.
 */
using System;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    public interface IJackpotItem
    {
        event Action<long> WinAmountChanged;

        event Action<IJackpotItem> Won; 

        int Id { get; }
        
        NamedJackpot Name { get; }

        double Multiplier { get; }

        long PrizePool { get; }

        long TotalBet { get; }

        long WinAmount { get; }

        void Recalculate(double multiplier, long prizePool, long totalBet);

        void Recalculate(long totalBet);

        void TriggerWin();
    }
}
