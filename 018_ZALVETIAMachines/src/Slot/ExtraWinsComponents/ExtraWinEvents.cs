using ReelsEngine;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// What the extra-win components tell the slot game after a spin, for the host that opened it: a big or mega
    /// win, a level up (with the rate-us status), a free XP big win. The host shows its presentation and releases the
    /// awaiter, which the slot waits on before it goes on.
    /// </summary>
    public static class ExtraWinEvents
    {
        public class ExtraWinGained
        {
            public ExtraWinGained(Awaiter awaiter, ExtraWinType winType, double winAmount, LevelChangedEventArgs args)
            {
                Awaiter = awaiter;
                WinType = winType;
                WinAmount = winAmount;
                Args = args;
            }

            public Awaiter Awaiter { get; }

            public ExtraWinType WinType { get; }

            public double WinAmount { get; }

            public LevelChangedEventArgs Args { get; }
        }

        public class LevelChanged
        {
            public LevelChanged(Awaiter<bool> awaiter, LevelChangedEventArgs args)
            {
                Awaiter = awaiter;
                Args = args;
            }

            public Awaiter<bool> Awaiter { get; }

            public LevelChangedEventArgs Args { get; }
        }

        public class FreeXpBigWinReceived
        {
            public FreeXpBigWinReceived(Awaiter awaiter)
            {
                Awaiter = awaiter;
            }

            public Awaiter Awaiter { get; }
        }
    }
}
