using ReelsEngine;
using ReelsEngine.EventArgs;

namespace ZALVETIA.Machines.Slot.Components.LockItLink.Events
{
    /// <summary>
    /// A lock-it-link bonus's events: each holds its
    /// sender's awaiter until its listeners let it go.
    /// </summary>
    public static class LockItLinkEvents
    {
        /// <summary>The bonus starts (or is restored): its re-spins' most and count, whether a mini game's scatter
        /// opened it and whether its stacks already cover every cell.</summary>
        public class Start : IAwaitEvent
        {
            public Start(Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount, bool isMiniGame, bool isMaxStackSize)
            {
                Awaiter = awaiter;
                MaxReSpinAmount = maxReSpinAmount;
                ReSpinsAmount = reSpinsAmount;
                IsMiniGame = isMiniGame;
                IsMaxStackSize = isMaxStackSize;
            }

            public Awaiter Awaiter { get; }

            public int MaxReSpinAmount { get; }

            public int ReSpinsAmount { get; }

            public bool IsMiniGame { get; }

            public bool IsMaxStackSize { get; }
        }

        /// <summary>The bonus ends with its stacks' rewards, or was cancelled.</summary>
        public class End : IAwaitEvent
        {
            public End(Awaiter awaiter, int maxReSpinAmount, int reSpinsAmount, double winAmount, bool isCanceled)
            {
                Awaiter = awaiter;
                MaxReSpinAmount = maxReSpinAmount;
                ReSpinsAmount = reSpinsAmount;
                WinAmount = winAmount;
                IsCanceled = isCanceled;
            }

            public Awaiter Awaiter { get; }

            public int MaxReSpinAmount { get; }

            public int ReSpinsAmount { get; }

            public double WinAmount { get; }

            public bool IsCanceled { get; }
        }

        /// <summary>The bonus is restored after a reload, its in-game bonus holding the restore until it is done.</summary>
        public class BonusRecovery : IAwaitEvent
        {
            public BonusRecovery(Awaiter awaiter)
            {
                Awaiter = awaiter;
            }

            public Awaiter Awaiter { get; }
        }
    }
}
